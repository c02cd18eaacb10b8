// Stand-in for Syncfusion.XForms.ComboBox.SfComboBox (Syncfusion.SfComboBox.XForms): a view with a
// data source and a single selection. SelectedItem, SelectedIndex, SelectedValue (the item's
// SelectedValuePath member) and Text (its DisplayMemberPath member) stay consistent whichever is
// set; every change of the selected item, from code or from a host, raises SelectionChanged with the
// item as Value (typed text that names no item is reported as the string). A host picks an item by
// setting SelectedIndex or SelectedItem and types by setting Text.
using System;
using System.Collections;
using Syncfusion.Internal;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public enum MultiSelectMode
    {
        None,
        Delimiter,
        Token
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public object Value { get; internal set; }
    }

    public class SfComboBox : View
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), null,
                propertyChanged: (b, o, n) => ((SfComboBox)b).seleccion.Source = (IEnumerable)n);

        private readonly ListSelection seleccion;

        public SfComboBox()
        {
            seleccion = new ListSelection(OnPropertyChanged,
                valor => SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Value = valor }));
        }

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public string DisplayMemberPath
        {
            get => seleccion.DisplayMemberPath;
            set => seleccion.DisplayMemberPath = value;
        }

        public string SelectedValuePath
        {
            get => seleccion.SelectedValuePath;
            set => seleccion.SelectedValuePath = value;
        }

        public object SelectedItem
        {
            get => seleccion.SelectedItem;
            set => seleccion.SetSelectedItem(value);
        }

        public int SelectedIndex
        {
            get => seleccion.SelectedIndex;
            set => seleccion.SetSelectedIndex(value);
        }

        public object SelectedValue
        {
            get => seleccion.SelectedValue;
            set => seleccion.SetSelectedValue(value);
        }

        public string Text
        {
            get => seleccion.Text;
            set => seleccion.SetText(value);
        }

        public bool IsEditableMode { get; set; }

        public bool AllowFiltering { get; set; }

        public MultiSelectMode MultiSelectMode { get; set; }

        public double TextSize { get; set; } = 14;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }
}
