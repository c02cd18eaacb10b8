using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Converters
{
    /// <summary>
    /// Border colour of an input from its focus: the parameter picks the palette. "0" (inputs on
    /// the dark login background) gives white when focused and translucent white otherwise; any
    /// other parameter gives the accent colour when focused and light gray otherwise.
    /// </summary>
    public class BooleanToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool activo = value is bool b && b;

            if (parameter != null && parameter.ToString() == "0")
                return activo ? Color.White : Color.FromRgba(255, 255, 255, 0.5);

            return activo ? Color.Accent : Color.LightGray;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
