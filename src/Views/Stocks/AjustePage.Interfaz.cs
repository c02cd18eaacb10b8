/*
 * Builds the stock adjustment page's interface in code. InitializeComponent creates each control,
 * keeps it in a field, wires its handlers and binds the warehouse and location combo boxes and the
 * lot list to view-model collections by property name. It also registers each field under its own
 * name in a NameScope, so name lookups resolve. Small factories give entries, numeric boxes, hint
 * wrappers and buttons shared settings. MargenOrientacion evaluates Syncfusion's orientation-aware
 * thickness outside XAML by supplying a minimal service provider.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;

using TorvaRen.SYDALOR.ViewModels.Stocks;
using System.Threading.Tasks;
using Syncfusion.SfDataGrid.XForms;
using System.Collections.ObjectModel;
using TorvaRen.SYDALOR.Controls;
using TorvaRen.SYDALOR.Models;
using System.Runtime.CompilerServices;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    public partial class AjustePage : ContentPage
    {
        #region Instance Fields

        /// <summary>
        /// Starts with zero height and zero opacity, so it takes no space until its size and
        /// opacity are changed.
        /// </summary>
        Label lblMensaje;
        Syncfusion.XForms.TextInputLayout.SfTextInputLayout inpAlmacen;
        Syncfusion.XForms.ComboBox.SfComboBox cmbAlmacen;
        Syncfusion.XForms.TextInputLayout.SfTextInputLayout inptCodBarras;
        Entry txtCodBarras;
        Syncfusion.XForms.TextInputLayout.SfTextInputLayout inptMatricula;
        Entry txtMatricula;
        Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox ntxtCantidad;
        Label lblDescArticulo;
        StackLayout zonaLotes;
        Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox ntxtCantidadActual;
        Syncfusion.XForms.TextInputLayout.SfTextInputLayout sfTxtCantidadAsignada;
        Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox ntxtCantidadAsignada;
        Syncfusion.XForms.TextInputLayout.SfTextInputLayout sfTxtCantidadPendiente;
        Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox ntxtCantidadPendiente;
        Entry txtLote;
        Syncfusion.XForms.TextInputLayout.SfTextInputLayout sfTxtCantidadLote;
        Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox ntxtCantidadLote;
        TorvaRen.SYDALOR.Controls.NullableDatePicker datFechaCaducidad;
        Syncfusion.XForms.ComboBox.SfComboBox cmbUbicacion;
        Syncfusion.XForms.Buttons.SfButton btnAceptarCB;
        Syncfusion.XForms.Buttons.SfButton btnCancelarCB;
        Syncfusion.XForms.Buttons.SfButton btnAceptarLineaLote;
        Syncfusion.XForms.Buttons.SfButton btnCancelarLineaLote;
        StackLayout znaListLotes;
        Syncfusion.ListView.XForms.SfListView listView;
        DataTemplate RightSwipeTemplate;
        DataTemplate ItemTemplate;
        StackLayout zonaNSerie;
        Entry txtNSerie;

        #endregion

        /// <summary>
        /// The theme dictionaries must be merged first, because lblDescArticulo and CrearBoton read
        /// Resources by key and would fail on a missing key. zonaBotonesCB is built in the middle
        /// but added to panel last. The whole grid is wrapped in a ScrollView.
        /// </summary>
        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.MergedDictionaries.Add(new TorvaRen.SYDALOR.Themes.LightTheme());
            Resources.MergedDictionaries.Add(new TorvaRen.SYDALOR.Themes.Styles());

            var contenido = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            contenido.Margin = MargenOrientacion(new Syncfusion.XForms.Core.OnPlatformOrientationThickness
            {
                PhonePortrait = new Thickness(5, 5),
                PhoneLandscape = new Thickness(100, 10)
            }, contenido);
            Grid.SetRow(contenido, 0);

            var panel = new StackLayout();

            lblMensaje = new Label
            {
                Text = "Label",
                TextColor = Color.White,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 0,
                Opacity = 0,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(lblMensaje, 0);
            panel.Children.Add(lblMensaje);

            cmbAlmacen = new Syncfusion.XForms.ComboBox.SfComboBox
            {
                IsEditableMode = false,
                DisplayMemberPath = "DescAlmacen",
                SelectedValuePath = "IDAlmacen",
                TextSize = 12,
                HeightRequest = AlturaPorPlataforma(55, 25)
            };
            cmbAlmacen.SetBinding(Syncfusion.XForms.ComboBox.SfComboBox.DataSourceProperty, "AlmacenesCollection");
            cmbAlmacen.SelectionChanged += cmbAlmacen_SelectionChanged;
            inpAlmacen = new Syncfusion.XForms.TextInputLayout.SfTextInputLayout
            {
                Hint = "Almacen",
                InputView = cmbAlmacen
            };
            panel.Children.Add(inpAlmacen);

            var zonaLecturas = new StackLayout
            {
                Padding = new Thickness(0, -20, 0, 0),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            txtCodBarras = CrearEntrada(250, 12, AlturaPorPlataforma(45, 25));
            txtCodBarras.Completed += txtCodBarras_Completed;
            txtCodBarras.TextChanged += txtCodBarras_TextChanged;
            inptCodBarras = CrearCampo("Codigo de Barras", txtCodBarras);
            zonaLecturas.Children.Add(inptCodBarras);

            txtMatricula = CrearEntrada(210, 14, AlturaPorPlataforma(45, 25));
            txtMatricula.Completed += txtMatricula_Completed;
            txtMatricula.TextChanged += txtMatricula_TextChanged;
            inptMatricula = CrearCampo("Matricula", txtMatricula);
            zonaLecturas.Children.Add(inptMatricula);

            ntxtCantidad = CrearNumerico(12);
            ntxtCantidad.Completed += ntxtCantidad_Completed;
            zonaLecturas.Children.Add(CrearCampo("Cant.", ntxtCantidad));

            panel.Children.Add(zonaLecturas);

            lblDescArticulo = new Label
            {
                Text = "DESCRIPCION DEL ARTICULO",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontFamily = (string)Resources["Montserrat-Bold"],
                FontSize = 14
            };
            panel.Children.Add(lblDescArticulo);

            zonaLotes = new StackLayout { Padding = new Thickness(0, 0, 0, 0) };

            var zonaCantidades = new StackLayout { Orientation = StackOrientation.Horizontal };

            ntxtCantidadActual = CrearNumerico(14);
            zonaCantidades.Children.Add(CrearCampo("Stock Actual", ntxtCantidadActual));

            ntxtCantidadAsignada = CrearNumerico(14);
            sfTxtCantidadAsignada = CrearCampo("Cant. Asignada", ntxtCantidadAsignada);
            zonaCantidades.Children.Add(sfTxtCantidadAsignada);

            ntxtCantidadPendiente = CrearNumerico(14);
            sfTxtCantidadPendiente = CrearCampo("Cant. Pendiente", ntxtCantidadPendiente);
            zonaCantidades.Children.Add(sfTxtCantidadPendiente);

            zonaLotes.Children.Add(zonaCantidades);

            var zonaLote = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, -22, 0, 0)
            };

            txtLote = CrearEntrada(180, 14, 45);
            txtLote.Completed += txtLote_Completed;
            txtLote.TextChanged += txtLote_TextChanged;
            zonaLote.Children.Add(CrearCampo("Lote", txtLote));

            ntxtCantidadLote = CrearNumerico(12);
            ntxtCantidadLote.Completed += ntxtCantidadLote_Completed;
            sfTxtCantidadLote = CrearCampo("Cant. Lote", ntxtCantidadLote);
            zonaLote.Children.Add(sfTxtCantidadLote);

            datFechaCaducidad = new TorvaRen.SYDALOR.Controls.NullableDatePicker
            {
                Format = "dd/MM/yyyy",
                HeightRequest = AlturaPorPlataforma(45, 25)
            };
            zonaLote.Children.Add(CrearCampo("F. Caduc.", datFechaCaducidad));

            zonaLotes.Children.Add(zonaLote);

            var zonaUbicacion = new StackLayout { Orientation = StackOrientation.Horizontal };

            cmbUbicacion = new Syncfusion.XForms.ComboBox.SfComboBox
            {
                IsEditableMode = false,
                WidthRequest = 250,
                DisplayMemberPath = "DescUbicacion",
                SelectedValuePath = "IDUbicacion",
                TextSize = 14,
                HeightRequest = AlturaPorPlataforma(45, 25)
            };
            cmbUbicacion.SetBinding(Syncfusion.XForms.ComboBox.SfComboBox.DataSourceProperty, "UbicacionesCollection");
            var campoUbicacion = CrearCampo("Ubicación", cmbUbicacion);
            campoUbicacion.Padding = new Thickness(0, -22, 0, 0);
            zonaUbicacion.Children.Add(campoUbicacion);

            zonaLotes.Children.Add(zonaUbicacion);

            var zonaBotonesCB = CrearZonaBotones();
            btnAceptarCB = CrearBoton("Aceptar", 120, btnAceptarCB_Clicked);
            zonaBotonesCB.Children.Add(btnAceptarCB);
            btnCancelarCB = CrearBoton("Cancelar", 120, btnCancelarCB_Clicked);
            zonaBotonesCB.Children.Add(btnCancelarCB);

            var zonaBotonesLote = CrearZonaBotones();
            btnAceptarLineaLote = CrearBoton("Añadir Lote", 150, btnAceptar_Clicked);
            zonaBotonesLote.Children.Add(btnAceptarLineaLote);
            btnCancelarLineaLote = CrearBoton("Cancelar", 150, btnCancelarLineaLote_Clicked);
            zonaBotonesLote.Children.Add(btnCancelarLineaLote);
            zonaLotes.Children.Add(zonaBotonesLote);

            znaListLotes = new StackLayout { Margin = new Thickness(0, 0, 0, 0) };

            var cabeceraLotes = new StackLayout
            {
                BackgroundColor = Color.Black,
                Margin = new Thickness(0, 0, 0, 0)
            };
            cabeceraLotes.Children.Add(new Label
            {
                Text = "DETALLE LOTES LEIDOS",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = 18,
                HeightRequest = 35
            });
            znaListLotes.Children.Add(cabeceraLotes);

            var zonaLista = new StackLayout { HeightRequest = 200 };

            listView = new Syncfusion.ListView.XForms.SfListView
            {
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsScrollBarVisible = true,
                ItemSize = 70,
                AllowSwiping = true,
                SwipeOffset = 120,
                SwipeThreshold = 30
            };
            listView.SetBinding(Syncfusion.ListView.XForms.SfListView.ItemsSourceProperty, "LineasAjusteLote");
            listView.SwipeStarted += listView_SwipeStarted;
            listView.SwipeEnded += listView_SwipeEnded;
            listView.Swiping += listView_Swiping;
            RightSwipeTemplate = CrearPlantillaSwipe();
            listView.RightSwipeTemplate = RightSwipeTemplate;
            ItemTemplate = new DataTemplate(LoadItemTemplate);
            listView.ItemTemplate = ItemTemplate;
            zonaLista.Children.Add(listView);

            znaListLotes.Children.Add(zonaLista);
            zonaLotes.Children.Add(znaListLotes);
            panel.Children.Add(zonaLotes);

            zonaNSerie = new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, -16, 0, 0)
            };
            txtNSerie = CrearEntrada(230, 12, 55);
            txtNSerie.Completed += txtNSerie_Completed;
            zonaNSerie.Children.Add(new Syncfusion.XForms.TextInputLayout.SfTextInputLayout
            {
                Hint = "Nº de Serie",
                InputView = txtNSerie
            });
            panel.Children.Add(zonaNSerie);
            // Aceptar and Cancelar serve every kind of item, so they sit below the lot and serial
            // zones instead of inside the lot zone.
            panel.Children.Add(zonaBotonesCB);

            contenido.Children.Add(panel);

            var rejilla = new Grid();
            rejilla.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rejilla.Children.Add(contenido);

            Content = new ScrollView { Content = rejilla };

            Xamarin.Forms.Internals.INameScope nombres = new Xamarin.Forms.Internals.NameScope();
            Xamarin.Forms.Internals.NameScope.SetNameScope(this, nombres);
            nombres.RegisterName("lblMensaje", lblMensaje);
            nombres.RegisterName("inpAlmacen", inpAlmacen);
            nombres.RegisterName("cmbAlmacen", cmbAlmacen);
            nombres.RegisterName("inptCodBarras", inptCodBarras);
            nombres.RegisterName("txtCodBarras", txtCodBarras);
            nombres.RegisterName("inptMatricula", inptMatricula);
            nombres.RegisterName("txtMatricula", txtMatricula);
            nombres.RegisterName("ntxtCantidad", ntxtCantidad);
            nombres.RegisterName("lblDescArticulo", lblDescArticulo);
            nombres.RegisterName("zonaLotes", zonaLotes);
            nombres.RegisterName("ntxtCantidadActual", ntxtCantidadActual);
            nombres.RegisterName("sfTxtCantidadAsignada", sfTxtCantidadAsignada);
            nombres.RegisterName("ntxtCantidadAsignada", ntxtCantidadAsignada);
            nombres.RegisterName("sfTxtCantidadPendiente", sfTxtCantidadPendiente);
            nombres.RegisterName("ntxtCantidadPendiente", ntxtCantidadPendiente);
            nombres.RegisterName("txtLote", txtLote);
            nombres.RegisterName("sfTxtCantidadLote", sfTxtCantidadLote);
            nombres.RegisterName("ntxtCantidadLote", ntxtCantidadLote);
            nombres.RegisterName("datFechaCaducidad", datFechaCaducidad);
            nombres.RegisterName("cmbUbicacion", cmbUbicacion);
            nombres.RegisterName("btnAceptarCB", btnAceptarCB);
            nombres.RegisterName("btnCancelarCB", btnCancelarCB);
            nombres.RegisterName("btnAceptarLineaLote", btnAceptarLineaLote);
            nombres.RegisterName("btnCancelarLineaLote", btnCancelarLineaLote);
            nombres.RegisterName("znaListLotes", znaListLotes);
            nombres.RegisterName("listView", listView);
            nombres.RegisterName("RightSwipeTemplate", RightSwipeTemplate);
            nombres.RegisterName("ItemTemplate", ItemTemplate);
            nombres.RegisterName("zonaNSerie", zonaNSerie);
            nombres.RegisterName("txtNSerie", txtNSerie);
        }

        /// <summary>
        /// Picks the second argument on iOS and the first elsewhere. For example,
        /// AlturaPorPlataforma(45, 25) gives 25 on iOS and 45 on Android.
        /// </summary>
        private static double AlturaPorPlataforma(double resto, double ios)
        {
            return Device.RuntimePlatform == Device.iOS ? ios : resto;
        }

        /// <summary>
        /// Text prediction and spell check are turned off, and the return key shows Done, so each
        /// Completed handler fires on a single key press.
        /// </summary>
        private static Entry CrearEntrada(double ancho, double tamanoFuente, double alto)
        {
            return new Entry
            {
                WidthRequest = ancho,
                HeightRequest = alto,
                ReturnType = ReturnType.Done,
                IsTextPredictionEnabled = false,
                IsSpellCheckEnabled = false,
                FontSize = tamanoFuente
            };
        }

        /// <summary>
        /// Starts at "0" with a decimal parser and "n" formatting. SelectAllOnFocus makes the first
        /// keystroke replace the whole value.
        /// </summary>
        private static Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox CrearNumerico(double tamanoFuente)
        {
            return new Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox
            {
                Value = "0",
                FontSize = tamanoFuente,
                ParserMode = Syncfusion.SfNumericTextBox.XForms.Parsers.Decimal,
                SelectAllOnFocus = true,
                ReturnType = ReturnType.Done,
                FormatString = "n",
                HeightRequest = AlturaPorPlataforma(45, 25)
            };
        }

        /// <summary>
        /// Wraps any view in a filled container that shows titulo as its floating hint.
        /// </summary>
        private static Syncfusion.XForms.TextInputLayout.SfTextInputLayout CrearCampo(string titulo, View entrada)
        {
            return new Syncfusion.XForms.TextInputLayout.SfTextInputLayout
            {
                Hint = titulo,
                ContainerType = Syncfusion.XForms.TextInputLayout.ContainerType.Filled,
                InputView = entrada
            };
        }

        private static StackLayout CrearZonaBotones()
        {
            return new StackLayout
            {
                Padding = new Thickness(0, 0, 0, 0),
                HeightRequest = 50,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };
        }

        /// <summary>
        /// This is an instance method because it reads SfButtonStyle from Resources, so it only
        /// works after InitializeComponent has merged the theme dictionaries. Its margin varies
        /// with idiom and orientation, from 8,5 on a portrait phone to 300,50 on a landscape
        /// tablet.
        /// </summary>
        private Syncfusion.XForms.Buttons.SfButton CrearBoton(string texto, double ancho, EventHandler<EventArgs> pulsado)
        {
            var boton = new Syncfusion.XForms.Buttons.SfButton();
            boton.Margin = MargenOrientacion(new Syncfusion.XForms.Core.OnPlatformOrientationThickness
            {
                PhonePortrait = new Thickness(8, 5),
                PhoneLandscape = new Thickness(150, 27),
                TabletPortrait = new Thickness(200, 50),
                TabletLandscape = new Thickness(300, 50),
                Desktop = new Thickness(30)
            }, boton);
            boton.Style = (Style)Resources["SfButtonStyle"];
            boton.Text = texto;
            boton.WidthRequest = ancho;
            boton.Clicked += pulsado;
            boton.CornerRadius = new Thickness(5);
            return boton;
        }

        /// <summary>
        /// Calls the extension's ProvideValue directly, as XAML would, and casts the result to
        /// Thickness.
        /// </summary>
        private static Thickness MargenOrientacion(Syncfusion.XForms.Core.OnPlatformOrientationThickness margen, BindableObject destino)
        {
            return (Thickness)((Xamarin.Forms.Xaml.IMarkupExtension)margen).ProvideValue(new DestinoMargen(destino));
        }

        /// <summary>
        /// Answers only requests for IProvideValueTarget, returning itself. Any other service type
        /// yields null.
        /// </summary>
        private class DestinoMargen : IServiceProvider, Xamarin.Forms.Xaml.IProvideValueTarget
        {
            public DestinoMargen(object destino)
            {
                TargetObject = destino;
            }

            public object TargetObject { get; }

            /// <summary>
            /// Always reports MarginProperty, so this target only suits margin values.
            /// </summary>
            public object TargetProperty => View.MarginProperty;

            public object GetService(Type serviceType)
            {
                return serviceType == typeof(Xamarin.Forms.Xaml.IProvideValueTarget) ? this : null;
            }
        }
    }
}
