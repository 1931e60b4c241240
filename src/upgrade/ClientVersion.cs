namespace RenlaDex.upgrade
{
    /// <summary>
    /// 客户端版本（与请求头 v: P132、MQTT 客户端 id 中的 _V132_ 一致）
    /// </summary>
    public class ClientVersion
    {
        private static readonly ClientVersion Instance = new ClientVersion();

        private ClientVersion()
        {
        }

        public static ClientVersion GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// 版本号
        /// </summary>
        public int Version { get; } = 132;
    }
}
