namespace RenlaDex.sh.model
{
    /// <summary>
    /// 处理费（装卸费）单：货款、装卸费、结余货款
    /// </summary>
    public class HandingCost
    {
        /// <summary>
        /// 卖方（车号或卖方名称）
        /// </summary>
        public string Seller { get; set; }

        /// <summary>
        /// 货款
        /// </summary>
        public double Hk { get; set; }

        /// <summary>
        /// 装卸费
        /// </summary>
        public double Zxf { get; set; }

        /// <summary>
        /// 结余货款
        /// </summary>
        public double Jy { get; set; }

        /// <summary>
        /// 装卸费算式，如 "2.5×30.00 = 75.00"
        /// </summary>
        public string ZxfAsString { get; set; }
    }
}
