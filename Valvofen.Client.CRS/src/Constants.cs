/*
 * Shared settings for the CRS module: the Excel template name, the link name, the first table row
 * and the macro tokens.
 */
namespace Valvofen.Client.CRS
{
    public static class Constants
    {
        public const string EXCEL_TEMPLATE_NAME = "Generate CRS Template";
        public const string LINK_CRS_TO_DOCUMENT = "CRS_Document";
        public const int EXCEL_TABLE_START_ROW = 7;
        public static string MacroCurrentDate { get; } = "$$CurrentDate";
        public static string MacroCounter { get; } = "$$Counter";
        public static string MacroGraphics { get; } = "$$Graphics";
    }
}
