// Stand-in for Syncfusion.ListView.XForms.SfListView (Syncfusion.SfListView.XForms): a view that
// holds an items source, its filtered DataSource, the item templates, the selection (by tap, double
// tap or hold, per SelectionGesture and SelectionMode) and the swiped item. A host drives it with
// SendItemTapped, SendItemDoubleTapped, SendItemHolding and SendSwipe, and shows DataSource.Items
// with ItemTemplate (RightSwipeTemplate for SwipedItem).
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode
    {
        None,
        Single,
        SingleDeselect,
        Multiple
    }

    public enum TouchGesture
    {
        Tap,
        DoubleTap,
        Hold
    }

    public enum AutoFitMode
    {
        None,
        Height,
        DynamicHeight
    }

    public enum ItemType
    {
        Record
    }

    public abstract class LayoutBase
    {
    }

    public class GridLayout : LayoutBase
    {
        public int SpanCount { get; set; } = 1;
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }
        public ItemType ItemType { get; internal set; }
    }

    public class ItemDoubleTappedEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }
        public ItemType ItemType { get; internal set; }
    }

    public class SwipeStartedEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }
        public int ItemIndex { get; internal set; }
        public bool Cancel { get; set; }
    }

    public class SwipingEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }
        public int ItemIndex { get; internal set; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }
        public int ItemIndex { get; internal set; }
    }

    public class SfListView : View
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null);

        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single,
                propertyChanged: (b, o, n) => ((SfListView)b).ClearSelection());

        private object selectedItem;
        private object swipedItem;

        public SfListView()
        {
            DataSource = new Syncfusion.DataSource.DataSource();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        /// <summary>
        /// SelectedItemTemplate, LayoutManager, AutoFitMode, ItemSize, ItemSpacing and Padding are
        /// only stored in this stub and arrange or draw nothing, unlike SfListView, which lays out
        /// and templates its items with them.
        /// </summary>
        public DataTemplate SelectedItemTemplate { get; set; }

        public DataTemplate RightSwipeTemplate { get; set; }

        public LayoutBase LayoutManager { get; set; }

        public AutoFitMode AutoFitMode { get; set; }

        public SelectionMode SelectionMode
        {
            get => (SelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public TouchGesture SelectionGesture { get; set; } = TouchGesture.Tap;

        public Color SelectionBackgroundColor { get; set; } = Color.Default;

        public double ItemSize { get; set; } = 40;

        public Thickness ItemSpacing { get; set; }

        public Thickness Padding { get; set; }

        public bool IsScrollBarVisible { get; set; } = true;

        public bool AllowSwiping { get; set; }

        /// <summary>
        /// SwipeOffset and SwipeThreshold are stored but never read in this stub, where a swipe
        /// opens through SendSwipe alone, unlike SfListView, where they shape how an item is
        /// dragged open.
        /// </summary>
        public double SwipeOffset { get; set; }

        public double SwipeThreshold { get; set; }

        /// <summary>The items source seen through Filter: DataSource.Items are the items shown.</summary>
        public Syncfusion.DataSource.DataSource DataSource { get; }

        /// <summary>The last selected item, or null.</summary>
        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                ClearSelection();
                if (value != null && SelectionMode != SelectionMode.None)
                    Select(value);
            }
        }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();

        /// <summary>The item whose swipe view is open (shown with RightSwipeTemplate), or null.</summary>
        public object SwipedItem
        {
            get => swipedItem;
            private set
            {
                if (swipedItem == value)
                    return;
                swipedItem = value;
                OnPropertyChanged(nameof(SwipedItem));
            }
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<ItemDoubleTappedEventArgs> ItemDoubleTapped;
        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;
        public event EventHandler<SwipingEventArgs> Swiping;
        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        /// <summary>Closes the open swipe view.</summary>
        public void ResetSwipe(bool animated)
        {
            // The animated argument is ignored in this stub and the swipe view closes at once,
            // whereas SfListView animates the reset when it is true.
            SwipedItem = null;
        }

        /// <summary>Host hook: the user taps an item.</summary>
        public void SendItemTapped(object item)
        {
            if (SelectionGesture == TouchGesture.Tap)
                ApplyGesture(item);
            ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = item, ItemType = ItemType.Record });
        }

        /// <summary>Host hook: the user double-taps an item.</summary>
        public void SendItemDoubleTapped(object item)
        {
            if (SelectionGesture == TouchGesture.DoubleTap)
                ApplyGesture(item);
            ItemDoubleTapped?.Invoke(this, new ItemDoubleTappedEventArgs { ItemData = item, ItemType = ItemType.Record });
        }

        /// <summary>Host hook: the user long-presses an item (selects it when SelectionGesture is Hold).</summary>
        public void SendItemHolding(object item)
        {
            // No ItemHolding event is raised in this stub, unlike SfListView, which raises it on a
            // long press; only the selection changes here.
            if (SelectionGesture == TouchGesture.Hold)
                ApplyGesture(item);
        }

        /// <summary>
        /// Host hook: the user swipes item <paramref name="index"/> of DataSource.Items. Raises
        /// SwipeStarted, Swiping and SwipeEnded, and leaves the item open as SwipedItem until
        /// ResetSwipe. Does nothing when swiping is off, the index is out of range or a
        /// SwipeStarted handler cancels.
        /// </summary>
        public void SendSwipe(int index)
        {
            if (!AllowSwiping || index < 0 || index >= DataSource.Items.Count)
                return;

            var item = DataSource.Items[index];
            var inicio = new SwipeStartedEventArgs { ItemData = item, ItemIndex = index };
            SwipeStarted?.Invoke(this, inicio);
            if (inicio.Cancel)
                return;

            SwipedItem = item;
            // Swiping and SwipeEnded fire straight after SwipeStarted here, once each with no drag
            // between them, unlike SfListView, where Swiping repeats while the item moves.
            Swiping?.Invoke(this, new SwipingEventArgs { ItemData = item, ItemIndex = index });
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs { ItemData = item, ItemIndex = index });
        }

        private void ApplyGesture(object item)
        {
            switch (SelectionMode)
            {
                case SelectionMode.Single:
                    if (selectedItem != item)
                    {
                        ClearSelection();
                        Select(item);
                    }
                    break;
                case SelectionMode.SingleDeselect:
                    bool eraEste = selectedItem == item;
                    ClearSelection();
                    if (!eraEste)
                        Select(item);
                    break;
                case SelectionMode.Multiple:
                    if (SelectedItems.Contains(item))
                        Deselect(item);
                    else
                        Select(item);
                    break;
            }
        }

        private void Select(object item)
        {
            SelectedItems.Add(item);
            SetSelectedItem(item);
        }

        private void Deselect(object item)
        {
            SelectedItems.Remove(item);
            if (selectedItem == item)
                SetSelectedItem(SelectedItems.LastOrDefault());
        }

        private void ClearSelection()
        {
            if (SelectedItems.Count > 0)
                SelectedItems.Clear();
            SetSelectedItem(null);
        }

        private void SetSelectedItem(object item)
        {
            if (selectedItem == item)
                return;
            selectedItem = item;
            OnPropertyChanged(nameof(SelectedItem));
        }

        private void OnItemsSourceChanged(IEnumerable anterior, IEnumerable nuevo)
        {
            if (anterior is INotifyCollectionChanged a)
                a.CollectionChanged -= ItemsSource_CollectionChanged;
            if (nuevo is INotifyCollectionChanged n)
                n.CollectionChanged += ItemsSource_CollectionChanged;

            ClearSelection();
            SwipedItem = null;
            DataSource.Source = nuevo;
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Selected or swiped items that left the source are dropped.
            var fuente = ItemsSource?.Cast<object>().ToList();
            foreach (var item in SelectedItems.ToList())
            {
                if (fuente == null || !fuente.Contains(item))
                    Deselect(item);
            }
            if (swipedItem != null && (fuente == null || !fuente.Contains(swipedItem)))
                SwipedItem = null;
        }
    }
}
