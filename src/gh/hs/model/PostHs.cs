/*
 * Holds one post's values as a mutable object: scalar fields and two lists of line items, each
 * reached through a property that reads or writes its private field directly, with no checks.
 */
using System.Collections.Generic;

namespace RenlaDex.gh.hs.model {
    public class PostHs {
        private string id;
        private string vipId;
        /// <summary>
        /// Nullable, so an unset mode stays null and can be told apart from zero.
        /// </summary>
        private int? hsMode;
        /// <summary>
        /// The money values stay null until set; none is computed from the others here.
        /// </summary>
        private double? dsMoney;
        private double? szMoney;
        private double? hsMoney;
        private string carNo;
        private string carPhone;
        private string description;
        private string receiver;
        private string receiverPhone;
        private double? transportUnitFee;
        /// <summary>
        /// Both lists start as null, not empty, so callers must assign one before adding items.
        /// </summary>
        private List<PostHsProduct> productList;
        private List<PostHsSz> szList;

        public string Id { get => id; set => id = value; }
        public string VipId { get => vipId; set => vipId = value; }
        public int? HsMode { get => hsMode; set => hsMode = value; }
        public double? DsMoney { get => dsMoney; set => dsMoney = value; }
        public double? SzMoney { get => szMoney; set => szMoney = value; }
        public double? HsMoney { get => hsMoney; set => hsMoney = value; }
        public string CarNo { get => carNo; set => carNo = value; }
        public string CarPhone { get => carPhone; set => carPhone = value; }
        public string Description { get => description; set => description = value; }
        public string Receiver { get => receiver; set => receiver = value; }
        public string ReceiverPhone { get => receiverPhone; set => receiverPhone = value; }
        public double? TransportUnitFee { get => transportUnitFee; set => transportUnitFee = value; }
        /// <summary>
        /// The setter keeps the caller's list reference, so later changes to that list show here.
        /// </summary>
        public List<PostHsProduct> ProductList { get => productList; set => productList = value; }
        public List<PostHsSz> SzList { get => szList; set => szList = value; }
    }
}
