/*
 * Pairs a label code with an optional version number.
 */
namespace zenriFen.Library
{
    public class LabelVersion
    {
        public string LabelCode { get; set; }
        public int? Version { get; set; }
    }
}
