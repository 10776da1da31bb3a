/*
 * Implements WPF's IValueConverter for bindings: Convert returns null for any input, so the bound
 * target receives null, and ConvertBack throws an exception whatever value it gets.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;
using Client;

namespace Client
{
    public class StringToBool : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
		return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception("The method or operation is not implemented.");
        }
    }
}
