using System;
using System.Globalization;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Converters
{
    /// <summary>
    /// A date sent by the service as text (ISO, e.g. "2024-03-01T10:20:00") shown the Spanish way,
    /// "01/03/2024 10:20". Text that is not a date is shown as it comes.
    /// </summary>
    public class StringDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return string.Empty;

            DateTime fecha;
            if (value is DateTime)
                fecha = (DateTime)value;
            else if (!DateTime.TryParse(value.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out fecha))
                return value.ToString();

            return fecha.ToString("dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
