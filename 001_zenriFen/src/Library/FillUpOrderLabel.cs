/*
 * Defines one fixed label layout and prints a FillUpOrderDto with it through LabelPrintBase. The
 * constructor builds the layout and then passes its width and height to InitLabel. The layout has
 * a customer name at the top and a stock number barcode below it. Under that, a horizontal and a
 * vertical line split the lower strip into a quantity barcode on the left and a factor barcode on
 * the right. Print stores the printer name and the data on the base before it calls PrintPage.
 */
using zenriFen.Models;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Windows.Forms;

namespace zenriFen.Library
{
    public class FillUpOrderLabel : LabelPrintBase<FillUpOrderDto>
    {
        public FillUpOrderLabel() : base()
        {
            // Must run before InitLabel, whose arguments read _format.Width and _format.Height, 63
            // and 38 here.
            CreateLabelFormat();
            InitLabel(_format.Width, _format.Height);
        }

        private void CreateLabelFormat()
        {
            // Used by the three barcode items; the customer name text uses 12 instead.
            float defaultFontSize = 10;
            // The two lower barcodes split the width: QTY leaves BarcodeRangeStartX at its default
            // 0, so its range runs from 0 to 30. FACTOR starts at 33 and spans 30, so it ends at
            // 63, the label width. The vertical line at X 32 falls between the two ranges.
            _format = new LabelFormat()
            {
                Code = "100",
                Name = "In Store Label",
                Width = 63,
                Height = 38,
                Items = new List<LabelItem>()
                {
                    //Customer Name
                    new LabelItem()
                    {
                        // Text and barcode items name a data column through ColName; the two line
                        // items set none and leave the nullable sizes they don't use as null.
                        Type = LabelItemType.Text,
                        ColName = "CUST_NAME",
                        PointX = 1,
                        PointY = 1,
                        Text_FontSize = 12
                    },
                    //PLU Barcode
                    new LabelItem()
                    {
                        Type = LabelItemType.Barcode,
                        ColName = "STOCKNO",
                        PointX = 3,
                        PointY = 7,
                        Width=58,
                        Height=12,
                        Text_FontSize = defaultFontSize,
                        BarcodeRangeWidth = 63
                    },
                    //Horizontal Line1
                    new LabelItem()
                    {
                        Type = LabelItemType.HorizontalLine,
                        PointX = 0,
                        PointY = 24.5,
                        Width=64
                    },
                    //Vertical Line1
                    new LabelItem()
                    {
                        Type = LabelItemType.VerticalLine,
                        PointX = 32,
                        PointY = 24.5,
                        Height=14                        
                    },
                    //QTY Barcode
                    new LabelItem()
                    {
                        Type = LabelItemType.Barcode,
                        ColName = "QTY",
                        PointX = 5,
                        PointY = 27,
                        Width=20,
                        Height=6,
                        Text_FontSize = defaultFontSize,
                        BarcodeRangeWidth = 30
                    },
                    //Factor Barcode
                    new LabelItem()
                    {
                        Type = LabelItemType.Barcode,
                        ColName = "FACTOR",
                        PointX = 38,
                        PointY = 27,
                        Width=20,
                        Height=6,
                        Text_FontSize = defaultFontSize,
                        BarcodeRangeStartX = 33,
                        BarcodeRangeWidth = 30
                    }
                }
            };
        }

        /// <summary>
        /// PrinterName and CurrentData are fields on this instance that PrintPage is called after,
        /// so each call replaces the previous call's values, and overlapping calls on one instance
        /// would share them.
        /// </summary>
        public void Print(FillUpOrderDto data)
        {
            PrinterName = data.PrinterName;
            CurrentData = data;
            PrintPage();
        }
    }
}
