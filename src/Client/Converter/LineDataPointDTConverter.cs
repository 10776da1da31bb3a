/*
 * Formats a DateTime as a labelled string for data binding, choosing a Chinese or English "Time"
 * prefix from the login window's language selection.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Client.Converter
{
    public class LineDataPointDTConverter : IValueConverter
    {
        #region IValueConverter 成员

        /// <summary>
        /// value is cast straight to DateTime, so a null or non-DateTime input throws. The time is
        /// formatted with the thread's current culture, not the culture argument.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (LoginWnd.LanguageSelect == emLanguage.Chinese)
            {
                return "时间：" + ((DateTime)value).ToString();
            }
            else
            {
                return "Time：" + ((DateTime)value).ToString();
            }
        }

        /// <summary>
        /// Returns the value unchanged; the labelled string is not parsed back into a DateTime.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
