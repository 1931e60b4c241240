/*
 * Plain data holder tying a CzUid to nullable Money and PayMoney plus PayModes and Description
 * text; it has no behaviour.
 */
namespace RenlaDex.gh.model {
    public class PostGhFk {
        public string Id { get; set; }
        /// <summary>
        /// 称重Uid
        /// </summary>
        public string CzUid { get; set; }
        public double? Money { get; set; }
        public double? PayMoney { get; set; }
        public string PayModes { get; set; }
        public string Description { get; set; }
    }
}
