/*
 * Runs a blind stock-count screen. The user picks a warehouse and a count date and presses start,
 * which locks that header. Each line then takes an article code, optionally reached through a
 * matricula scan, plus a lot or serial, a location and a quantity, and is sent on its own to
 * StocksService. Choosing a warehouse reloads its locations into the view model. Validation also
 * queries the article and sets the lot and serial flags that the save step reads afterwards, so
 * validation must finish before the record is built. Every notice goes through one fading label.
 */
using TorvaRen.SYDALOR.Controls;
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource.Extensions;
using Syncfusion.XForms.ComboBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventarioCiegoPage : ContentPage
    {
        #region Variables
        /// <summary>
        /// Value of the global parameter IBGXM, read once at construction. A null or empty value is
        /// stored as "0". Only "1" shows the matricula field, makes it mandatory and sends focus
        /// there after each reset.
        /// </summary>
        private string sGestionPorMatricula;
        /// <summary>
        /// Set by ValidaExisteArticulo from the article record and read when the count line is
        /// built. It is cleared on every reset and at the start of each article lookup.
        /// </summary>
        private Boolean bArticuloPorLotes = false;
        /// <summary>
        /// Same life cycle as bArticuloPorLotes, but for serial-managed articles.
        /// </summary>
        private Boolean bArticuloPorNSerie = false;
        /// <summary>
        /// The same instance as BindingContext. It holds the warehouse and location collections
        /// that the combos display.
        /// </summary>
        private InventarioViewModel viewModel;
        #endregion

        #region Constructor
        public InventarioCiegoPage()
        {
            this.InitializeComponent();
            this.BindingContext = new InventarioViewModel();
            this.viewModel = (InventarioViewModel)this.BindingContext;
            this.sGestionPorMatricula = Helpers.Utils.GetValorParametroGlobal("IBGXM");

            if (this.sGestionPorMatricula == null || this.sGestionPorMatricula == string.Empty)
            {
                this.sGestionPorMatricula = "0";
            }

            this.SetToolBarItems();
        }
        #endregion

        #region Métodos Heredados
        /// <summary>
        /// Runs each time the page appears, including on return from the detail page. The warehouse
        /// list is reloaded, the header becomes editable again, and the entry zone is hidden and
        /// cleared, so counting restarts from the header.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                await RellenarAlmacenes();

                // Passing true enables the warehouse, date and start controls.
                bloquearValoresZonaInventario(true);
                this.znaRegitroCB.IsVisible = false;

                this.resetearValoresZonaCB();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }
        }
        #endregion

        #region Eventos
        /// <summary>
        /// Start requires a selected warehouse with a non-empty value. Once started, warehouse and
        /// date are disabled, so they stay fixed for every line entered until the page appears
        /// again.
        /// </summary>
        void btnEmpezar_Clicked(object sender, EventArgs e)
        {
            if (this.cmbAlmacen.SelectedValue == null)
            {
                mostrarMensaje("El almacen es un dato obligatorio.", Color.Red);
                return;
            }

            if (this.cmbAlmacen.SelectedValue.ToString() == string.Empty)
            {
                mostrarMensaje("El almacen es un dato obligatorio.", Color.Red);
                return;
            }

            bloquearValoresZonaInventario(false);
            this.znaRegitroCB.IsVisible = true;

            // Clearing the zone also moves focus to its first input.
            this.resetearValoresZonaCB();
        }

        void txtMatricula_Completed(object sender, EventArgs e)
        {
            this.realizarBusquedaMatricula();
        }

        /// <summary>
        /// Handles scanners that end a read with a newline, which Completed would not catch. The
        /// check needs at least three characters: "AB\n" (length 3) starts the search, while "A\n"
        /// (length 2) leaves the last character unchecked.
        /// </summary>
        void txtMatricula_TextChanged(object sender, TextChangedEventArgs e)
        {
            string sUltimoCaracter = "";

            if (!String.IsNullOrEmpty(e.NewTextValue))
            {
                if (e.NewTextValue.Length > 2)
                {
                    sUltimoCaracter = e.NewTextValue.Substring((e.NewTextValue.Length - 1), 1);
                }
            }

            if (sUltimoCaracter == "\n")
            {
                this.realizarBusquedaMatricula();
            }
        }

        void txtCodBarras_Completed(object sender, EventArgs e)
        {
        }

        void txtCodBarras_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Validation runs first because it also looks up the article and refreshes the lot and
        /// serial flags used below. The entry zone is cleared only after the service reports
        /// success, so a failed save keeps the typed values for a retry.
        /// </summary>
        async void btnAceptarCB_Clicked(object sender, EventArgs e)
        {
            try
            {
                Boolean bRealizarInventario = await this.ValidarInformacionInventario();

                if (bRealizarInventario)
                {
                    using (new HUD("Insertando registro, espere por favor..."))
                    {
                        Inventario inventario = new Inventario();
                        inventario.TipoInventario = "ciego";
                        // SelectedValue cannot be null here because validation already rejected a
                        // missing or empty warehouse.
                        inventario.IDAlmacen = this.cmbAlmacen.SelectedValue.ToString();
                        inventario.FechaInventario = this.datFechaInventario.Date;
                        inventario.Matricula = Utils.GetMatriculaLimpia(this.txtMatricula.Text); ;
                        inventario.IDArticulo = await Utils.GetTrozoCodigoBarras(this.txtCodBarras.Text, "01");
                        // Validation has already checked that the quantity is present and not
                        // below zero.
                        inventario.Cantidad = Convert.ToDouble(this.ntxtCantidad.Value.ToString());
                        inventario.GestionStockPorLotes = this.bArticuloPorLotes;
                        inventario.GestionStockPorNSerie = this.bArticuloPorNSerie;
                        // A location is required only for lot-managed articles, so otherwise a
                        // missing selection is sent as null.
                        inventario.IDUbicacion = this.cmbUbicacion.SelectedValue?.ToString();

                        if (this.bArticuloPorLotes)
                        {
                            inventario.Lote = this.txtLote.Text;
                            // The expiry date is sent only for lot-managed articles.
                            inventario.FechaCaducidad = this.datFechaCaducidad.NullableDate;
                        }

                        // Serial numbers are typed into the lot field and stored in Lote as well.
                        if (this.bArticuloPorNSerie)
                        {
                            inventario.Lote = this.txtLote.Text;
                        }

                        // The service takes a list, so the single line is wrapped in a one-element
                        // list.
                        List<Inventario> lstInventario = new List<Inventario>();
                        lstInventario.Add(inventario);

                        StocksService stocksService = new StocksService();
                        Helpers.ResponseInventario responseInventario = await stocksService.SetLineaInventario(lstInventario, false);

                        if (responseInventario.IsSuccess)
                        {
                            mostrarMensaje(responseInventario.Message, Color.Green);
                            this.resetearValoresZonaCB();
                        }
                        else
                        {
                            mostrarMensaje(responseInventario.Message, Color.Red);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }
        }

        void btnCancelarCB_Clicked(object sender, EventArgs e)
        {
            this.resetearValoresZonaCB();
        }
        #endregion

        #region Métodos
        /// <summary>
        /// The selected item is cast to Almacen. A non-empty IDAlmacen loads that warehouse's
        /// locations. An empty one empties the location list and shows a message.
        /// </summary>
        async void cmbAlmacen_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (((Almacen)e.Value).IDAlmacen != string.Empty)
            {
                await this.RellenarUbicaciones(this.cmbAlmacen.SelectedValue.ToString());
            }
            else
            {
                this.viewModel.UbicacionesCollection.Clear();
                mostrarMensaje("El almacen no puede estar vacio.", Color.Red);
            }
        }

        /// <summary>
        /// Both flags are cleared first, so a failed lookup leaves them false. "\r\n" is stripped
        /// from the scanned text before the "01" fragment is taken. The method returns true only
        /// when the service call succeeds, and the flags are then read from the first returned
        /// record.
        /// </summary>
        private async Task<Boolean> ValidaExisteArticulo()
        {
            this.bArticuloPorLotes = false;
            this.bArticuloPorNSerie = false;

            Boolean bExisteArticulo = false;
            String sCodBarrasAnalizada = await Utils.GetTrozoCodigoBarras(this.txtCodBarras.Text.Replace("\r\n", ""), "01");

            using (new HUD("Consultando Articulo, espere por favor..."))
            {
                StocksService stocksService = new StocksService();
                Helpers.ResponseArticulo responseArticulo = await stocksService.GetInfoArticulo(sCodBarrasAnalizada, true, "");

                if (responseArticulo.IsSuccess)
                {
                    if (responseArticulo.InfoArticulo[0].GestionStockPorLotes)
                    {
                        this.bArticuloPorLotes = true;
                    }

                    if (responseArticulo.InfoArticulo[0].GestionStockPorNSerie)
                    {
                        this.bArticuloPorNSerie = true;
                    }

                    bExisteArticulo = true;
                }
            }

            return bExisteArticulo;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, each with its own message:
        /// warehouse, article text, article existence (which refreshes the flags), lot and location
        /// for lot-managed articles, serial for serial-managed ones, matricula when IBGXM is "1",
        /// then quantity. For example, a lot article with a lot but no location fails on location
        /// before quantity is reached.
        /// </summary>
        private async Task<bool> ValidarInformacionInventario()
        {
            if (this.cmbAlmacen.SelectedValue == null)
            {
                mostrarMensaje("El Almacen no puede estar vacio.", Color.Red);
                return false;
            }

            if (this.cmbAlmacen.SelectedValue.ToString() == string.Empty)
            {
                mostrarMensaje("El Almacen no puede estar vacio.", Color.Red);
                return false;
            }

            if (this.txtCodBarras.Text == string.Empty)
            {
                mostrarMensaje("El Articulo no puede estar vacio.", Color.Red);
                return false;
            }

            Boolean bResult = await this.ValidaExisteArticulo();

            if (!bResult)
            {
                mostrarMensaje("El Articulo no existe en el sistema.", Color.Red);
                return false;
            }

            // Use these flags only after the lookup above, since it sets them for the current
            // article.
            if (this.bArticuloPorLotes)
            {
                if (this.txtLote.Text == string.Empty)
                {
                    mostrarMensaje("El Lote no puede estar vacio.", Color.Red);
                    return false;
                }

                if (this.cmbUbicacion.SelectedValue == null)
                {
                    mostrarMensaje("La Ubicacion de Origen no puede estar vacio.", Color.Red);
                    return false;
                }

                if (this.cmbUbicacion.SelectedValue.ToString() == string.Empty)
                {
                    mostrarMensaje("La Ubicacion de Origen no puede estar vacio.", Color.Red);
                    return false;
                }
            }

            if (this.bArticuloPorNSerie)
            {
                if (this.txtLote.Text == string.Empty)
                {
                    mostrarMensaje("El Numero de Serie no puede estar vacio.", Color.Red);
                    return false;
                }
            }

            if (this.sGestionPorMatricula == "1")
            {
                if (this.txtMatricula.Text == string.Empty)
                {
                    mostrarMensaje("La Matricula no puede estar vacia.", Color.Red);
                    return false;
                }
            }

            // Every reset puts the quantity at -1, which fails the next check, so each line needs
            // a quantity typed in. Zero is accepted.
            if (this.ntxtCantidad.Value == null)
            {
                mostrarMensaje("La cantidad no puede ser menor que 0.", Color.Red);
                return false;
            }

            if (Convert.ToDouble(this.ntxtCantidad.Value.ToString()) < 0)
            {
                mostrarMensaje("La cantidad no puede ser menor que 0.", Color.Red);
                return false;
            }

            return true;
        }

        /// <summary>
        /// On success the warehouses are sorted by description into a new collection. A successful
        /// reply with a null list leaves the current collection as it is. A failure shows the
        /// service message.
        /// </summary>
        private async Task RellenarAlmacenes()
        {
            using (new HUD("Cargando Almacenes, espere por favor..."))
            {
                StocksService stocksService = new StocksService();
                Helpers.ResponseAlmacen responseAlmacen = await stocksService.GetAlmacenes(string.Empty, false);

                if (responseAlmacen.IsSuccess)
                {
                    if (responseAlmacen.Almacenes != null)
                    {
                        var collection = responseAlmacen.Almacenes.ToObservableCollection();

                        //Se ordenan los Almacenes por la descripcion
                        viewModel.AlmacenesCollection = collection.OrderBy(x => x.DescAlmacen).ToObservableCollection<Almacen>();
                    }
                }
                else
                {
                    mostrarMensaje(responseAlmacen.Message, Color.Red);
                }
            }
        }

        /// <summary>
        /// A successful reply with a list replaces the collection, sorted by DescUbicacion. A null
        /// list or a failure empties it, so locations from the previous warehouse are never left
        /// after a reload.
        /// </summary>
        private async Task RellenarUbicaciones(string IDAlmacen)
        {
            using (new HUD("Cargando Ubicaciones, espere por favor..."))
            {
                StocksService stocksService = new StocksService();
                Helpers.ResponseAlmacen responseUbicacion = await stocksService.GetUbicacionesAlmacen(IDAlmacen, string.Empty, string.Empty);

                if (responseUbicacion.IsSuccess)
                {
                    if (responseUbicacion.Ubicaciones != null)
                    {
                        //Se ordenan las Ubicaciones por la descripcion
                        viewModel.UbicacionesCollection = responseUbicacion.Ubicaciones.OrderBy(x => x.DescUbicacion).ToObservableCollection<Ubicacion>();
                    }
                    else
                    {
                        viewModel.UbicacionesCollection.Clear();
                    }
                }
                else
                {
                    viewModel.UbicacionesCollection.Clear();
                    mostrarMensaje(responseUbicacion.Message, Color.Red);
                }
            }
        }

        /// <summary>
        /// Despite the name, true enables the header controls and false disables them.
        /// </summary>
        private void bloquearValoresZonaInventario(Boolean estado)
        {
            this.cmbAlmacen.IsEnabled = estado;
            this.datFechaInventario.IsEnabled = estado;
            this.btnEmpezar.IsEnabled = estado;
        }

        /// <summary>
        /// Codes that Utils.GetEsLeidaMatricula rejects are cleared and focus returns to the field
        /// for a new scan. Otherwise the cleaned code is looked up. On success, article, lot and
        /// location come from the first record and focus moves to location. On failure those fields
        /// are cleared and focus goes to the article field for manual entry. In both cases the
        /// quantity returns to -1 and must be typed.
        /// </summary>
        private async void realizarBusquedaMatricula()
        {
            string sCodigoMatricula = this.txtMatricula.Text.Replace("\r\n", "");

            Boolean bEsMatricula = Utils.GetEsLeidaMatricula(sCodigoMatricula);

            if (!bEsMatricula)
            {
                mostrarMensaje("El código leido no es una matricula.", Color.Red);

                this.txtMatricula.Text = string.Empty;
                // The one-millisecond await lets the handler return before focus is requested.
                await Task.Delay(1);
                this.txtMatricula.Focus();

                return;
            }

            sCodigoMatricula = Utils.GetMatriculaLimpia(sCodigoMatricula);

            using (new HUD("Buscando Matricula, espere por favor..."))
            {
                StocksService stocksService = new StocksService();
                Helpers.ResponseMatriculaInventarioCiego responseMatriculaInventarioCiego = await stocksService.GetBusquedaMatriculaInventarioCiego(sCodigoMatricula, "");

                if (responseMatriculaInventarioCiego.IsSuccess)
                {
                    this.txtCodBarras.Text = (string)Utils.Nz(responseMatriculaInventarioCiego.Registros[0].IDArticulo, string.Empty);
                    this.txtLote.Text = (string)Utils.Nz(responseMatriculaInventarioCiego.Registros[0].Lote, string.Empty);
   
                  
                    this.cmbUbicacion.Text = (string)Utils.Nz(responseMatriculaInventarioCiego.Registros[0].Ubicacion, string.Empty);
                    // The location is set both by text and by selecting the label's own location
                    // in the current warehouse's list.
                    this.cmbUbicacion.SelectedValue = responseMatriculaInventarioCiego.Registros[0].Ubicacion;

                    this.ntxtCantidad.Value = -1;

                    await Task.Delay(1);
                    this.cmbUbicacion.Focus();
                }
                else
                {
                    this.txtCodBarras.Text = string.Empty;
                    this.txtLote.Text = string.Empty;
                    this.cmbUbicacion.Text = string.Empty;
                    this.cmbUbicacion.SelectedIndex = 0;
                    this.ntxtCantidad.Value = -1; ;

                    await Task.Delay(1);
                    this.txtCodBarras.Focus();
                }
            }
        }

        /// <summary>
        /// Clears the entry fields and both flags but leaves warehouse and date untouched. When
        /// IBGXM is "1" the matricula input is shown and focused. Otherwise it is hidden and focus
        /// goes to the article code.
        /// </summary>
        private async void resetearValoresZonaCB()
        {
            this.bArticuloPorLotes = false;
            this.bArticuloPorNSerie = false;

            this.txtCodBarras.Text = string.Empty;
            this.txtMatricula.Text = string.Empty;
            this.txtLote.Text = string.Empty;
            // -1 is the "not entered" value that validation rejects.
            this.ntxtCantidad.Value = -1;
            this.datFechaCaducidad.CleanDate();
            this.cmbUbicacion.Text = string.Empty;
            this.cmbUbicacion.SelectedIndex = 0;
  
            this.inptCodBarras.IsVisible = true;

            if (this.sGestionPorMatricula == "1")
            {
                this.inptMatricula.IsVisible = true;

                await Task.Delay(1);
                this.txtMatricula.Focus();
            }
            else
            {
                this.inptMatricula.IsVisible = false;

                await Task.Delay(1);
                this.txtCodBarras.Focus();
            }
        }

        /// <summary>
        /// Clearing first keeps the toolbar at exactly one item even if this runs again.
        /// </summary>
        private void SetToolBarItems()
        {
            ToolbarItems.Clear();
            this.ToolbarItems.Add(this.GetDetalleInventarioToolBarItem());
        }

        private ToolbarItem GetDetalleInventarioToolBarItem()
        {
            ToolbarItem toolbarItem = new ToolbarItem();
            toolbarItem.Text = "Detalle Inventario";
            toolbarItem.IconImageSource = new FontImageSource()
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                Size = 30,
                Color = Color.White,
                Glyph = "\ufce0"
            };
            // The handler is attached once per item created, and the item is created only from
            // SetToolBarItems.
            toolbarItem.Clicked += DetalleInventarioToolBarItem_Clicked;

            return toolbarItem;
        }

        /// <summary>
        /// Opening the detail page needs a chosen warehouse. It receives the description shown in
        /// the combo and the warehouse ID.
        /// </summary>
        private async void DetalleInventarioToolBarItem_Clicked(object sender, EventArgs e)
        {
            if (this.cmbAlmacen.SelectedValue == null)
            {
                mostrarMensaje("El almacen es un dato obligatorio.", Color.Red);
                return;
            }

            if (this.cmbAlmacen.SelectedValue.ToString() == string.Empty)
            {
                mostrarMensaje("El almacen es un dato obligatorio.", Color.Red);
                return;
            }

            InventarioDetallePage inventarioDetallePage = new InventarioDetallePage();
            inventarioDetallePage.DescAlmacen = this.cmbAlmacen.Text;
            inventarioDetallePage.IDAlmacen = this.cmbAlmacen.SelectedValue.ToString();

            await this.Navigation.PushAsync(inventarioDetallePage);
        }
        #endregion

        #region Mostrar Mensaje de Avisos/Errores
        /// <summary>
        /// Shows the message on a fully opaque label 100 units high, then fades it out over four
        /// seconds. FadeTo yields true when the animation is cancelled, so the label collapses to
        /// zero height only when the fade runs to its end.
        /// </summary>
        private async void mostrarMensaje(string sMensaje, Color colorFondo)
        {
            this.lblMensaje.BackgroundColor = colorFondo;
            this.lblMensaje.TextColor = Color.White;
            this.lblMensaje.Opacity = 1;
            this.lblMensaje.HeightRequest = 100;
            this.lblMensaje.Text = sMensaje;

            if (!await this.lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                this.lblMensaje.HeightRequest = 0;
        }
        #endregion
    }
}
