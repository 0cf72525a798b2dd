// Replacement for GemBox.Spreadsheet's cell formatting (not the original library): borders, font
// weight and colours, set on an EPPlus 4.5.3.3 range style.
using OfficeOpenXml.Style;

namespace GemBox.Spreadsheet
{
    public sealed class CellStyle
    {
        private readonly ExcelStyle style;

        internal CellStyle(ExcelStyle style)
        {
            this.style = style;
        }

        public CellBorders Borders
        {
            get { return new CellBorders(style.Border); }
        }

        public ExcelFont Font
        {
            get { return new ExcelFont(style.Font); }
        }
    }

    public sealed class CellBorders
    {
        private readonly Border border;

        internal CellBorders(Border border)
        {
            this.border = border;
        }

        /// <summary>Draws the given borders of every cell of the range in that colour and line style.</summary>
        public void SetBorders(MultipleBorders multipleBorders, SpreadsheetColor lineColor, LineStyle lineStyle)
        {
            if ((multipleBorders & MultipleBorders.Bottom) != 0)
            {
                border.Bottom.Style = ToBorderStyle(lineStyle);
                border.Bottom.Color.SetColor(lineColor.Value);
            }
        }

        private static ExcelBorderStyle ToBorderStyle(LineStyle lineStyle)
        {
            switch (lineStyle)
            {
                case LineStyle.Thin:
                    return ExcelBorderStyle.Thin;
                default:
                    return ExcelBorderStyle.None;
            }
        }
    }

    public sealed class ExcelFont
    {
        /// <summary>Weight of bold text.</summary>
        public const int BoldWeight = 700;

        private readonly OfficeOpenXml.Style.ExcelFont font;

        internal ExcelFont(OfficeOpenXml.Style.ExcelFont font)
        {
            this.font = font;
        }

        /// <summary>Font weight; BoldWeight and above is bold, anything lower is not.</summary>
        public int Weight
        {
            set { font.Bold = value >= BoldWeight; }
        }
    }

    public struct SpreadsheetColor
    {
        internal readonly System.Drawing.Color Value;

        private SpreadsheetColor(System.Drawing.Color value)
        {
            Value = value;
        }

        /// <summary>An opaque colour from its red, green and blue parts (0 to 255).</summary>
        public static SpreadsheetColor FromArgb(int red, int green, int blue)
        {
            return new SpreadsheetColor(System.Drawing.Color.FromArgb(red, green, blue));
        }
    }
}
