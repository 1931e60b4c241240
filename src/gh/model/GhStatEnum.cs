namespace RenlaDex.gh.model
{
    /// <summary>
    /// Keys for summary statistics; GhStatPrefix prefixes them.
    /// </summary>
    public class GhStatEnum
    {
        public const string TodayKdCount = "1";
        public const string RemainDczCount = "2";
        public const string RemainDfkCount = "3";
        public const string GhStatPrefix = "GhStat-";
    }
}
