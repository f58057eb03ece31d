using System.Collections.Generic;

namespace zenriFen.Library
{
    /// <summary>
    /// A label layout: its code and name, its size in millimetres and the items drawn on it.
    /// </summary>
    public class LabelFormat
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public List<LabelItem> Items { get; set; }
    }
}
