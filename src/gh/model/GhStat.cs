namespace RenlaDex.gh.model
{
    /// <summary>
    /// 推送的代购统计数：Key 见 GhStatEnum
    /// </summary>
    public class GhStat
    {
        public string Key { get; set; }
        public int Count { get; set; }
    }
}
