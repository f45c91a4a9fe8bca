/*
 * Writes a status message into a cell and fills its background. Three presets differ only in the
 * colour passed to SetRowStatus.
 */
using ClosedXML.Excel;

namespace Valvofen.Client.Base.Extensions
{
    public static class IXLCellExtension
    {
        public static void SetCreatedRowStatus(this IXLCell xlCell, string message)
        {
            // All three presets pass red, green and blue to FromArgb and use no separate alpha
            // value.
            xlCell.SetRowStatus(message, XLColor.FromArgb(153, 255, 153));
        }

        public static void SetUpdatedRowStatus(this IXLCell xlCell, string message)
        {
            xlCell.SetRowStatus(message, XLColor.FromArgb(255, 219, 153));
        }

        public static void SetErrorRowStatus(this IXLCell xlCell, string message)
        {
            xlCell.SetRowStatus(message, XLColor.FromArgb(255, 153, 153));
        }

        public static void SetRowStatus(this IXLCell xlCell, string message, XLColor color)
        {
            // The message replaces whatever value the cell held; only the fill colour of the
            // cell's style is changed.
            xlCell.SetValue(XLCellValue.FromObject(message));
            xlCell.Style.Fill.BackgroundColor = color;
        }
    }
}
