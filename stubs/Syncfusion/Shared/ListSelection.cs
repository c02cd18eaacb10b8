// Shared by the SfComboBox and SfAutoComplete stand-ins (compiled into both assemblies): the single
// selection of a data source, kept consistent whichever of SelectedItem, SelectedIndex,
// SelectedValue or Text is set. SelectedValue is the item's SelectedValuePath member, Text its
// DisplayMemberPath member. A change of the selected item (or typed text that matches no item)
// is reported through the owner's SelectionChanged callback, with the item (or the text) as value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;

namespace Syncfusion.Internal
{
    internal sealed class ListSelection
    {
        private readonly Action<string> propiedadCambiada;
        private readonly Action<object> seleccionCambiada;
        private IEnumerable origen;
        // A SelectedValue set from code that matched no item yet: it is looked up again when the
        // source changes (so setting it before the data arrives still selects the item).
        private bool valorPendiente;

        public ListSelection(Action<string> propiedadCambiada, Action<object> seleccionCambiada)
        {
            this.propiedadCambiada = propiedadCambiada;
            this.seleccionCambiada = seleccionCambiada;
        }

        public string DisplayMemberPath { get; set; }
        public string SelectedValuePath { get; set; }

        public object SelectedItem { get; private set; }
        public int SelectedIndex { get; private set; } = -1;
        public object SelectedValue { get; private set; }
        public string Text { get; private set; } = string.Empty;

        public IEnumerable Source
        {
            get => origen;
            set
            {
                if (origen is INotifyCollectionChanged anterior)
                    anterior.CollectionChanged -= Origen_CollectionChanged;
                origen = value;
                if (origen is INotifyCollectionChanged nuevo)
                    nuevo.CollectionChanged += Origen_CollectionChanged;
                Resync();
            }
        }

        public List<object> Items => origen?.Cast<object>().ToList() ?? new List<object>();

        public string DisplayOf(object item) => item == null ? string.Empty : Convert.ToString(Member(item, DisplayMemberPath)) ?? string.Empty;

        public object ValueOf(object item) => item == null ? null : Member(item, SelectedValuePath);

        public void SetSelectedItem(object item)
        {
            var items = Items;
            int indice = item == null ? -1 : items.IndexOf(item);
            Apply(indice < 0 ? null : item, indice, true);
        }

        public void SetSelectedIndex(int indice)
        {
            var items = Items;
            if (indice >= 0 && indice < items.Count)
                Apply(items[indice], indice, true);
            else
                Apply(null, -1, true);
        }

        public void SetSelectedValue(object valor)
        {
            var items = Items;
            int indice = items.FindIndex(i => SameValue(ValueOf(i), valor));
            if (indice >= 0)
            {
                Apply(items[indice], indice, true);
                return;
            }

            // No item has this value: nothing is selected, but the value stays as it was set.
            Apply(null, -1, true);
            SelectedValue = valor;
            valorPendiente = valor != null;
            propiedadCambiada("SelectedValue");
        }

        public void SetText(string texto)
        {
            texto = texto ?? string.Empty;
            var items = Items;
            int indice = items.FindIndex(i => DisplayOf(i) == texto);
            if (indice < 0)
                indice = items.FindIndex(i => string.Equals(DisplayOf(i), texto, StringComparison.CurrentCultureIgnoreCase));
            if (indice >= 0)
            {
                Apply(items[indice], indice, true);
                return;
            }

            // Text that names no item: the selection is dropped and the text itself is reported.
            bool cambia = texto != Text || SelectedItem != null;
            Apply(null, -1, false);
            if (Text != texto)
            {
                Text = texto;
                propiedadCambiada("Text");
            }
            if (cambia)
                seleccionCambiada(texto);
        }

        private void Apply(object item, int indice, bool avisar)
        {
            bool cambia = !Equals(item, SelectedItem);
            valorPendiente = false;

            var anteriorValor = SelectedValue;
            var anteriorTexto = Text;
            var anteriorIndice = SelectedIndex;
            SelectedItem = item;
            SelectedIndex = indice;
            SelectedValue = ValueOf(item);
            Text = DisplayOf(item);

            if (cambia)
                propiedadCambiada("SelectedItem");
            if (anteriorIndice != SelectedIndex)
                propiedadCambiada("SelectedIndex");
            if (!Equals(anteriorValor, SelectedValue))
                propiedadCambiada("SelectedValue");
            if (anteriorTexto != Text)
                propiedadCambiada("Text");
            if (cambia && avisar)
                seleccionCambiada(item);
        }

        private void Resync()
        {
            var items = Items;
            if (SelectedItem != null)
            {
                int indice = items.IndexOf(SelectedItem);
                if (indice >= 0)
                {
                    if (indice != SelectedIndex)
                    {
                        SelectedIndex = indice;
                        propiedadCambiada("SelectedIndex");
                    }
                }
                else
                {
                    // The selected item left the source: the selection is dropped quietly.
                    Apply(null, -1, false);
                }
                return;
            }

            if (valorPendiente)
            {
                int indice = items.FindIndex(i => SameValue(ValueOf(i), SelectedValue));
                if (indice >= 0)
                    Apply(items[indice], indice, true);
            }
        }

        private void Origen_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Resync();

        private static object Member(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
                return item;
            object actual = item;
            foreach (var parte in path.Split('.'))
            {
                if (actual == null)
                    return null;
                var propiedad = actual.GetType().GetRuntimeProperty(parte);
                if (propiedad == null)
                    return null;
                actual = propiedad.GetValue(actual);
            }
            return actual;
        }

        private static bool SameValue(object a, object b)
        {
            if (Equals(a, b))
                return true;
            return a != null && b != null && a.ToString() == b.ToString();
        }
    }
}
