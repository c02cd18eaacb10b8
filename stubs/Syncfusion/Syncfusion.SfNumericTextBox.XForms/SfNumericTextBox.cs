// Stand-in for Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox (Syncfusion.SfNumericTextBox.XForms):
// a view that holds a numeric Value. Value is an object, as in the app's code: whatever number or
// numeric text it is given is kept as a double, or as a decimal when ParserMode is Decimal (text is
// read in the current culture, else the invariant one; null stays null, text that is no number
// gives null).
// A host types by setting Value and presses Done with SendCompleted().
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfNumericTextBox.XForms
{
    public enum Parsers
    {
        Numeric,
        Decimal
    }

    public class SfNumericTextBox : View
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericTextBox), 0d,
                coerceValue: (b, v) => Convertir(v, ((SfNumericTextBox)b).ParserMode));

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double FontSize { get; set; } = 14;

        public string FormatString { get; set; }

        private Parsers parserMode = Parsers.Numeric;

        public Parsers ParserMode
        {
            get => parserMode;
            set
            {
                parserMode = value;
                // The value already held takes the number type of the new mode.
                Value = Value;
            }
        }

        public bool SelectAllOnFocus { get; set; }

        public ReturnType ReturnType { get; set; } = ReturnType.Default;

        public event EventHandler Completed;

        /// <summary>Host hook: the user presses Enter/Done in the box.</summary>
        public void SendCompleted()
        {
            Completed?.Invoke(this, EventArgs.Empty);
        }

        private static object Convertir(object valor, Parsers modo)
        {
            object numero = ToDouble(valor);
            if (modo != Parsers.Decimal || numero == null)
                return numero;
            try
            {
                return Convert.ToDecimal((double)numero);
            }
            catch (OverflowException)
            {
                return null;
            }
        }

        private static object ToDouble(object valor)
        {
            switch (valor)
            {
                case null:
                    return null;
                case double d:
                    return d;
                case string s:
                    s = s.Trim();
                    if (s.Length == 0)
                        return null;
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.CurrentCulture, out var local))
                        return local;
                    if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var invariante))
                        return invariante;
                    return null;
                case IConvertible c:
                    try
                    {
                        return c.ToDouble(CultureInfo.InvariantCulture);
                    }
                    catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
                    {
                        return null;
                    }
                default:
                    return null;
            }
        }
    }
}
