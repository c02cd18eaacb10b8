using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Converters
{
    /// <summary>
    /// A yes/no flag as Spanish text: "Sí" or "No".
    /// </summary>
    public class BooleanToSpanish : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? "Sí" : "No";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
