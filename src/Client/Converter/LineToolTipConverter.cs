/*
 * Turns a numeric binding value into a temperature tooltip with one decimal place, with a Chinese
 * or English prefix chosen by the login language. For example, 23.46 gives "Temperature：23.5".
 * ConvertBack returns the value unchanged.
 */
using System;
using System.Windows.Data;

namespace Client.Converter
{
    /// <summary>
    /// 温度数据显示格式转化器
    /// </summary>
    public class LineToolTipConverter : IValueConverter
    {
        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (LoginWnd.LanguageSelect == emLanguage.Chinese)
            {
                // double.Parse uses the thread's current culture, not the culture argument. A null
                // value throws.
                return "温度：" + double.Parse(value.ToString()).ToString("F1");
            }
            else
            {
                return "Temperature：" + double.Parse(value.ToString()).ToString("F1");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
