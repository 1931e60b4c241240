/*
 * A plain data holder that pairs an optional index with a URL string.
 */
namespace RenlaDex.sh.hs.model
{
    public class Attachment
    {
        public int? Index { get; set; }

        public string Url { get; set; }
    }


}
