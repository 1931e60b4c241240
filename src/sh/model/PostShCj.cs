/*
 * Holds the values for one purchase entry as plain mutable fields, each exposed through a get/set
 * property that stores and returns the value unchanged, with no validation.
 */
namespace RenlaDex.sh.model {
  public  class PostShCj   {
        /** Uid 用户id */
        private string uid;
        /** VipId 会员卡 id */
        private string vipId;
        /** ProductId 产品 */
        private string productId;
        /** CarNo 车牌号 */
        private string carNo;
        /** Seller 入库来源 */
        private string seller;
        /** Price 收购单价 */
        private double? price;
        /** WeightMinusRatio 砂石料抹磅比例 */
        private double? weightMinusRatio;
        /** Description 备注 */
        private string description;
        /** Uid 用户id */
        public string Uid {
            // Like every property in the class, this passes the value straight through: null,
            // empty or untrimmed strings are kept as given.
            get { return uid; }
            set { this.uid = value; }
        }
        public string VipId {
            get { return vipId; }
            set { this.vipId = value; }
        }
        public string ProductId {
            get { return productId; }
            set { this.productId = value; }
        }
        
        public string CarNo {
            get { return carNo; }
            set { this.carNo = value; }
        }
        public string Seller {
            get { return seller; }
            set { this.seller = value; }
        }
        /// <summary>
        /// Nullable, so an unset price stays null rather than becoming zero, and callers can tell
        /// the two apart.
        /// </summary>
        public double? Price {
            get { return price; }
            set { this.price = value; }
        }
        /// <summary>
        /// Also nullable; no range check is made, so a negative value or one above 1 is stored as
        /// is.
        /// </summary>
        public double? WeightMinusRatio {
            get { return weightMinusRatio; }
            set { this.weightMinusRatio = value; }
        }
        public string Description {
            get { return description; }
            set { this.description = value; }
        }
    }
}
