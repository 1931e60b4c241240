/*
 * Plain data holder for a member payment record: its id, member id, document type, pay modes,
 * amounts, description and creation time. The nullable numeric and time fields may be left unset.
 */
using System;

namespace RenlaDex.vip.model
{
    public class PostVipPay
    {
        public string Id { get; set; }

        public string VipId { get; set; }

        public string DocumentType { get; set; }

        public string PayModes { get; set; }

        public Nullable<double> PayMoney { get; set; }

        public Nullable<double> PayDiscountMoney { get; set; }

        public string Description { get; set; }

        public Nullable<byte> Bd { get; set; }

        public Nullable<System.DateTime> CreatedTime { get; set; }
    }
}
