// Stand-in for Syncfusion.SfAutoComplete.XForms.SfAutoComplete (Syncfusion.SfAutoComplete.XForms): a
// view with a data source and a single selection, kept like the combo box's: SelectedItem,
// SelectedIndex, SelectedValue (SelectedValuePath member) and Text (DisplayMemberPath member) agree
// whichever is set, and each change of the selected item raises SelectionChanged with the item as
// Value; typed text that names no item is reported as the string. A host picks an item by setting
// SelectedIndex or SelectedItem and types by setting Text.
using System;
using System.Collections;
using Syncfusion.Internal;
using Xamarin.Forms;

namespace Syncfusion.SfAutoComplete.XForms
{
    public enum MultiSelectMode
    {
        None,
        Delimiter,
        Token
    }

    public enum SuggestionMode
    {
        StartsWith,
        Contains
    }

    public enum OccurrenceMode
    {
        FirstOccurrence,
        MultipleOccurrence
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public object Value { get; internal set; }
    }

    public class SfAutoComplete : View
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfAutoComplete), null,
                propertyChanged: (b, o, n) => ((SfAutoComplete)b).seleccion.Source = (IEnumerable)n);

        private readonly ListSelection seleccion;

        public SfAutoComplete()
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

        public MultiSelectMode MultiSelectMode { get; set; }

        public OccurrenceMode TextHighlightMode { get; set; }

        public Color HighlightedTextColor { get; set; } = Color.Default;

        public FontAttributes HighlightedTextFontAttributes { get; set; }

        public string NoResultsFoundText { get; set; }

        public bool ShowSuggestionsOnFocus { get; set; }

        public SuggestionMode SuggestionMode { get; set; }

        public double TextSize { get; set; } = 14;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
    }
}
