/*
 * Describes one element of a label layout: its kind, position and size, its text styling, a fixed
 * value or a data column name, and a barcode range. LabelItemType holds the kind codes.
 */
namespace zenriFen.Library
{
    public class LabelItem
    {
        /// <summary>
        /// Holds one of the LabelItemType codes, such as C1 for a barcode.
        /// </summary>
        public string Type { get; set; }
        /// <summary>
        /// Nullable, so a layout can leave position or size unset.
        /// </summary>
        public double? PointX { get; set; }
        public double? PointY { get; set; }
        public double? Width { get; set; }
        public double? Height { get; set; }
        public string Text_Prefix { get; set; }
        public string Text_Suffix { get; set; }
        public string Text_FontName { get; set; }
        public float? Text_FontSize { get; set; }
        public string Value { get; set; }
        public string ColName { get; set; }
        /// <summary>
        /// Not nullable, so an unset range reads as 0.
        /// </summary>
        public double BarcodeRangeWidth { get; set; }
        public double BarcodeRangeStartX { get; set; }
    }

    public static class LabelItemType
    {
        public static readonly string Image = "I1";
        public static readonly string ImageFile = "I2";
        public static readonly string HorizontalLine = "L1";
        public static readonly string VerticalLine = "L2";
        public static readonly string Text = "T1";
        public static readonly string Barcode = "C1";
        public static readonly string QRCode = "C2";
    }
}
