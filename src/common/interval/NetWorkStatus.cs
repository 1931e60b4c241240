namespace RenlaDex.common.interval
{
    /// <summary>
    /// 网络是否可用；为 false 时 ByHttpClient 不发请求，直接返回网络异常
    /// </summary>
    public static class NetWorkStatus
    {
        public static bool IsConnect { get; set; } = true;
    }
}
