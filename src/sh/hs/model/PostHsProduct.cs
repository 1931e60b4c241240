/*
 * Holds a product id and an optional DsUnitMoney value for posting.
 */
namespace RenlaDex.sh.hs.model
{
    public class PostHsProduct
    {
        public string ProductId { get; set; }

        public double? DsUnitMoney { get; set; }
    }
}
