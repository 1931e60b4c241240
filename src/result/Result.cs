using System.Collections.Generic;

namespace RenlaDex.result
{
    /// <summary>
    /// 服务端统一返回结构
    /// </summary>
    public class Result<T>
    {
        /// <summary>
        /// 返回码，"1" 成功
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 提示信息
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 数据
        /// </summary>
        public T Data { get; set; }

        /// <summary>
        /// 服务器时间 yyyy-MM-dd HH:mm:ss
        /// </summary>
        public string SysTime { get; set; }

        /// <summary>
        /// 附加信息，如同步出错时单据的 state、batchCode
        /// </summary>
        public Dictionary<string, object> Others { get; set; }
    }
}
