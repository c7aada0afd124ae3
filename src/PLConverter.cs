/*
 * Binding converter that maps an integer to a mode index from log2 of the value divided by 100: a
 * truncated log of 1 gives 0, a log of 2 gives 1, and anything else gives -1.
 */
using System;
using System.Windows.Data;

namespace R525P_Interface
{
    class PLConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Integer division happens first: 200 gives log2(2)=1, so 0; 400 gives 1; 350 becomes
            // 3, log2 about 1.58, truncated to 1, so 0.
            var mstep = System.Math.Log(((int)value) / 100, 2);
            int resMode = -1;
            if ((int)mstep == 1)
                resMode = 0;
            if ((int)mstep == 2)
                resMode = 1;
            return resMode;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Always yields 1 regardless of input.
            return 1;
        }
    }
}
