namespace RenlaDex.print.model
{
    /// <summary>
    /// 打印设置下拉项：Id 为保存的值，Name 为显示文字
    /// </summary>
    public class PrintConfigModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
