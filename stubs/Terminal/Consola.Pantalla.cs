// Stand-in for the handheld's screen and touch: walks the visible pages as a renderer would draw
// them and prints them as text, and carries out the touch and keyboard commands on the controls it
// finds there (Xamarin.Forms controls here, the Syncfusion stand-ins in Consola.Syncfusion.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;

namespace Terminal
{
    public sealed partial class Consola
    {
        enum Accion { Elegir, Doble, Mantener, Deslizar }

        // The stand-in controls (Consola.Syncfusion.cs): each returns true when it handled the element.
        private partial bool VisitarSyncfusion(Recorrido recorrido, Element e, int nivel, string pista);
        private partial bool EscribirSyncfusion(Element e, string texto);
        private partial bool IntroSyncfusion(Element e);
        private partial bool TocarSyncfusion(Element e);
        private partial bool EsBotonSyncfusion(Element e);
        private partial bool ItemSyncfusion(Element control, Nodo item, Accion accion);

        /// <summary>One visible thing on the screen.</summary>
        sealed class Nodo
        {
            public Element Elemento;
            public string Nombre;      // x:Name (or the page's field that holds it)
            public string Pista;       // placeholder, hint or title: another way to name an input
            public string Texto;       // what it shows (text, value)
            public string Linea;       // the printed line; null when the node is only part of an item
            public int Nivel;
            public bool EsLista;       // list, grid, combo, picker, bindable layout: has numbered items
            public List<Nodo> Items;
            public Nodo Lista;         // for an item: its list
            public int Numero;         // for an item: 1-based
            public object Item;        // for an item: the data object
            public Cell Celda;         // for an item of a ListView
            public List<Nodo> Partes;  // for an item: the nodes of its template
        }

        /// <summary>Builds the nodes of one screen part (the page, or the side menu).</summary>
        sealed class Recorrido
        {
            readonly Consola _consola;
            readonly Dictionary<object, string> _nombres;
            public readonly List<Nodo> Nodos = new List<Nodo>();

            public Recorrido(Consola consola, Dictionary<object, string> nombres)
            {
                _consola = consola;
                _nombres = nombres;
            }

            public string NombreDe(Element e) =>
                _nombres.TryGetValue(e, out var n) ? n : e.StyleId;

            public Nodo Agregar(Element e, int nivel, string tipo, string texto, string pista = null, string valor = null)
            {
                var nombre = NombreDe(e);
                var sb = new StringBuilder();
                sb.Append(' ', 2 + 2 * nivel).Append(tipo);
                if (nombre != null) sb.Append(' ').Append(nombre);
                if (pista != null) sb.Append(" [").Append(pista).Append(']');
                if (valor != null) sb.Append(": ").Append(valor);
                else if (texto != null) sb.Append(": ").Append(texto);
                if (e is VisualElement ve && !ve.IsEnabled) sb.Append(" (desactivado)");
                if (e is VisualElement vf && vf == _consola._foco) sb.Append(" (foco)");
                if (Tocable(e)) sb.Append(" (tocable)");
                var nodo = new Nodo { Elemento = e, Nombre = nombre, Pista = pista, Texto = texto, Linea = sb.ToString(), Nivel = nivel };
                Nodos.Add(nodo);
                return nodo;
            }

            /// <summary>A list, grid or bindable layout: its items follow as numbered lines.</summary>
            public Nodo NuevaLista(Element e, int nivel, string texto = null, string pista = null, string valor = null)
            {
                var lista = Agregar(e, nivel, Tipo(e), texto, pista, valor);
                lista.EsLista = true;
                lista.Items = new List<Nodo>();
                return lista;
            }

            public void Visitar(Element e, int nivel, string pista = null)
            {
                if (e is VisualElement visual && !visual.IsVisible)
                    return;
                if (_consola.VisitarSyncfusion(this, e, nivel, pista))
                    return;
                switch (e)
                {
                    case Label l:
                        var texto = l.FormattedText != null ? l.FormattedText.ToString() : l.Text;
                        if (!string.IsNullOrEmpty(texto) || NombreDe(l) != null || Tocable(l))
                            Agregar(l, nivel, Tipo(l), texto ?? "");
                        return;
                    case InputView entrada:
                        var marcador = (entrada as Entry)?.Placeholder ?? (entrada as Editor)?.Placeholder ?? (entrada as SearchBar)?.Placeholder;
                        var valor = entrada.Text ?? "";
                        var mostrado = entrada is Entry en && en.IsPassword ? new string('*', valor.Length) : valor;
                        Agregar(entrada, nivel, Tipo(entrada), valor, string.IsNullOrEmpty(marcador) ? pista : marcador, "«" + mostrado + "»");
                        return;
                    case Button b:
                        Agregar(b, nivel, Tipo(b), b.Text, null, "[" + b.Text + "]");
                        return;
                    case ImageButton ib:
                        Agregar(ib, nivel, Tipo(ib), Fuente(ib.Source), null, "(" + Fuente(ib.Source) + ")");
                        return;
                    case Image im:
                        // Shown, but no text: it is no part of an item's summary.
                        Agregar(im, nivel, Tipo(im), null, null, "(" + Fuente(im.Source) + ")");
                        return;
                    case Switch s:
                        Agregar(s, nivel, Tipo(s), SiNo(s.IsToggled), pista);
                        return;
                    case CheckBox c:
                        Agregar(c, nivel, Tipo(c), SiNo(c.IsChecked), pista);
                        return;
                    case DatePicker d:
                        Agregar(d, nivel, Tipo(d), Fecha(d), pista);
                        return;
                    case TimePicker t:
                        Agregar(t, nivel, Tipo(t), DateTime.Today.Add(t.Time).ToString(string.IsNullOrEmpty(t.Format) ? "t" : t.Format), pista);
                        return;
                    case Picker p:
                        {
                            var opciones = p.ItemsSource != null
                                ? p.ItemsSource.Cast<object>().Select(o => TextoDe(o, p.ItemDisplayBinding)).ToList()
                                : p.Items.ToList();
                            var elegida = p.SelectedIndex >= 0 && p.SelectedIndex < opciones.Count ? opciones[p.SelectedIndex] : "";
                            var lista = NuevaLista(p, nivel, elegida, p.Title ?? pista, "«" + elegida + "»");
                            AgregarOpciones(lista, opciones, p.SelectedIndex, nivel);
                            return;
                        }
                    case Stepper st:
                        Agregar(st, nivel, Tipo(st), st.Value.ToString(CultureInfo.CurrentCulture), pista);
                        return;
                    case Slider sl:
                        Agregar(sl, nivel, Tipo(sl), sl.Value.ToString(CultureInfo.CurrentCulture), pista);
                        return;
                    case ActivityIndicator ai:
                        if (ai.IsRunning)
                            Agregar(ai, nivel, Tipo(ai), "(cargando...)");
                        return;
                    case ProgressBar pb:
                        Agregar(pb, nivel, Tipo(pb), pb.Progress.ToString("P0", CultureInfo.CurrentCulture));
                        return;
                    case ListView lv:
                        VisitarListView(lv, nivel);
                        return;
                    case ItemsView iv:
                        {
                            // A CollectionView on the device also shows its Header and Footer. It
                            // shows its EmptyView when the source has no items, and with IsGrouped
                            // it lays out each group's items under a group header. None of that is
                            // drawn here: every object of ItemsSource becomes one numbered item,
                            // and an empty source prints as an empty list.
                            var lista = NuevaLista(iv, nivel);
                            var items = iv.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                            object seleccion = (iv as SelectableItemsView)?.SelectedItem;
                            // On the device a CollectionView makes views only for the items that
                            // scroll into sight, and a CarouselView shows one item at a time. Here
                            // every item of the source gets a view from the template, kept by
                            // Plantilla, so the template's code runs for all of them at once.
                            for (int i = 0; i < items.Count; i++)
                                AgregarItem(lista, i + 1, items[i], Plantilla(iv.ItemTemplate, items[i], iv), items[i] == seleccion);
                            return;
                        }
                }

                if (e is Layout<View> capa && BindableLayout.GetItemsSource(capa) != null)
                {
                    // Items made by BindableLayout: the children are the realized items.
                    var lista = NuevaLista(capa, nivel);
                    int n = 0;
                    foreach (var hijo in capa.Children)
                        if (hijo.IsVisible)
                            HacerItem(lista, ++n, hijo.BindingContext, hijo, nivel, false);
                    return;
                }

                // A view that is not a known control: a container, or a stand-in with text.
                var propiedadTexto = e is View && !(e is Layout) ? e.GetType().GetProperty("Text", typeof(string)) : null;
                if (propiedadTexto != null)
                    Agregar(e, nivel, Tipo(e), (string)propiedadTexto.GetValue(e));
                else if (Tocable(e) || (NombreDe(e) != null && e is View && !(e is Layout) && !(e is ContentView)))
                    Agregar(e, nivel, Tipo(e), null);
                foreach (var hijo in Hijos(e))
                    Visitar(hijo, nivel, pista);
            }

            void VisitarListView(ListView lv, int nivel)
            {
                // A ListView on the device also shows its Header and Footer views; they are not
                // walked here, only the cells.
                var lista = NuevaLista(lv, nivel);
                var celdas = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
                int n = 0;
                if (lv.IsGroupingEnabled)
                {
                    for (int g = 0; g < celdas.Count; g++)
                    {
                        var grupo = celdas.GetGroup(g);
                        var cabecera = grupo.HeaderContent;
                        var textoGrupo = cabecera != null ? TextoDeCelda(cabecera, nivel + 1, out _) : Convert.ToString(grupo.BindingContext, CultureInfo.CurrentCulture);
                        Nodos.Add(new Nodo { Elemento = cabecera, Linea = new string(' ', 4 + 2 * nivel) + "— " + textoGrupo + " —", Texto = textoGrupo, Nivel = nivel + 1 });
                        for (int i = 0; i < grupo.Count; i++)
                            HacerItemCelda(lista, ++n, grupo[i], nivel, lv);
                    }
                    return;
                }
                for (int i = 0; i < celdas.Count; i++)
                    HacerItemCelda(lista, ++n, celdas[i], nivel, lv);
            }

            Nodo HacerItemCelda(Nodo lista, int n, Cell celda, int nivel, ListView lv)
            {
                var texto = TextoDeCelda(celda, nivel + 1, out var partes);
                var item = new Nodo
                {
                    Elemento = celda, Lista = lista, Numero = n, Item = celda.BindingContext, Celda = celda, Texto = texto, Nivel = nivel + 1, Partes = partes,
                    Linea = new string(' ', 4 + 2 * nivel) + n + ". " + texto + (celda.BindingContext != null && celda.BindingContext == lv.SelectedItem ? "  (seleccionado)" : ""),
                };
                foreach (var parte in partes)
                    parte.Lista = item;
                lista.Items.Add(item);
                Nodos.Add(item);
                Nodos.AddRange(partes);
                return item;
            }

            string TextoDeCelda(Cell celda, int nivel, out List<Nodo> partes)
            {
                partes = new List<Nodo>();
                switch (celda)
                {
                    case TextCell tc:
                        return string.Join(" | ", new[] { tc.Text, tc.Detail }.Where(t => !string.IsNullOrEmpty(t)));
                    case SwitchCell sc:
                        return sc.Text + ": " + SiNo(sc.On);
                    case EntryCell ec:
                        return ec.Label + ": «" + ec.Text + "»";
                    case ViewCell vc when vc.View != null:
                        partes = Partes(vc.View, nivel);
                        return Resumen(partes);
                    default:
                        return celda?.BindingContext?.ToString() ?? "";
                }
            }

            /// <summary>Adds the numbered item lines of a list from views made with its template.</summary>
            public void AgregarItem(Nodo lista, int n, object item, View vista, bool seleccionado)
            {
                HacerItem(lista, n, item, vista, lista.Nivel, seleccionado);
            }

            Nodo HacerItem(Nodo lista, int n, object item, View vista, int nivel, bool seleccionado)
            {
                var partes = vista != null ? Partes(vista, nivel + 1) : new List<Nodo>();
                var texto = vista != null ? Resumen(partes) : item?.ToString() ?? "";
                var nodo = new Nodo
                {
                    Elemento = vista, Lista = lista, Numero = n, Item = item, Texto = texto, Nivel = nivel + 1, Partes = partes,
                    Linea = new string(' ', 4 + 2 * nivel) + n + ". " + texto + (seleccionado ? "  (seleccionado)" : "") + (vista != null && Tocable(vista) ? " (tocable)" : ""),
                };
                foreach (var parte in partes)
                    parte.Lista = nodo;
                if (lista.Items == null) lista.Items = new List<Nodo>();
                lista.Items.Add(nodo);
                Nodos.Add(nodo);
                Nodos.AddRange(partes);
                return nodo;
            }

            /// <summary>Numbered options (combo, picker) that are text only.</summary>
            public void AgregarOpciones(Nodo lista, IList<string> opciones, int seleccionada, int nivel)
            {
                for (int i = 0; i < opciones.Count; i++)
                {
                    var nodo = new Nodo
                    {
                        Lista = lista, Numero = i + 1, Texto = opciones[i], Nivel = nivel + 1, Partes = new List<Nodo>(),
                        Linea = new string(' ', 4 + 2 * nivel) + (i + 1) + ". " + opciones[i] + (i == seleccionada ? "  (seleccionado)" : ""),
                    };
                    lista.Items.Add(nodo);
                    Nodos.Add(nodo);
                }
            }

            /// <summary>The nodes inside an item's view: used for its summary line and to tap what is in it.</summary>
            public List<Nodo> Partes(View vista, int nivel)
            {
                var interior = new Recorrido(_consola, _nombres);
                interior.Visitar(vista, nivel);
                foreach (var parte in interior.Nodos)
                    parte.Linea = null;
                return interior.Nodos;
            }

            static string Resumen(List<Nodo> partes) =>
                string.Join(" | ", partes.Where(p => p.Lista == null && !p.EsLista && !string.IsNullOrWhiteSpace(p.Texto)).Select(p => p.Texto.Trim()));

            /// <summary>
            /// Views made from item templates, per list and item: a renderer realizes an item's view
            /// once and keeps it, so printing the screen again must not make a new one (what the app
            /// hooked on the first, e.g. a tap on a swipe view, would be lost).
            /// </summary>
            static readonly System.Runtime.CompilerServices.ConditionalWeakTable<BindableObject, System.Runtime.CompilerServices.ConditionalWeakTable<object, Dictionary<DataTemplate, View>>> _realizadas =
                new System.Runtime.CompilerServices.ConditionalWeakTable<BindableObject, System.Runtime.CompilerServices.ConditionalWeakTable<object, Dictionary<DataTemplate, View>>>();

            public static View Plantilla(DataTemplate plantilla, object item, BindableObject contenedor)
            {
                if (plantilla is DataTemplateSelector selector)
                    plantilla = selector.SelectTemplate(item, contenedor);
                if (plantilla == null)
                    return null;
                var realizadas = item == null ? null : _realizadas.GetOrCreateValue(contenedor).GetOrCreateValue(item);
                if (realizadas != null && realizadas.TryGetValue(plantilla, out var hecha))
                    return hecha;
                var contenido = plantilla.CreateContent();
                var vista = contenido as View ?? (contenido as ViewCell)?.View;
                if (vista != null)
                {
                    vista.BindingContext = item;
                    if (realizadas != null)
                        realizadas[plantilla] = vista;
                }
                return vista;
            }

            public static IEnumerable<Element> Hijos(Element e)
            {
                var hijos = ((IElementController)e).LogicalChildren.ToList();
                if (hijos.Count == 0 && e is View && !(e is Layout))
                {
                    // A stand-in that keeps its content in a property without parenting it.
                    foreach (var p in e.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                        if (typeof(View).IsAssignableFrom(p.PropertyType) && p.GetIndexParameters().Length == 0
                            && p.DeclaringType.Assembly != typeof(View).Assembly && p.GetValue(e) is View v)
                            hijos.Add(v);
                }
                if (e is Grid)
                    hijos = hijos.Select((h, i) => (h, i))
                        .OrderBy(t => t.h is BindableObject b ? Grid.GetRow(b) : 0)
                        .ThenBy(t => t.h is BindableObject b ? Grid.GetColumn(b) : 0)
                        .ThenBy(t => t.i).Select(t => t.h).ToList();
                return hijos;
            }
        }

        static string Tipo(Element e) => e.GetType().Name;

        static string SiNo(bool valor) => valor ? "sí" : "no";

        /// <summary>
        /// The date as the picker shows it. A format that is no valid .NET format (e.g. " ", how
        /// an empty nullable picker hides its date) is shown as its literal text.
        /// </summary>
        static string Fecha(DatePicker d)
        {
            var formato = string.IsNullOrEmpty(d.Format) ? "d" : d.Format;
            try { return d.Date.ToString(formato); }
            catch (FormatException) { return formato.Trim(); }
        }

        static string Fuente(ImageSource fuente)
        {
            switch (fuente)
            {
                case FileImageSource f: return f.File;
                case UriImageSource u: return u.Uri?.ToString();
                case FontImageSource fi: return "icono";
                case null: return "";
                default: return "imagen";
            }
        }

        /// <summary>The text an item shows with a display binding or member path.</summary>
        static string TextoDe(object item, BindingBase enlace)
        {
            if (item == null) return "";
            // Only a Binding's Path is followed, one public property at a time. Its Converter and
            // StringFormat are skipped, and any other kind of binding gives ToString.
            // Xamarin.Forms' Picker applies the whole ItemDisplayBinding to get an item's text, so
            // a converted or formatted display text differs here.
            if (enlace is Binding b && !string.IsNullOrEmpty(b.Path))
                return Convert.ToString(Ruta(item, b.Path), CultureInfo.CurrentCulture);
            return item.ToString();
        }

        static object Ruta(object item, string ruta)
        {
            foreach (var parte in ruta.Split('.'))
            {
                if (item == null) return null;
                var p = item.GetType().GetProperty(parte);
                item = p?.GetValue(item);
            }
            return item;
        }

        static bool Tocable(Element e) =>
            e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        // ---------------------------------------------------------------- what is on screen

        sealed class Vista
        {
            public Page Pagina;            // the page the user sees
            public FlyoutPage Flyout;       // the shell with the side menu, when there is one
            public List<Nodo> Menu;         // the side menu's nodes when it is open
            public List<Nodo> Contenido;
            public List<ToolbarItem> Barra = new List<ToolbarItem>();
            public TabbedPage Pestañas;

            public IEnumerable<Nodo> Todos => (Menu ?? new List<Nodo>()).Concat(Contenido);
        }

        Vista Recorrer()
        {
            var cadena = CadenaVisible();
            var vista = new Vista();
            var nombres = new Dictionary<object, string>();
            foreach (var p in cadena)
                Nombres(p, nombres);
            vista.Flyout = cadena.OfType<FlyoutPage>().FirstOrDefault();
            Page hoja = cadena.Count > 0 ? cadena[0] : null;
            while (true)
            {
                if (hoja is FlyoutPage f) hoja = f.Detail;
                else if (hoja is IPageContainer<Page> c && c.CurrentPage != null) hoja = c.CurrentPage;
                else break;
            }
            vista.Pagina = hoja;
            vista.Pestañas = cadena.OfType<TabbedPage>().LastOrDefault();
            foreach (var p in cadena)
                if (vista.Flyout == null || p != vista.Flyout.Flyout)
                    vista.Barra.AddRange(p.ToolbarItems);
            if (vista.Flyout != null && vista.Flyout.IsPresented)
            {
                var menu = new Recorrido(this, nombres);
                menu.Visitar(Contenido(vista.Flyout.Flyout), 0);
                vista.Menu = menu.Nodos;
            }
            var contenido = new Recorrido(this, nombres);
            var raiz = Contenido(hoja);
            if (raiz != null)
                contenido.Visitar(raiz, 0);
            vista.Contenido = contenido.Nodos;
            return vista;
        }

        static Element Contenido(Page p) => p is ContentPage cp ? (Element)cp.Content : p;

        /// <summary>x:Name of each element: the field that XAML (or the page's own code) keeps it in.</summary>
        static void Nombres(Page pagina, Dictionary<object, string> nombres)
        {
            for (var t = pagina.GetType(); t != null && t.Assembly != typeof(Page).Assembly; t = t.BaseType)
                // XAML's x:Name fields (generated) first: code-behind fields may hold the same element.
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .OrderBy(f => f.IsDefined(typeof(System.CodeDom.Compiler.GeneratedCodeAttribute), false) ? 0 : 1))
                    if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(pagina) is Element e && e != pagina && !nombres.ContainsKey(e))
                        nombres[e] = f.Name;
        }

        string Dibujar()
        {
            var sb = new StringBuilder();
            var vista = Recorrer();
            var pagina = vista.Pagina;
            if (pagina == null)
                return "(pantalla vacía)\n";
            var tipo = pagina.GetType().Name;
            sb.AppendLine(string.IsNullOrEmpty(pagina.Title) ? $"=== {tipo} ===" : $"=== {pagina.Title} ({tipo}) ===");

            var nav = pagina.Parent as NavigationPage;
            var barra = new List<string>();
            if (nav != null && NavigationPage.GetHasNavigationBar(pagina))
            {
                if (nav.StackDepth > 1 && NavigationPage.GetHasBackButton(pagina)) barra.Add("[<]");
                else if (vista.Flyout != null && vista.Flyout.Detail == nav) barra.Add("[≡]");
                barra.Add(pagina.Title ?? "");
            }
            barra.AddRange(vista.Barra.Select(t => "[" + t.Text + "]" + (t.IsEnabled ? "" : " (desactivado)")));
            if (barra.Count > 0)
                sb.AppendLine("Barra: " + string.Join("  ", barra));
            if (vista.Pestañas != null)
                sb.AppendLine("Pestañas: " + string.Join("  ", vista.Pestañas.Children.Select(c => c == vista.Pestañas.CurrentPage ? "*" + c.Title + "*" : "[" + c.Title + "]")));

            if (vista.Menu != null)
            {
                sb.AppendLine($"--- menú lateral abierto ({vista.Flyout.Flyout.GetType().Name}) ---");
                foreach (var n in vista.Menu.Where(n => n.Linea != null))
                    sb.AppendLine(n.EsLista && n.Items.Count == 0 ? n.Linea + " (vacía)" : n.Linea);
                sb.AppendLine("--- fin del menú ---");
            }
            foreach (var n in vista.Contenido.Where(n => n.Linea != null))
                sb.AppendLine(n.EsLista && n.Items.Count == 0 ? n.Linea + " (vacía)" : n.Linea);

            if (_hud != null)
                sb.AppendLine("*** HUD: " + _hud + " ***");
            if (_camara != null)
                sb.AppendLine("### CÁMARA abierta: escanear <código> (o atras)");
            if (_dialogos.Count > 0)
            {
                var dialogo = _dialogos[0];
                if (dialogo is Xamarin.Forms.Internals.AlertArguments alerta)
                {
                    sb.AppendLine("!!! ALERTA: " + alerta.Title);
                    if (!string.IsNullOrEmpty(alerta.Message))
                        sb.AppendLine("    " + alerta.Message.Replace("\n", "\n    "));
                }
                else if (dialogo is Xamarin.Forms.Internals.ActionSheetArguments hoja)
                    sb.AppendLine("!!! ELIJA: " + hoja.Title);
                var botones = Botones(dialogo);
                sb.AppendLine("    " + string.Join("  ", botones.Select((b, i) => (i + 1) + ".[" + b + "]")) + "   → responder <botón>");
                if (_dialogos.Count > 1)
                    sb.AppendLine($"    (y {_dialogos.Count - 1} alerta(s) más detrás)");
            }
            List<string> errores;
            lock (_errores) errores = _errores.Skip(_erroresMostrados).ToList();
            _erroresMostrados += errores.Count;
            foreach (var error in errores)
                sb.AppendLine("!!! EXCEPCIÓN no controlada: " + error.Split('\n')[0].Trim());
            return sb.ToString();
        }

        // ---------------------------------------------------------------- finding controls

        /// <summary>A control by x:Name, placeholder/hint/title, or the text it shows; the menu first when open.</summary>
        Element BuscarControl(string referencia)
        {
            var vista = Recorrer();
            var todos = vista.Todos.Where(n => n.Elemento != null && n.Lista == null).ToList();
            var nodo = todos.FirstOrDefault(n => Igual(n.Nombre, referencia))
                ?? todos.FirstOrDefault(n => Igual(n.Pista, referencia))
                ?? todos.FirstOrDefault(n => Igual(n.Texto, referencia))
                ?? todos.FirstOrDefault(n => Igual(Tipo(n.Elemento), referencia));
            if (nodo == null)
                throw new ErrorOrden("no hay ningún control «" + referencia + "» en la pantalla");
            return nodo.Elemento;
        }

        void Escribir(Element e, string texto)
        {
            if (e is VisualElement ve && !ve.IsEnabled)
                throw new ErrorOrden("el control está desactivado");
            if (EscribirSyncfusion(e, texto))
                return;
            switch (e)
            {
                case InputView entrada:
                    if (entrada.IsReadOnly)
                        throw new ErrorOrden("el campo es de solo lectura");
                    DarFoco(entrada);
                    // On the device the renderer pushes the text back as the user types, so
                    // TextChanged fires once per change; here the whole text arrives in one set.
                    // MaxLength and the Keyboard's allowed characters, which the Android renderer
                    // enforces on input, are not applied either, so text they would stop gets in.
                    entrada.SetValueFromRenderer(InputView.TextProperty, texto);
                    return;
                case Switch s:
                    s.SetValueFromRenderer(Switch.IsToggledProperty, LeerSiNo(texto));
                    return;
                case CheckBox c:
                    c.SetValueFromRenderer(CheckBox.IsCheckedProperty, LeerSiNo(texto));
                    return;
                case DatePicker d:
                    // First as the picker shows it (its Format, unless it is the blank " " of an
                    // empty nullable picker), then day/month/year as the handheld shows dates, then any usual date form.
                    var fecha = default(DateTime);
                    bool leida = !string.IsNullOrWhiteSpace(d.Format)
                        && DateTime.TryParseExact(texto, d.Format, CultureInfo.CurrentCulture, DateTimeStyles.None, out fecha);
                    if (!leida
                        && !DateTime.TryParseExact(texto, "d/M/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out fecha)
                        && !DateTime.TryParse(texto, CultureInfo.CurrentCulture, DateTimeStyles.None, out fecha)
                        && !DateTime.TryParse(texto, CultureInfo.InvariantCulture, DateTimeStyles.None, out fecha))
                        throw new ErrorOrden("fecha no válida: " + texto);
                    // A picker that hides Date with its own (e.g. one that can be empty) takes the
                    // chosen date through it, also when the date underneath is already that one.
                    var propia = d.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .FirstOrDefault(p => p.Name == nameof(DatePicker.Date) && p.DeclaringType != typeof(DatePicker) && p.CanWrite);
                    if (propia != null)
                        propia.SetValue(d, fecha.Date);
                    else
                        d.SetValueFromRenderer(DatePicker.DateProperty, fecha.Date);
                    return;
                case TimePicker t:
                    if (!TimeSpan.TryParse(texto, CultureInfo.InvariantCulture, out var hora))
                        throw new ErrorOrden("hora no válida: " + texto);
                    t.SetValueFromRenderer(TimePicker.TimeProperty, hora);
                    return;
                case Picker p:
                    {
                        var opciones = p.ItemsSource != null ? p.ItemsSource.Cast<object>().Select(o => TextoDe(o, p.ItemDisplayBinding)).ToList() : p.Items.ToList();
                        int i = opciones.FindIndex(o => Igual(o, texto));
                        if (i < 0)
                            throw new ErrorOrden("el selector no tiene «" + texto + "»");
                        p.SetValueFromRenderer(Picker.SelectedIndexProperty, i);
                        return;
                    }
                case Slider sl:
                    sl.SetValueFromRenderer(Slider.ValueProperty, LeerNumero(texto));
                    return;
                case Stepper st:
                    // The device's Stepper only moves by Increment through its two buttons; here
                    // any number is set in one step, and only the property's own clamp to Minimum
                    // and Maximum applies.
                    st.SetValueFromRenderer(Stepper.ValueProperty, LeerNumero(texto));
                    return;
            }
            throw new ErrorOrden("no se puede escribir en un " + Tipo(e));
        }

        static bool LeerSiNo(string texto)
        {
            switch ((texto ?? "").Trim().ToLowerInvariant())
            {
                case "si": case "sí": case "s": case "true": case "1": case "on": case "yes": return true;
                case "no": case "n": case "false": case "0": case "off": return false;
            }
            throw new ErrorOrden("se esperaba si o no");
        }

        static double LeerNumero(string texto)
        {
            if (double.TryParse(texto, NumberStyles.Float, CultureInfo.CurrentCulture, out var n)
                || double.TryParse(texto, NumberStyles.Float, CultureInfo.InvariantCulture, out n))
                return n;
            throw new ErrorOrden("número no válido: " + texto);
        }

        /// <summary>Enter/Done on the control, as Android's editor action does.</summary>
        void Intro(Element e)
        {
            if (e is VisualElement ve && !ve.IsEnabled)
                throw new ErrorOrden("el control está desactivado");
            if (IntroSyncfusion(e))
                return;
            switch (e)
            {
                case Entry entrada:
                    DarFoco(entrada);
                    VisualElement siguiente = null;
                    if (entrada.ReturnType == ReturnType.Next)
                    {
                        // Android picks the next field with its own focus search among the native
                        // views, which can land on a view that is no text input. Here it is the
                        // next enabled input view in the printed screen order, with list items
                        // left out. When there is none, focus is cleared, and Completed is raised
                        // after the focus moves, as the Android renderer does.
                        var campos = Recorrer().Todos.Where(n => n.Lista == null).Select(n => n.Elemento).OfType<InputView>().Where(c => c.IsEnabled).ToList();
                        int i = campos.IndexOf(entrada);
                        siguiente = i >= 0 && i + 1 < campos.Count ? campos[i + 1] : null;
                    }
                    if (siguiente != null) DarFoco(siguiente);
                    else QuitarFoco();
                    entrada.SendCompleted();
                    return;
                case Editor editor:
                    QuitarFoco();
                    editor.SendCompleted();
                    return;
                case SearchBar busqueda:
                    busqueda.OnSearchButtonPressed();
                    return;
            }
            throw new ErrorOrden("Intro no hace nada en un " + Tipo(e));
        }

        /// <summary>Taps a button, image button, toolbar item, tab, tapped element or list item by name or text.</summary>
        void Tocar(string referencia)
        {
            if (referencia.Length == 0)
                throw new ErrorOrden("tocar: ¿qué?");
            var vista = Recorrer();
            var todos = vista.Todos.ToList();
            Nodo nodo = todos.FirstOrDefault(n => Igual(n.Nombre, referencia) && n.Elemento != null)
                ?? todos.FirstOrDefault(n => Igual(n.Texto, referencia) && PuedeTocarse(n))
                ?? todos.FirstOrDefault(n => Igual(n.Pista, referencia) && PuedeTocarse(n));
            int espacio = referencia.LastIndexOf(' ');
            if (nodo == null && espacio > 0 && int.TryParse(referencia.Substring(espacio + 1), out int numero))
            {
                // "<name or text> N": that part of item N of a list (a button repeated in every item).
                var parte = referencia.Substring(0, espacio).Trim();
                nodo = todos.FirstOrDefault(n => n.Lista != null && n.Lista.Numero == numero && n.Numero == 0
                    && (Igual(n.Nombre, parte) || Igual(n.Texto, parte)) && PuedeTocarse(n));
            }
            if (nodo == null)
            {
                var boton = vista.Barra.FirstOrDefault(t => Igual(t.Text, referencia));
                if (boton != null)
                {
                    if (!boton.IsEnabled)
                        throw new ErrorOrden("el botón de la barra está desactivado");
                    ((IMenuItemController)boton).Activate();
                    return;
                }
                var pestaña = vista.Pestañas?.Children.FirstOrDefault(c => Igual(c.Title, referencia));
                if (pestaña != null)
                {
                    vista.Pestañas.CurrentPage = pestaña;
                    return;
                }
                throw new ErrorOrden("no hay nada que tocar con «" + referencia + "»");
            }
            TocarNodo(nodo, 1);
        }

        bool PuedeTocarse(Nodo n) =>
            n.Lista != null || (n.Elemento != null && (EsBoton(n.Elemento) || AncestroTocable(n.Elemento, VistaDelItem(n)) != null));

        bool EsBoton(Element e) => e is Button || e is ImageButton || EsBotonSyncfusion(e);

        /// <summary>The element or its nearest container with a tap gesture, not looking past <paramref name="limite"/>.</summary>
        static View AncestroTocable(Element e, Element limite = null)
        {
            for (var p = e; p != null && !(p is Page); p = p.Parent)
            {
                if (p is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    return v;
                if (p == limite)
                    break;
            }
            return null;
        }

        /// <summary>For an item or a part of one: the item's own view.</summary>
        static Element VistaDelItem(Nodo nodo) =>
            nodo.Numero > 0 ? nodo.Elemento : nodo.Lista != null && nodo.Lista.Numero > 0 ? nodo.Lista.Elemento : null;

        void TocarNodo(Nodo nodo, int toques)
        {
            var e = nodo.Elemento;
            // A disabled view on the device just ignores the touch; here the command fails with a
            // message, so no handler of the app runs.
            if (e is VisualElement ve && !ve.IsEnabled)
                throw new ErrorOrden("el control está desactivado");
            if (toques == 1 && TocarSyncfusion(e))
                return;
            if (toques == 1 && e is Button b)
            {
                b.SendPressed();
                b.SendReleased();
                b.SendClicked();
                return;
            }
            if (toques == 1 && e is ImageButton ib)
            {
                ib.SendPressed();
                ib.SendReleased();
                ib.SendClicked();
                return;
            }
            var limite = VistaDelItem(nodo);
            var tocable = e != null && (limite != null || nodo.Lista == null) ? AncestroTocable(e, limite) : null;
            if (tocable != null)
            {
                var gestos = tocable.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired == toques).ToList();
                if (gestos.Count > 0)
                {
                    foreach (var g in gestos)
                        g.SendTapped(tocable);
                    return;
                }
            }
            // Part of a list item, or the item itself: the list's item tap.
            var item = nodo.Lista != null && nodo.Numero == 0 ? nodo.Lista : nodo;
            if (item.Lista != null && item.Numero > 0)
            {
                ActuarSobreItem(item.Lista, item, toques == 2 ? Accion.Doble : Accion.Elegir);
                return;
            }
            throw new ErrorOrden("«" + (nodo.Nombre ?? nodo.Texto) + "» no reacciona al toque");
        }

        /// <summary>elegir/doble/mantener/deslizar [lista] N</summary>
        void Elemento(string resto, Accion accion)
        {
            resto = resto.Trim();
            int espacio = resto.LastIndexOf(' ');
            var numero = espacio < 0 ? resto : resto.Substring(espacio + 1);
            var referencia = espacio < 0 ? "" : Desentrecomillar(resto.Substring(0, espacio).Trim());
            if (!int.TryParse(numero, out int n) || n < 1)
                throw new ErrorOrden("se esperaba el número del elemento (1, 2, ...)");
            var vista = Recorrer();
            var listas = vista.Todos.Where(x => x.EsLista).ToList();
            Nodo lista;
            if (referencia.Length > 0)
                lista = listas.FirstOrDefault(x => Igual(x.Nombre, referencia)) ?? listas.FirstOrDefault(x => Igual(x.Pista, referencia))
                    ?? listas.FirstOrDefault(x => Igual(Tipo(x.Elemento), referencia))
                    ?? throw new ErrorOrden("no hay ninguna lista «" + referencia + "»");
            else if (vista.Menu != null && vista.Menu.Any(x => x.EsLista))
                lista = vista.Menu.First(x => x.EsLista);
            else if (listas.Count == 1)
                lista = listas[0];
            else if (listas.Count == 0)
                throw new ErrorOrden("no hay ninguna lista en la pantalla");
            else
                throw new ErrorOrden("hay varias listas, diga cuál: " + string.Join(", ", listas.Select(x => x.Nombre ?? x.Pista ?? Tipo(x.Elemento))));
            if (n > lista.Items.Count)
                throw new ErrorOrden($"la lista tiene {lista.Items.Count} elementos");
            ActuarSobreItem(lista, lista.Items[n - 1], accion);
        }

        void ActuarSobreItem(Nodo lista, Nodo item, Accion accion)
        {
            var control = lista.Elemento;
            if (control is VisualElement ve && !ve.IsEnabled)
                throw new ErrorOrden("la lista está desactivada");
            if (ItemSyncfusion(control, item, accion))
                return;
            switch (control)
            {
                case ListView lv when accion == Accion.Elegir:
                    {
                        var celdas = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
                        if (lv.IsGroupingEnabled)
                        {
                            var pos = celdas.GetGroupAndIndexOfItem(item.Item);
                            lv.NotifyRowTapped(pos.Item1, pos.Item2, item.Celda);
                        }
                        else
                            lv.NotifyRowTapped(item.Numero - 1, item.Celda);
                        return;
                    }
                case SelectableItemsView cv when accion == Accion.Elegir:
                    if (cv.SelectionMode == SelectionMode.Multiple)
                    {
                        if (!cv.SelectedItems.Remove(item.Item))
                            cv.SelectedItems.Add(item.Item);
                    }
                    else if (cv.SelectionMode == SelectionMode.Single)
                        cv.SelectedItem = item.Item;
                    else if (item.Elemento != null && AncestroTocable(item.Elemento, item.Elemento) != null)
                        TocarNodo(item, 1);
                    return;
                case Picker p when accion == Accion.Elegir:
                    p.SetValueFromRenderer(Picker.SelectedIndexProperty, item.Numero - 1);
                    return;
                case Layout<View> capa when item.Elemento is View hijo:
                    {
                        int toques = accion == Accion.Doble ? 2 : 1;
                        var gesto = new[] { hijo }.Concat(hijo.Descendants().OfType<View>())
                            .FirstOrDefault(v => v.IsVisible && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any(g => g.NumberOfTapsRequired == toques));
                        if (accion != Accion.Deslizar && accion != Accion.Mantener && gesto != null)
                        {
                            foreach (var g in gesto.GestureRecognizers.OfType<TapGestureRecognizer>().Where(g => g.NumberOfTapsRequired == toques).ToList())
                                g.SendTapped(gesto);
                            return;
                        }
                        break;
                    }
            }
            throw new ErrorOrden("esta lista no admite " + accion.ToString().ToLowerInvariant());
        }

        void Menu(string entrada)
        {
            var flyout = CadenaVisible().OfType<FlyoutPage>().FirstOrDefault()
                ?? throw new ErrorOrden("esta pantalla no tiene menú lateral");
            if (!flyout.IsPresented)
                flyout.IsPresented = true;
            if (entrada.Length == 0)
                return;
            var menu = Recorrer().Menu ?? new List<Nodo>();
            var items = menu.Where(n => n.Lista != null && n.Numero > 0).ToList();
            var nodo = int.TryParse(entrada, out int n) && n >= 1
                ? items.FirstOrDefault(x => x.Numero == n)
                : items.FirstOrDefault(x => Igual(x.Texto, entrada)) ?? menu.FirstOrDefault(x => (Igual(x.Texto, entrada) || Igual(x.Nombre, entrada)) && PuedeTocarse(x));
            if (nodo == null)
                throw new ErrorOrden("el menú no tiene «" + entrada + "»");
            TocarNodo(nodo, 1);
        }
    }
}
