/*
 * Shared WPF and file helpers: loading an icon from an assembly resource, loading the program
 * icon, listing the Excel extensions with their dialog filter, and replacing characters a file
 * name cannot hold.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Valvofen.Client.Base.Properties;

namespace Valvofen.Client.Base.Utils
{
    public static class Util
    {
        public static ImageSource LoadIcon(string assemblyName, string path, double desiredSize)
        {
            try
            {
                var decoder = BitmapDecoder.Create(
                    new Uri($"pack://application:,,,/{assemblyName};component/{path}", UriKind.Absolute),
                    BitmapCreateOptions.DelayCreation,
                    BitmapCacheOption.OnLoad);
                // Prefers a frame whose width equals desiredSize exactly, otherwise the narrowest
                // frame; any failure, such as a missing resource, yields null.
                return decoder.Frames.FirstOrDefault(f => f.Width == desiredSize) ??
                       decoder.Frames.OrderBy(f => f.Width).First();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static ImageSource LoadProgramIcon()
        {
            // Falls back to the assembly that called this method when there is no entry assembly.
            return LoadIcon((Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Name, "Images/icon.ico", 32.0);
        }

        /// <summary>
        /// Доступные расширения для Excel-файлов
        /// </summary>
        public static ISet<string> AvailableExcelExt { get; } = new HashSet<string> { ".xlsx", ".xlsm", ".xltx", ".xltm" };

        public static string GetExcelFilters()
        {
            // The four filters are joined with "|" in the same order as the extensions in
            // AvailableExcelExt.
            return $"{Resources.File_Xlsx_Filter}|" +
                   $"{Resources.File_Xlsm_Filter}|" +
                   $"{Resources.File_Xltx_Filter}|" +
                   $"{Resources.File_Xltm_Filter}";
        }

        /// <summary>
        /// Each invalid character becomes "_" through the split and join, so "a:b" gives "a_b" and
        /// "a&lt;&gt;b" gives "a__b".
        /// </summary>
        public static string ReplaceFileNameInvalidChars(string fileName)
        {
            // Документ нельзя создать с именем, содержащим запрещенный в файловой системе символ
            return string.Join("_", fileName.Split(Path.GetInvalidFileNameChars()));
        }
    }
}
