namespace RenlaDex.sz.model
{
    /// <summary>
    /// 作废支出单的请求体
    /// </summary>
    public class PostSz
    {
        public string Id { get; set; }
        public string Description { get; set; }
    }
}
