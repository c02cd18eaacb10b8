// Stand-in for the Syncfusion controls' platform renderers: how the handheld's screen shows the
// Syncfusion stand-in controls (stubs/Syncfusion) and how touch and keyboard reach them, through
// their host hooks (SendClicked, SendItemTapped, SendSwipe, SendCompleted, ...).
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using Syncfusion.ListView.XForms;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.SfBusyIndicator.XForms;
using Syncfusion.SfDataGrid.XForms;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;

namespace Terminal
{
    public sealed partial class Consola
    {
        private partial bool VisitarSyncfusion(Recorrido recorrido, Element e, int nivel, string pista)
        {
            switch (e)
            {
                case SfTextInputLayout capa:
                    // The hint names the input inside.
                    foreach (var hijo in Recorrido.Hijos(capa))
                        recorrido.Visitar(hijo, nivel, string.IsNullOrEmpty(capa.Hint) ? pista : capa.Hint);
                    return true;
                case SfButton b:
                    recorrido.Agregar(b, nivel, Tipo(b), b.Text, null, "[" + b.Text + "]");
                    return true;
                case SfNumericTextBox num:
                    {
                        var valor = num.Value is IFormattable f ? f.ToString(num.FormatString, CultureInfo.CurrentCulture) : Convert.ToString(num.Value, CultureInfo.CurrentCulture);
                        recorrido.Agregar(num, nivel, Tipo(num), valor, pista, "«" + valor + "»");
                        return true;
                    }
                case SfBusyIndicator ocupado:
                    if (ocupado.IsBusy)
                        recorrido.Agregar(ocupado, nivel, Tipo(ocupado), "(ocupado) " + ocupado.Title);
                    return true;
                case SfComboBox combo:
                    {
                        var items = Elementos(combo.DataSource);
                        var lista = recorrido.NuevaLista(combo, nivel, combo.Text, pista, "«" + combo.Text + "»");
                        recorrido.AgregarOpciones(lista, items.Select(i => TextoMiembro(i, combo.DisplayMemberPath)).ToList(), combo.SelectedIndex, nivel);
                        for (int i = 0; i < items.Count; i++)
                            lista.Items[i].Item = items[i];
                        return true;
                    }
                case SfAutoComplete auto:
                    {
                        // The suggestions for the typed text (all items while nothing is typed).
                        var items = Elementos(auto.DataSource);
                        var texto = auto.Text ?? "";
                        var sugerencias = auto.SelectedItem != null || texto.Length == 0
                            ? items
                            : items.Where(i => Sugiere(TextoMiembro(i, auto.DisplayMemberPath), texto, auto.SuggestionMode)).ToList();
                        var lista = recorrido.NuevaLista(auto, nivel, texto, pista, "«" + texto + "»");
                        recorrido.AgregarOpciones(lista, sugerencias.Select(i => TextoMiembro(i, auto.DisplayMemberPath)).ToList(), sugerencias.IndexOf(auto.SelectedItem), nivel);
                        for (int i = 0; i < sugerencias.Count; i++)
                            lista.Items[i].Item = sugerencias[i];
                        return true;
                    }
                case SfListView lv:
                    {
                        var lista = recorrido.NuevaLista(lv, nivel);
                        var items = lv.DataSource.Items;
                        for (int i = 0; i < items.Count; i++)
                        {
                            var item = items[i];
                            recorrido.AgregarItem(lista, i + 1, item, Recorrido.Plantilla(lv.ItemTemplate, item, lv), lv.SelectedItems.Contains(item));
                            if (item == lv.SwipedItem && lv.RightSwipeTemplate != null)
                            {
                                var deslizado = Recorrido.Plantilla(lv.RightSwipeTemplate, item, lv);
                                if (deslizado != null)
                                    recorrido.Visitar(deslizado, nivel + 2);
                            }
                        }
                        return true;
                    }
                case SfDataGrid grid:
                    {
                        var items = Elementos(grid.ItemsSource);
                        var columnas = grid.Columns.Select(c => (c.HeaderText ?? c.MappingName, c.MappingName, c.Format)).ToList();
                        if (columnas.Count == 0 && grid.AutoGenerateColumns && items.Count > 0)
                            columnas = items[0].GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0)
                                .Select(p => (p.Name, p.Name, (string)null)).ToList();
                        var lista = recorrido.NuevaLista(grid, nivel, null, null, "(" + string.Join(" | ", columnas.Select(c => c.Item1)) + ")");
                        var filas = items.Select(i => string.Join(" | ", columnas.Select(c => Formatear(Ruta(i, c.MappingName), c.Format)))).ToList();
                        recorrido.AgregarOpciones(lista, filas, -1, nivel);
                        for (int i = 0; i < items.Count; i++)
                            lista.Items[i].Item = items[i];
                        return true;
                    }
            }
            return false;
        }

        private partial bool EscribirSyncfusion(Element e, string texto)
        {
            switch (e)
            {
                case SfNumericTextBox num:
                    DarFoco(num);
                    num.Value = texto;
                    return true;
                case SfComboBox combo:
                    DarFoco(combo);
                    combo.Text = texto;
                    return true;
                case SfAutoComplete auto:
                    DarFoco(auto);
                    auto.Text = texto;
                    return true;
            }
            return false;
        }

        private partial bool IntroSyncfusion(Element e)
        {
            if (e is SfNumericTextBox num)
            {
                DarFoco(num);
                QuitarFoco();
                num.SendCompleted();
                return true;
            }
            return false;
        }

        private partial bool TocarSyncfusion(Element e)
        {
            if (e is SfButton b)
            {
                b.SendClicked();
                return true;
            }
            return false;
        }

        private partial bool EsBotonSyncfusion(Element e) => e is SfButton;

        private partial bool ItemSyncfusion(Element control, Nodo item, Accion accion)
        {
            switch (control)
            {
                case SfListView lv:
                    switch (accion)
                    {
                        case Accion.Elegir: lv.SendItemTapped(item.Item); return true;
                        case Accion.Doble: lv.SendItemDoubleTapped(item.Item); return true;
                        case Accion.Mantener: lv.SendItemHolding(item.Item); return true;
                        case Accion.Deslizar:
                            // Here a swipe on a list with AllowSwiping off is a command error. On
                            // the device, SfListView just ignores the swipe gesture.
                            if (!lv.AllowSwiping)
                                throw new ErrorOrden("esta lista no se puede deslizar");
                            lv.SendSwipe(lv.DataSource.Items.IndexOf(item.Item));
                            return true;
                    }
                    break;
                case SfComboBox combo when accion == Accion.Elegir:
                    combo.SelectedIndex = Elementos(combo.DataSource).IndexOf(item.Item);
                    return true;
                case SfAutoComplete auto when accion == Accion.Elegir:
                    auto.SelectedIndex = Elementos(auto.DataSource).IndexOf(item.Item);
                    return true;
                case SfDataGrid grid when accion == Accion.Mantener:
                    grid.SendGridLongPressed(item.Item);
                    return true;
            }
            return false;
        }

        static System.Collections.Generic.List<object> Elementos(IEnumerable fuente) =>
            fuente?.Cast<object>().ToList() ?? new System.Collections.Generic.List<object>();

        static string TextoMiembro(object item, string miembro) =>
            Convert.ToString(string.IsNullOrEmpty(miembro) ? item : Ruta(item, miembro), CultureInfo.CurrentCulture) ?? "";

        static string Formatear(object valor, string formato) =>
            valor is IFormattable f && !string.IsNullOrEmpty(formato) ? f.ToString(formato, CultureInfo.CurrentCulture) : Convert.ToString(valor, CultureInfo.CurrentCulture) ?? "";

        static bool Sugiere(string texto, string escrito, SuggestionMode modo) =>
            modo == SuggestionMode.Contains
                ? texto.IndexOf(escrito, StringComparison.CurrentCultureIgnoreCase) >= 0
                : texto.StartsWith(escrito, StringComparison.CurrentCultureIgnoreCase);
    }
}
