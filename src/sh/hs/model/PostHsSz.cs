/*
 * Carries a single SzId string, with no other data or behavior.
 */
namespace RenlaDex.sh.hs.model
{
    public class PostHsSz
    {
        public string SzId { get; set; }
    }
}
