// Stand-in for Syncfusion.SfDataGrid.XForms.SfDataGrid and its text column (Syncfusion.SfDataGrid.XForms):
// a view that holds an items source and the columns that show it (MappingName = the row's property,
// Format = its format string). A host shows the rows through Columns and long-presses a row with
// SendGridLongPressed(rowData).
using System;
using System.Collections;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public enum ColumnSizer
    {
        None,
        Auto
    }

    public enum ScrollingMode
    {
        Line,
        PixelLine
    }

    public enum VerticalOverScrollMode
    {
        Bounce,
        None
    }

    public enum SelectionMode
    {
        None,
        Single
    }

    public abstract class GridColumn
    {
        public string MappingName { get; set; }

        public string HeaderText { get; set; }

        public string Format { get; set; }

        public double Width { get; set; } = double.NaN;

        public double CellTextSize { get; set; } = 14;

        public double HeaderCellTextSize { get; set; } = 14;

        public FontAttributes HeaderFontAttribute { get; set; }
    }

    public class GridTextColumn : GridColumn
    {
    }

    public class GridLongPressedEventArgs : EventArgs
    {
        public object RowData { get; internal set; }
    }

    public class SfDataGrid : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfDataGrid), null);

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ObservableCollection<GridColumn> Columns { get; } = new ObservableCollection<GridColumn>();

        public bool AutoGenerateColumns { get; set; } = true;

        public bool AllowResizingColumn { get; set; }

        public bool AllowSwiping { get; set; }

        public ColumnSizer ColumnSizer { get; set; }

        public double HeaderRowHeight { get; set; } = 40;

        public double RowHeight { get; set; } = 40;

        public ScrollingMode ScrollingMode { get; set; }

        public VerticalOverScrollMode VerticalOverScrollMode { get; set; }

        public SelectionMode SelectionMode { get; set; }

        public DataTemplate LeftSwipeTemplate { get; set; }

        public event EventHandler<GridLongPressedEventArgs> GridLongPressed;

        /// <summary>Host hook: the user long-presses the row that shows <paramref name="rowData"/>.</summary>
        public void SendGridLongPressed(object rowData)
        {
            GridLongPressed?.Invoke(this, new GridLongPressedEventArgs { RowData = rowData });
        }
    }
}
