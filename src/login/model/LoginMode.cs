namespace RenlaDex.login.model
{
    /// <summary>
    /// 登录模式下拉项
    /// </summary>
    public class LoginMode
    {
        public string Text { get; set; }

        /// <summary>
        /// 1 代收、2 代购
        /// </summary>
        public int Mode { get; set; }
    }
}
