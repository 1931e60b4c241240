/*
 * Holds one integer Count, which is zero unless assigned.
 */
namespace RenlaDex.gh.model {
    public class VipDCount {
        public int Count { get; set; }
    }
}
