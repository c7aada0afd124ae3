/*
 * Binding converter that turns an integer into a boolean: any nonzero value gives true and zero
 * gives false.
 */
using System;
using System.Windows.Data;

namespace R525P_Interface
{
    class CWConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (int)value != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The reverse conversion ignores its input and always yields true.
            return true;
        }
    }
}
