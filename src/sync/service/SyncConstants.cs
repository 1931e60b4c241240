namespace RenlaDex.sync.service
{
    /// <summary>
    /// 同步数据项，同步结果按此顺序处理，不在表中的项忽略
    /// </summary>
    public static class SyncConstants
    {
        /// <summary>
        /// 代收（SyncService）
        /// </summary>
        public static readonly string[] ShSyncObjects =
            { "TenantInfo", "SystemParam", "LoginMode", "TenantConfig", "Employee", "Product", "Vip", "SzType" };

        /// <summary>
        /// 代购（GhSyncService）
        /// </summary>
        public static readonly string[] GhSyncObjects =
            { "TenantInfo", "SystemParam", "TenantConfig", "Employee", "Product", "Vip", "SzType" };
    }
}
