using System.Drawing;
using ZXing;
using ZXing.Common;

namespace VELVOLIO.Library.Labels
{
    /// <summary>
    /// Code 128 barcode bitmaps; ZXing.Net does the encoding.
    /// </summary>
    public static class BarCode
    {
        /// <summary>
        /// Default bar height in pixels.
        /// </summary>
        private const int DefaultHeight = 50;

        public static Bitmap MakeCodeImage128(string text)
        {
            return MakeCodeImage128(text, DefaultHeight);
        }

        /// <summary>
        /// Bars only, without the human-readable text and without a quiet zone; the caller draws the
        /// text itself.
        /// </summary>
        internal static Bitmap MakeCodeImage128(string text, int height)
        {
            var writer = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Height = height, Margin = 0, PureBarcode = true }
            };
            return writer.Write(text);
        }
    }

    /// <summary>
    /// Renders a barcode to a bitmap of the given height.
    /// </summary>
    public class BarcodeProxy
    {
        public Bitmap Render(string text, int height)
        {
            return BarCode.MakeCodeImage128(text, height);
        }
    }
}
