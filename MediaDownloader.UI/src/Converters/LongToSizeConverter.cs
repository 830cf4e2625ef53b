using System;

namespace MediaDownloader.UI.Controls.Converters
{
    public static class LongToSizeConverter
    {
        private static readonly String[] Units = { "B", "KB", "MB", "GB" };

        /// <summary>
        /// The size in the largest unit up to GB that keeps it at 1 or more, as a whole number
        /// (rounded down): 1536 gives "1 KB". With noSpace the unit follows the number directly.
        /// </summary>
        public static String ConvertNoFloat(Int64 bytes, Boolean noSpace)
        {
            Int32 unit = 0;
            while (bytes >= 1024 && unit < Units.Length - 1)
            {
                bytes /= 1024;
                unit++;
            }

            return bytes + (noSpace ? String.Empty : " ") + Units[unit];
        }
    }
}
