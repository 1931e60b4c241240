/*
 * Plain data holder with Uid, VipId, ProductId, CarNo and Seller strings, nullable Price,
 * TareWeight, Weight and Money, and a Description. Nullable numbers let a value stay unset.
 */
namespace RenlaDex.gh.model {
    public class PostGhKd {
        /// <summary>
        /// 称重Uid
        /// </summary>
        public string Uid { get; set; }
        public string VipId { get; set; }
        public string ProductId { get; set; }
        public string CarNo { get; set; }
        public string Seller { get; set; }
        public double? Price { get; set; }
        public double? TareWeight { get; set; }
        public double? Weight { get; set; }
        public double? Money { get; set; }
        public string Description { get; set; }
    }
}
