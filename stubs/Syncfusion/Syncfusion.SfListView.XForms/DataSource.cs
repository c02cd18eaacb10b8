// Stand-in for Syncfusion.DataSource.DataSource (Syncfusion.DataSource.Portable): the view of a
// list's items source that SfListView exposes. Items is the source with Filter applied; it is rebuilt
// by RefreshFilter(), when the source is replaced and when the source collection reports a change.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        private readonly ObservableCollection<object> elementos = new ObservableCollection<object>();
        private IEnumerable origen;

        public DataSource()
        {
            Items = new ReadOnlyObservableCollection<object>(elementos);
        }

        /// <summary>Items shown; null keeps them all. Applied by RefreshFilter().</summary>
        public Predicate<object> Filter { get; set; }

        /// <summary>The source items that pass Filter, in source order.</summary>
        public ReadOnlyObservableCollection<object> Items { get; }

        public void RefreshFilter()
        {
            elementos.Clear();
            if (origen == null)
                return;

            var filtro = Filter;
            foreach (var elemento in origen)
            {
                if (filtro == null || filtro(elemento))
                    elementos.Add(elemento);
            }
        }

        internal IEnumerable Source
        {
            get => origen;
            set
            {
                if (origen is INotifyCollectionChanged anterior)
                    anterior.CollectionChanged -= Origen_CollectionChanged;

                origen = value;

                if (origen is INotifyCollectionChanged nuevo)
                    nuevo.CollectionChanged += Origen_CollectionChanged;

                RefreshFilter();
            }
        }

        private void Origen_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshFilter();
        }
    }
}
