using System;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Controls
{
    /// <summary>
    /// DatePicker that can be empty. NullableDate is null until a date is chosen or set, and
    /// while it is null the picker shows no date. CleanDate empties it again.
    /// </summary>
    public class NullableDatePicker : DatePicker
    {
        public static readonly BindableProperty NullableDateProperty =
            BindableProperty.Create(nameof(NullableDate), typeof(DateTime?), typeof(NullableDatePicker), null,
                propertyChanged: (bindable, oldValue, newValue) => ((NullableDatePicker)bindable).MostrarFecha());

        /// <summary>
        /// Format to show again once there is a date; kept while the picker shows none.
        /// </summary>
        private string formatoFecha;
        private bool ajustando;

        public NullableDatePicker()
        {
            MostrarFecha();
        }

        public DateTime? NullableDate
        {
            get { return (DateTime?)GetValue(NullableDateProperty); }
            set { SetValue(NullableDateProperty, value); }
        }

        /// <summary>
        /// Setting Date from code gives NullableDate that date, also when Date already held it
        /// (an empty picker still holds today's date underneath).
        /// </summary>
        public new DateTime Date
        {
            get { return base.Date; }
            set
            {
                base.Date = value;
                NullableDate = base.Date;
            }
        }

        public void CleanDate()
        {
            NullableDate = null;
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (ajustando)
                return;

            if (propertyName == DateProperty.PropertyName)
            {
                // A date chosen by the user or set through a binding.
                NullableDate = base.Date;
            }
            else if (propertyName == FormatProperty.PropertyName && NullableDate == null)
            {
                // A format set while empty is the one to use once there is a date.
                MostrarFecha();
            }
        }

        private void MostrarFecha()
        {
            ajustando = true;
            try
            {
                if (NullableDate.HasValue)
                {
                    if (formatoFecha != null)
                    {
                        Format = formatoFecha;
                        formatoFecha = null;
                    }
                    base.Date = NullableDate.Value;
                }
                else
                {
                    if (Format != " ")
                        formatoFecha = Format;
                    Format = " ";
                }
            }
            finally
            {
                ajustando = false;
            }
        }
    }
}
