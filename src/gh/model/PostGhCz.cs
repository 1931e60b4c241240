/*
 * Plain data holder with two identifier strings, nullable weight, price and money figures, and two
 * text fields; it has no behaviour.
 */
namespace RenlaDex.gh.model {
    public class PostGhCz {
        public string Uid { get; set; }
        public string KdUid { get; set; }
        public double? GrossWeight { get; set; }
        public double? Money { get; set; }
        public double? TareWeight { get; set; }
        public double? Price { get; set; }
        public double? Weight { get; set; }
        public string KdDesc { get; set; }
        public string Description { get; set; }
    }
}
