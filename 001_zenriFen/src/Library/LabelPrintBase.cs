/*
 * Renders one label for a data object of type T onto a printer page, driven by a LabelFormat whose
 * items name properties of T. InitLabel runs first to create the brush, pen and PrintDocument and
 * to hook PrintDocument_PrintPage. A derived class then sets _format, CurrentData and PrinterName
 * and calls PrintPage. Printing raises the page event, which stores the page Graphics, switches it
 * to millimetres and calls GenerateLabel. GenerateLabel reads each item's value by reflection and
 * dispatches it to the line, image, text, barcode or QR drawer, all of which shift positions by
 * the Starndard_X/Starndard_Y offsets.
 */
using zenriFen.Common;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Net;
using System.Windows.Forms;
using VELVOLIO.Library.Labels;
using QRCoder;
using zenriFen.Library;

namespace zenriFen.Library
{
    public abstract class LabelPrintBase<T>
    {
        /// <summary>
        /// Assigned only inside PrintDocument_PrintPage, so the drawing helpers work only while a
        /// page is being printed.
        /// </summary>
        protected Graphics _graphics;
        protected SolidBrush _brush;
        protected Pen _pen;
        /// <summary>
        /// Nothing in this class assigns _format; a derived class must set it before PrintPage, or
        /// GenerateLabel dereferences null.
        /// </summary>
        protected LabelFormat _format;
        PrintDocument _printDocument;

        /// <summary>
        /// Offset in millimetres added to every drawn position, shifting the whole layout on the
        /// stock. String drawing keeps its fraction, while integer drawers truncate it.
        /// </summary>
        public float Starndard_X { get; set; }
        public float Starndard_Y { get; set; }
        public string PrinterName { get; set; }
        /// <summary>
        /// LabelWidth and LabelHeight are the fallback length for lines without their own size, and
        /// LabelWidth is the span used to centre images that have no X position.
        /// </summary>
        public int LabelWidth { get; set; }
        public T CurrentData { get; set; }

        public int LabelHeight { get; set; }

        public LabelPrintBase()
        {

        }

        /// <summary>
        /// Must run before PrintPage. Each call creates a fresh PrintDocument with the page handler
        /// attached, a black brush and a pen 0.2 page units wide, which is 0.2 mm once the handler
        /// sets millimetres.
        /// </summary>
        public void InitLabel(int width, int height)
        {
            LabelWidth = width;
            LabelHeight = height;
            _brush = new SolidBrush(Color.Black);
            _pen = new Pen(_brush, 0.2f);
            _printDocument = new PrintDocument();
            _printDocument.PrintPage += PrintDocument_PrintPage;
        }
        /// <summary>
        /// Requires that a page has already been printed, because _graphics is null until
        /// PrintDocument_PrintPage runs.
        /// </summary>
        public void ClearLabel()
        {
            _graphics.Dispose();
            _brush.Dispose();
            _pen.Dispose();
        }

        //Generate GenerateLabel
        protected void GenerateLabel()
        {
            // Items are drawn in list order, so a later item paints over an earlier one where they
            // overlap.
            foreach (var item in _format.Items)
            {
                // Lines ignore this value; every other type skips drawing when it comes back
                // empty.
                string itemValue = GetPropertyValue(CurrentData, item.ColName);

                double pointX = 0;
                double pointY = 0;
                // A missing coordinate counts as 0, the top or left edge before the offset is
                // added.
                if (item.PointX != null) pointX = (double)item.PointX;
                if (item.PointY != null) pointY = (double)item.PointY;


                // Example: a horizontal line at X 5 with no Width on an 80 mm label runs from 5 to
                // 85 before the offset.
                if (item.Type == LabelItemType.HorizontalLine)
                    DrawLineH(pointX, pointY, item.Width ?? LabelWidth);

                else if (item.Type == LabelItemType.VerticalLine)
                    DrawLineV(pointX, pointY, item.Height ?? LabelHeight);

                else if (item.Type == LabelItemType.Image)
                {
                    // A missing X has its own meaning for images: the image is centred
                    // horizontally on the label instead of starting at 0.
                    if (item.PointX != null)
                        DrawImage(itemValue, pointX, pointY);
                    else
                        DrawImageByAutoXPoint(itemValue, pointY);
                }

                else if (item.Type == LabelItemType.Text)
                {
                    // A new Font is created for every text and barcode item and disposed once it
                    // is drawn.
                    using (Font font = new Font(item.Text_FontName ?? Common.DefaultText.FontName,
                                                item.Text_FontSize ?? Common.DefaultText.FontSize))
                        DrawString(itemValue, font, pointX, pointY, item.Text_Prefix, item.Text_Suffix);
                }

                else if (item.Type == LabelItemType.Barcode)
                {
                    // Barcode items must define Width and Height; a null makes .Value throw. The
                    // font passed in is only the starting size for the caption, which
                    // DrawBarcodeText may shrink.
                    using (Font font = new Font(item.Text_FontName ?? Common.DefaultText.FontName,
                                                item.Text_FontSize ?? Common.DefaultText.FontSize))
                        DrawBarcodeByProxy(itemValue,
                                           pointX,
                                           pointY,
                                           item.Width.Value,
                                           item.Height.Value,
                                           font,
                                           item.BarcodeRangeWidth,
                                           item.BarcodeRangeStartX);
                }

                else if (item.Type == LabelItemType.QRCode)
                {
                    // QR items also need Width and Height, and the generated bitmap is stretched
                    // to that box.
                    DrawQRCode(itemValue,
                               pointX,
                               pointY,
                               item.Width.Value,
                               item.Height.Value);
                }
            }
        }

        /// <summary>
        /// Looks up a public instance property named propName on the runtime type of data and
        /// returns its value as text. An empty name or an unknown property gives an empty string
        /// rather than an error.
        /// </summary>
        private string GetPropertyValue(T data, string propName)
        {
            if (string.IsNullOrEmpty(propName))
                return string.Empty;

            // The lookup is case-sensitive, so a format column name must match the property name
            // exactly.
            var prop = data.GetType().GetProperty(propName);
            if (prop == null)
                return string.Empty;

            object value = prop.GetValue(data);

            // Dates are printed as yyyy/MM/dd; a null DateTime? prints as an empty field.
            if (prop.PropertyType == typeof(DateTime) || prop.PropertyType == typeof(DateTime?))
                return value == null ? string.Empty : Convert.ToDateTime(value).ToString("yyyy/MM/dd");

            // A null value of any other type becomes an empty string; numbers are formatted with
            // the current culture.
            return Convert.ToString(value);
        }

        /// <summary>
        /// Sends one label to PrinterName. Print raises PrintDocument_PrintPage synchronously, so
        /// CurrentData must hold the row to print before this call.
        /// </summary>
        protected void PrintPage()
        {
            _printDocument.PrintController = new StandardPrintController();
            _printDocument.PrinterSettings.PrinterName = PrinterName;

            try
            {
                _printDocument.Print();
            }
            catch
            {
                // A bare throw rethrows with the original stack trace, so callers see the printing
                // failure unchanged.
                throw;
            }
        }

        protected void PrintDocument_PrintPage(object sender, PrintPageEventArgs e)
        {
            try
            {
                _graphics = e.Graphics;
                // From here on, every coordinate, size and MeasureString result is in millimetres.
                _graphics.PageUnit = GraphicsUnit.Millimeter;

                e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                // Clearing to white gives every label a blank page before the items are drawn.
                _graphics.Clear(Color.White);
                GenerateLabel();
            }
            catch (Exception)
            {
                throw;
            }
        }

        protected void DrawLineH(double pointX, double pointY, double width)
        {
            // The end X adds the rounded width to the already offset start, so the offset is
            // applied only once.
            _graphics.DrawLine(_pen,
                               GetPrintPositionX(pointX), GetPrintPositionY(pointY),
                               GetPrintPositionX(pointX) + GetPrintValue(width), GetPrintPositionY(pointY));
        }

        protected void DrawLineV(double pointX, double pointY, double height)
        {
            _graphics.DrawLine(_pen,
                               GetPrintPositionX(pointX), GetPrintPositionY(pointY),
                               GetPrintPositionX(pointX), GetPrintPositionY(pointY) + GetPrintValue(height));
        }

        /// <summary>
        /// Position and size are rounded to whole millimetres by the integer helpers.
        /// </summary>
        protected void DrawRectangle(double pointX, double pointY, double width, double height)
        {
            _graphics.DrawRectangle(_pen,
                                    GetPrintPositionX(pointX), GetPrintPositionY(pointY),
                                    GetPrintValue(width), GetPrintValue(height));
        }

        protected void DrawString(string value, Font font, double pointX, double pointY,
                                  string prefix = null, string suffix = null)
        {
            // With a prefix "No." and value "12", the printed text is "No.12"; a null value with a
            // prefix prints the prefix alone.
            string content = GetStringContent(prefix, value, suffix);
            // Float positions keep the fractional part of the offset, unlike the integer image and
            // line drawers.
            _graphics.DrawString(content, font, _brush,
                                 GetStringPositionX(pointX),
                                 GetStringPositionY(pointY));
        }

        /// <summary>
        /// Get print string content include title and suffix
        /// </summary>
        /// <param name="title"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        protected string GetStringContent(string title, string value, string suffix = null)
        {
            // Example: title "Qty ", value "5", suffix " pcs" gives "Qty 5 pcs"; empty or null
            // title and suffix leave the value as is.
            string result = value;
            if (!string.IsNullOrEmpty(title))
            {
                result = title + result;
            }
            if (!string.IsNullOrEmpty(suffix))
            {
                result = result + suffix;
            }
            return result;
        }
        /// <summary>
        /// Stretches the downloaded image into a box of whole millimetres. An empty url draws
        /// nothing, so a blank data field leaves the area empty.
        /// </summary>
        protected void DrawImage(string url, double pointX_start_cm, double pointY_start_cm,
                                 double width, double height)
        {
            if (string.IsNullOrEmpty(url))
                return;

            Image img = GetImageFromUrl(url);
            _graphics.DrawImage(img, 
                                new Rectangle(GetPrintPositionX(pointX_start_cm), 
                                              GetPrintPositionY(pointY_start_cm), 
                                              GetPrintValue(width), 
                                              GetPrintValue(height)));
            img.Dispose();
        }
        /// <summary>
        /// Draws the image at its own size from the given top-left point, without scaling it to the
        /// label.
        /// </summary>
        protected void DrawImage(string url, double pointX, double pointY)
        {
            if (string.IsNullOrEmpty(url))
                return;

            Image img = GetImageFromUrl(url);
            Point dPoint = new Point(GetPrintPositionX(pointX), GetPrintPositionY(pointY));
            _graphics.DrawImage(img, dPoint);
            img.Dispose();
        }

        protected void DrawImageByAutoXPoint(string url, double pointY)
        {
            if (string.IsNullOrEmpty(url))
                return;

            Image img = GetImageFromUrl(url);
            // Integer division runs before the value becomes a double, so a 405 px wide image
            // gives 40. On a 100 mm label, pointX is then (100 - 40) / 2 = 30.
            double imgW = img.Width / 10;
            double pointX = ((double)LabelWidth - imgW) / 2;
            Point dPoint = new Point(GetPrintPositionX(pointX), GetPrintPositionY(pointY));
            _graphics.DrawImage(img, dPoint);
            img.Dispose();
        }

        /// <summary>
        /// The MemoryStream is left open on purpose, because Image.FromStream needs its stream for
        /// as long as the image is in use. The caller disposes the image.
        /// </summary>
        private Image GetImageFromUrl(string url)
        {
            using (WebClient wc = new WebClient())
                return Image.FromStream(new MemoryStream(wc.DownloadData(url)));
        }

        /// <summary>
        /// Draws the bitmap from GenerateBarcode stretched into the given box, then draws the
        /// content as a caption just below it, at pointY + height.
        /// </summary>
        protected void DrawBarCode(string content, double pointX, double pointY,
                                                   double width, double height,
                                                   Font font, double rangeWidth, double rangeX)
        {
            if (string.IsNullOrEmpty(content))
                return;

            Bitmap img = GenerateBarcode(content);
            _graphics.DrawImage(img, new Rectangle(GetPrintPositionX(pointX), GetPrintPositionY(pointY),
                                                   GetPrintValue(width), GetPrintValue(height)));
            // The caption is centred within rangeX..rangeX+rangeWidth, not within the barcode's
            // own X and width.
            DrawBarcodeText(content, font, rangeX, rangeWidth, pointY + height);
            img.Dispose();
        }

        protected void DrawBarcodeByProxy(string content, double pointX, double pointY,
                                                          double width, double height,
                                                          Font font, double rangeWidth, double rangeX)
        {
            if (string.IsNullOrEmpty(content))
                return;

            BarcodeProxy proxy = new BarcodeProxy();
            // Whatever size the rendered bitmap has, it is stretched to width x height in
            // millimetres on the next line.
            var img = proxy.Render(content, 50);
            _graphics.DrawImage(img, new Rectangle(GetPrintPositionX(pointX), GetPrintPositionY(pointY),
                                                   GetPrintValue(width), GetPrintValue(height)));
            DrawBarcodeText(content, font, rangeX, rangeWidth, pointY + height);
            img.Dispose();
        }

        /// <summary>
        /// Shrinks the font one point at a time until the text is narrower than rangeWidth, then
        /// draws the text centred within that range. The caller's font is never disposed here; only
        /// intermediate fonts are.
        /// </summary>
        private void DrawBarcodeText(string value, Font font, double rangeX, double rangeWidth, double pointY)
        {
            SizeF size = _graphics.MeasureString(value, font);
            var newFont = font;
            var newSize = font.Size;
            // Uses >=, so text exactly as wide as the range still shrinks.
            while (size.Width >= rangeWidth)
            {
                newSize--;
                // The loop stops before it would create a 5 point font. Starting at 12, the
                // smallest font tried is 6, and text still too wide at 6 is drawn at 6 and
                // overflows the range.
                if (newSize <= 5)
                    break;

                if (newFont != font)
                    newFont.Dispose();
                newFont = new Font(font.FontFamily, newSize);
                size = _graphics.MeasureString(value, newFont);
            }

            // Example: rangeX 10, rangeWidth 40, measured width 30.4 rounds to 30, so the text
            // starts at 10 + (40 - 30) / 2 = 15.
            double newPointX = rangeX + (rangeWidth - Convert.ToInt32(size.Width)) / 2;
            DrawString(value, newFont, newPointX, pointY);
            if (newFont != font)
                newFont.Dispose();
        }

        protected Bitmap GenerateBarcode(string value)
        {
            // The returned bitmap belongs to the caller; DrawBarCode disposes it after drawing.
            var img = BarCode.MakeCodeImage128(value);
            return img;
        }

        protected void DrawQRCode(string content, double pointX, double pointY, double width, double height)
        {
            if (string.IsNullOrEmpty(content))
                return;

            Bitmap img = GenerateQRCode(content);
            _graphics.DrawImage(img, new Rectangle(GetPrintPositionX(pointX), GetPrintPositionY(pointY),
                                                   GetPrintValue(width), GetPrintValue(height)));
            img.Dispose();
        }

        /// <summary>
        /// Works exactly like GetImageFromUrl, including leaving the stream open for the image's
        /// lifetime.
        /// </summary>
        protected Image GetImageFromAzure(string url)
        {
            using (WebClient wc = new WebClient())
                return Image.FromStream(new MemoryStream(wc.DownloadData(url)));
        }

        private Bitmap GenerateQRCode(string value)
        {
            // Error-correction level Q lets a scanned code be restored when about a quarter of its
            // modules are damaged.
            var eccLevel = QRCodeGenerator.ECCLevel.Q;
            using (QRCodeGenerator qrGenerator = new QRCodeGenerator())
            {
                using (QRCodeData qrCodeData = qrGenerator.CreateQrCode(value, eccLevel))
                {
                    using (QRCode qrCode = new QRCode(qrCodeData))
                    {
                        // 10 pixels per module; the bitmap is stretched to the item's box anyway,
                        // so this only affects sharpness.
                        return qrCode.GetGraphic(10);
                    }
                }
            }
        }

        /// <summary>
        /// Example: position 12.5 rounds to 12 (Math.Round rounds halves to even) and, with
        /// Starndard_X 3.7, returns 15.7.
        /// </summary>
        protected float GetStringPositionX(double position)
        {
            return (float)Math.Round(position) + Starndard_X;
        }
        protected float GetStringPositionY(double position)
        {
            return (float)Math.Round(position) + Starndard_Y;
        }
        /// <summary>
        /// Both parts become integers: position 12.5 with Starndard_X 3.7 gives 12 + 3 = 15, so a
        /// fractional offset is truncated here.
        /// </summary>
        protected int GetPrintPositionX(double position)
        {
            return (int)Math.Round(position) + (int)Starndard_X;
        }
        protected int GetPrintPositionY(double position)
        {
            return (int)Math.Round(position) + (int)Starndard_Y;
        }
        /// <summary>
        /// Sizes are rounded the same way, to whole millimetres, so 0.4 becomes 0 and the item
        /// disappears.
        /// </summary>
        protected int GetPrintValue(double unit)
        {
            return (int)Math.Round(unit);
        }
    }
}
