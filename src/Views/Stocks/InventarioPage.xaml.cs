/*
 * Runs a stock-count screen in which the user picks a warehouse and a count date, presses Start,
 * and then records one article reading at a time. A global parameter chosen in the constructor
 * decides whether readings come from a barcode field or a matricula field. Each reading is looked
 * up through StocksService. The lookup sets the lot and serial flags, shows the matching input
 * zones and prepares the quantity. Accept validates the reading, sends it as a single Inventario
 * line, and offers to overwrite when the service rejects it. The flags and the mode string are the
 * state that the lookup, validation, insert and reset methods share.
 */
using TorvaRen.SYDALOR.Controls;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using TorvaRen.SYDALOR.Models.Stocks;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Services;
using System.Linq;
using System.Collections.Generic;
using TorvaRen.SYDALOR.Interfaces;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Syncfusion.SfNumericTextBox.XForms;
using Syncfusion.XForms.ComboBox;
using Syncfusion.DataSource.Extensions;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InventarioPage : ContentPage
    {
        /// <summary>
        /// Set only by a successful lookup for a lot-managed article, and cleared at the start of
        /// every lookup and by a full reset. When true, validation requires a lot and a location,
        /// and Accept copies the lot, location and expiry date into the record.
        /// </summary>
        bool bArticuloPorLotes = false;
        /// <summary>
        /// Set by a lookup for a serial-managed article. It is never true together with
        /// bArticuloPorLotes. When true, validation requires a serial number, and a successful
        /// insert clears only the serial field so the next unit of the same article can be read.
        /// </summary>
        bool bArticuloPorNSerie = false;
        /// <summary>
        /// "1" selects matricula mode and any other value selects barcode mode. It is read once in
        /// the constructor, so the mode is fixed for the life of this page instance.
        /// </summary>
        string sGestionPorMatricula = "";
        /// <summary>
        /// Typed alias of BindingContext that holds the warehouse and location collections bound to
        /// the two combos.
        /// </summary>
        InventarioViewModel viewModel;

        public InventarioPage()
        {
            // InitializeComponent must run first, because the later steps and SetToolBarItems use
            // controls and members created from the XAML.
            InitializeComponent();

            BindingContext = new InventarioViewModel();
            this.viewModel = (InventarioViewModel)BindingContext;

            // A missing or empty parameter falls back to "0", which means barcode mode; only the
            // exact string "1" switches to matricula mode.
            sGestionPorMatricula = Utils.GetValorParametroGlobal("IBGXM");
            if (sGestionPorMatricula == null || sGestionPorMatricula == string.Empty)
            {
                sGestionPorMatricula = "0";
            }

            SetToolBarItems();
        }

        /// <summary>
        /// Runs every time the page becomes visible, including when the user returns from the
        /// detail page pushed by the toolbar item. It therefore reloads warehouses, unlocks the
        /// header and hides the reading zone each time, and the user must press Start again. The
        /// method is async void, so any exception is caught here and shown rather than rethrown.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // Warehouses are awaited before the header is unlocked, so the combo is filled
                // when it becomes usable. A failed load leaves the previous list in place and
                // shows the service message.
                await RellenarAlmacenes();
                // The argument is the IsEnabled value, so true unlocks the warehouse, date and
                // Start controls.
                bloquearValoresZonaInventario(true);
                znaRegitroCB.IsVisible = false;
                resetearValoresZonaCB();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }
        }

        /// <summary>
        /// The ID check uses the Almacen in the event argument, while the load uses the combo's
        /// SelectedValue. An entry with an empty ID empties the locations, so no stale locations
        /// from the previous warehouse remain.
        /// </summary>
        private async void cmbAlmacen_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (((Almacen)e.Value).IDAlmacen != String.Empty)
            {
                await RellenarUbicaciones(cmbAlmacen.SelectedValue.ToString());
            }
            else
            {
                viewModel.UbicacionesCollection.Clear();
                mostrarMensaje("El almacen no puede estar vacio.", Color.Red);
            }
        }

        /// <summary>
        /// Requires a warehouse. It then locks the header so the warehouse and date cannot change
        /// during counting, shows the reading zone and resets it, which puts focus on the input
        /// field of the current mode.
        /// </summary>
        private void btnEmpezar_Clicked(object sender, EventArgs e)
        {
            if (cmbAlmacen.SelectedValue == null)
            {
                mostrarMensaje("El almacen es un dato obligatorio.", Color.Red);
                return;
            }
            if (cmbAlmacen.SelectedValue.ToString() == string.Empty)
            {
                mostrarMensaje("El almacen es un dato obligatorio.", Color.Red);
                return;
            }

            bloquearValoresZonaInventario(false);
            znaRegitroCB.IsVisible = true;
            resetearValoresZonaCB();
        }

        /// <summary>
        /// Also called directly by txtNSerie_Completed, and that call is not awaited. Full
        /// validation (true) adds the article or matricula input and a quantity of at least 0 to
        /// the checks. The HUD stays up for the whole block, including while the overwrite question
        /// is displayed.
        /// </summary>
        private async void btnAceptarCB_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (ValidarInformacionInventario(true))
                {
                    using (new HUD("Insertando registro, espere por favor..."))
                    {
                        Inventario inventario = new Inventario();
                        // TipoInventario is always sent as an empty string. The warehouse and date
                        // come from the header, which Start has locked.
                        inventario.TipoInventario = "";
                        inventario.IDAlmacen = cmbAlmacen.SelectedValue.ToString();
                        inventario.FechaInventario = datFechaInventario.Date;
                        // In matricula mode only Matricula is filled, with the cleaned input. In
                        // barcode mode only IDArticulo is filled, with the segment tagged "01"
                        // extracted from the scanned text.
                        if (sGestionPorMatricula == "1")
                        {
                            inventario.Matricula = Utils.GetMatriculaLimpia(txtMatricula.Text);
                        }
                        else
                        {
                            inventario.IDArticulo = await Utils.GetTrozoCodigoBarras(txtCodBarras.Text, "01");
                        }
                        // Value is an object, so it is converted through its string form.
                        // Validation has already rejected a null value and anything below 0.
                        inventario.Cantidad = Convert.ToDouble(ntxtCantidad.Value.ToString());
                        inventario.GestionStockPorLotes = bArticuloPorLotes;
                        inventario.GestionStockPorNSerie = bArticuloPorNSerie;
                        // The lot and serial flags are never both true, so at most one of these
                        // branches runs. The location and expiry date are sent only for
                        // lot-managed articles.
                        if (bArticuloPorLotes)
                        {
                            inventario.Lote = txtLote.Text;
                            inventario.IDUbicacion = cmbUbicacion.SelectedValue.ToString();
                            inventario.FechaCaducidad = datFechaCaducidad.NullableDate;
                        }
                        if (bArticuloPorNSerie)
                        {
                            // A serial number is sent in the Lote property, so both kinds of
                            // article use the same field.
                            inventario.Lote = txtNSerie.Text;
                        }

                        // SetLineaInventario takes a list. Here it always holds exactly one
                        // reading.
                        List<Inventario> listInventario = new List<Inventario>();

                        listInventario.Add(inventario);

                        StocksService stockService = new StocksService();

                        // The second argument is false on the first attempt, so the service does
                        // not overwrite an existing reading.
                        ResponseInventario responseInsertar = await stockService.SetLineaInventario(listInventario, false);

                        if (responseInsertar.IsSuccess)
                        {
                            mostrarMensaje(responseInsertar.Message, Color.Green);
                            // After a serial-managed insert only the serial field is cleared, and
                            // the article and quantity of 1 stay loaded for the next unit. Every
                            // other article gets a full reset.
                            if (bArticuloPorNSerie)
                            {
                                resetearValoresZonaCB(true);
                            }
                            else
                            {
                                resetearValoresZonaCB();
                            }
                        }
                        else
                        {
                            // Every unsuccessful response leads to this question, with the service
                            // message in front of it. Cancelling leaves the reading on screen
                            // unchanged.
                            bool answer = await DisplayAlert("Advertencia", responseInsertar.Message + " ¿Quieres sobreescribir la lectura anterior?", "Aceptar", "Cancelar");
                            if (answer)
                            {
                                // The same one-item list is resent with overwrite set to true.
                                // After this call the zone is not reset, so the article stays
                                // loaded whether it succeeds or fails.
                                ResponseInventario responseOver = await stockService.SetLineaInventario(listInventario, answer);
                                if (responseOver.IsSuccess)
                                {
                                    mostrarMensaje(responseOver.Message, Color.Green);
                                }
                                else
                                {
                                    mostrarMensaje(responseOver.Message, Color.Red);
                                }
                            }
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

        /// <summary>
        /// Clears only the reading zone. The header stays locked with the chosen warehouse.
        /// </summary>
        private void btnCancelarCB_Clicked(object sender, EventArgs e)
        {
            resetearValoresZonaCB();
        }

        private void txtCodBarras_Completed(object sender, EventArgs e)
        {
            realizarBusqueda();
        }

        private void txtMatricula_Completed(object sender, EventArgs e)
        {
            realizarBusquedaMatricula();
        }

        /// <summary>
        /// With nserie true, only the serial field is cleared and focused, and the loaded article,
        /// flags and quantity are kept. Otherwise everything about the current reading is cleared,
        /// the input field of the current mode is shown, and the other field is hidden. The method
        /// is async void, so callers continue before focus is applied.
        /// </summary>
        private async void resetearValoresZonaCB(bool nserie = false)
        {
            if (nserie)
            {
                txtNSerie.Text = String.Empty;
                txtNSerie.Focus();
            }
            else
            {
                bArticuloPorLotes = false;
                zonaLotes.IsVisible = false;
                txtLote.Text = String.Empty;
                bArticuloPorNSerie = false;
                zonaNSerie.IsVisible = false;
                txtNSerie.Text = String.Empty;
                lblDescArticulo.Text = String.Empty;
                lblDescArticulo.IsVisible = false;
                ntxtCantidad.Value = 0;
                // The quantity stays disabled until a lookup succeeds, and Accept stays disabled
                // for the same reason.
                ntxtCantidad.IsEnabled = false;
                btnAceptarCB.IsEnabled = false;
                txtCodBarras.Text = String.Empty;
                txtMatricula.Text = String.Empty;
                if (sGestionPorMatricula == "1")
                {
                    inptMatricula.IsVisible = true;
                    inptCodBarras.IsVisible = false;
                    // Yields once so Focus is called after the visibility change has been
                    // processed, not in the same pass that made the field visible.
                    await Task.Delay(1);
                    txtMatricula.Focus();
                }
                else
                {
                    inptMatricula.IsVisible = false;
                    inptCodBarras.IsVisible = true;
                    await Task.Delay(1);
                    txtCodBarras.Focus();
                }
            }
        }

        /// <summary>
        /// estado is the IsEnabled value for the header controls, so true unlocks them and false
        /// locks them.
        /// </summary>
        private void bloquearValoresZonaInventario(bool estado)
        {
            cmbAlmacen.IsEnabled = estado;
            datFechaInventario.IsEnabled = estado;
            btnEmpezar.IsEnabled = estado;
        }

        private void SetToolBarItems()
        {
            // Clearing first leaves exactly one toolbar item, even if this method were called
            // again.
            ToolbarItems.Clear();

            ToolbarItems.Add(GetDetalleInventarioToolBarItem());
        }

        private ToolbarItem GetDetalleInventarioToolBarItem()
        {
            ToolbarItem tbiDetalleInventario = new ToolbarItem
            {
                Text = "Detalle Inventario",
                IconImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Size = 30,
                    Color = Color.White,
                    Glyph = "ﳠ"
                }
            };
            tbiDetalleInventario.Clicked += DetalleInventarioToolBarItem_Clicked;

            return tbiDetalleInventario;
        }

        /// <summary>
        /// Requires a selected warehouse. It passes the combo's displayed text as the description
        /// and its selected value as the ID. Coming back from this page runs OnAppearing again,
        /// which resets the session.
        /// </summary>
        private async void DetalleInventarioToolBarItem_Clicked(object sender, EventArgs e)
        {
            if (cmbAlmacen.SelectedValue == null)
            {
                mostrarMensaje("El almacen es un dato obligatorio.", Color.Red);
                return;
            }
            if (cmbAlmacen.SelectedValue.ToString() == string.Empty)
            {
                mostrarMensaje("El almacen es un dato obligatorio.", Color.Red);
                return;
            }

            InventarioDetallePage inventarioDetallePage = new InventarioDetallePage();
            inventarioDetallePage.DescAlmacen = cmbAlmacen.Text;
            inventarioDetallePage.IDAlmacen = cmbAlmacen.SelectedValue.ToString();

            await Navigation.PushAsync(inventarioDetallePage);
        }

        /// <summary>
        /// Lets a scanner that appends a line feed trigger the lookup without a Completed event.
        /// The text must be longer than two characters: "123\n" (4 characters) ends in "\n" and
        /// searches, while "a\n" (2 characters) is ignored.
        /// </summary>
        private void txtCodBarras_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            var caracter = "";
            if (!string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length > 2)
            {
                caracter = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1);
            }
            if (caracter == "\n")
            {
                realizarBusqueda();
            }
        }

        /// <summary>
        /// Same trailing line feed rule as the barcode field, but it starts the matricula lookup.
        /// </summary>
        private void txtMatricula_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            var caracter = "";
            if (!string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length > 2)
            {
                caracter = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1);
            }
            if (caracter == "\n")
            {
                realizarBusquedaMatricula();
            }
        }

        /// <summary>
        /// Moves to the lot field only for lot-managed articles. Otherwise nothing happens.
        /// </summary>
        private void ntxtCantidad_Completed(object sender, EventArgs e)
        {
            if (bArticuloPorLotes)
            {
                txtLote.Focus();
            }
        }
        /// <summary>
        /// An empty serial does nothing. Otherwise the warehouse and the current mode's input are
        /// checked, and the insert is started by calling the Accept handler directly, so scanning a
        /// serial both reads and records it.
        /// </summary>
        private void txtNSerie_Completed(object sender, EventArgs e)
        {
            if (txtNSerie.Text != string.Empty)
            {
                if (cmbAlmacen.SelectedValue == null)
                {
                    mostrarMensaje("El Almacen de Origen no puede estar vacio.", Color.Red);
                    return;
                }
                else
                {
                    if (cmbAlmacen.SelectedValue.ToString() == string.Empty)
                    {
                        mostrarMensaje("El Almacen de Origen no puede estar vacio.", Color.Red);
                        return;
                    }
                    else
                    {
                        // This checks the input of the current mode: the label field in label
                        // mode, the barcode field otherwise.
                        if ((sGestionPorMatricula == "1" ? txtMatricula.Text : txtCodBarras.Text) == string.Empty)
                        {
                            mostrarMensaje("El Articulo no puede estar vacio.", Color.Red);
                            return;
                        }
                        else
                        {
                            btnAceptarCB_Clicked(sender, new EventArgs());
                        }

                    }
                }

            }
        }

        /// <summary>
        /// Both flags are cleared before the partial validation (false). With the flags off, that
        /// validation only checks the warehouse. The method is async void, so failures are caught
        /// and shown here.
        /// </summary>
        private async void realizarBusqueda()
        {
            bArticuloPorLotes = false;
            bArticuloPorNSerie = false;

            if (ValidarInformacionInventario(false))
            {
                try
                {
                    string sTxtCodBarras = txtCodBarras.Text;
                    // Only the "\r\n" pair is removed before the segments are extracted.
                    sTxtCodBarras = sTxtCodBarras.Replace("\r\n", "");
                    var sCodBarras = await Utils.GetTrozoCodigoBarras(sTxtCodBarras, "01");

                    using (new HUD("Obteniendo información, espere por favor..."))
                    {
                        StocksService stockService = new StocksService();
                        ResponseArticulo respuestaStock = await stockService.GetInfoArticulo(sCodBarras, true, "");

                        if (respuestaStock.IsSuccess)
                        {
                            // Only the first entry of InfoArticulo is used.
                            lblDescArticulo.Text = respuestaStock.InfoArticulo[0].IDArticulo + " - " + respuestaStock.InfoArticulo[0].DescArticulo;
                            if (respuestaStock.InfoArticulo[0].GestionStockPorLotes)
                            {
                                bArticuloPorLotes = true;
                                bArticuloPorNSerie = false;

                                // The lot is taken from the segment tagged "10" in the same
                                // scanned text. An empty segment leaves the lot field as it was,
                                // for manual entry.
                                var sLote = await Utils.GetTrozoCodigoBarras(sTxtCodBarras, "10");
                                if (sLote != string.Empty)
                                {
                                    txtLote.Text = sLote;
                                }
                                if (viewModel.UbicacionesCollection.Count == 0)
                                {
                                    mostrarMensaje("No existen ubicaciones en el almacen a Inventariar.", Color.Red);
                                }
                                else
                                {
                                    // With exactly two locations the entry at index 1 is
                                    // preselected. With more than two, the user must choose one.
                                    if (viewModel.UbicacionesCollection.Count == 2)
                                    {
                                        cmbUbicacion.SelectedIndex = 1;
                                    }
                                }
                                zonaLotes.IsVisible = true;
                                zonaNSerie.IsVisible = false;
                                txtNSerie.Text = String.Empty;

                            }
                            else
                            {
                                if (respuestaStock.InfoArticulo[0].GestionStockPorNSerie)
                                {
                                    bArticuloPorNSerie = true;
                                    zonaNSerie.IsVisible = true;
                                    bArticuloPorLotes = false;
                                    zonaLotes.IsVisible = false;
                                    txtLote.Text = String.Empty;
                                }
                                else
                                {
                                    bArticuloPorLotes = false;
                                    zonaLotes.IsVisible = false;
                                    txtLote.Text = String.Empty;
                                    bArticuloPorNSerie = false;
                                    zonaNSerie.IsVisible = false;
                                    txtNSerie.Text = String.Empty;
                                }

                            }

                            btnAceptarCB.IsEnabled = true;
                            lblDescArticulo.IsVisible = true;
                            // A serial-managed article gets a fixed quantity of 1, and focus moves
                            // to the serial field. The quantity is not enabled in this branch.
                            // Every other article starts at 0 with the quantity enabled and
                            // focused.
                            if (respuestaStock.InfoArticulo[0].GestionStockPorNSerie)
                            {
                                ntxtCantidad.Value = 1;
                                txtNSerie.Focus();
                            }
                            else
                            {
                                ntxtCantidad.Value = 0;
                                ntxtCantidad.IsEnabled = true;
                                ntxtCantidad.Focus();
                            }

                        }
                        else
                        {
                            // On a failed lookup the barcode, description, lot and quantity are
                            // cleared, Accept is disabled, and focus returns to the barcode field
                            // for a new scan.
                            mostrarMensaje(respuestaStock.Message, Color.Red);
                            txtCodBarras.Text = String.Empty;
                            ntxtCantidad.Value = 0;
                            ntxtCantidad.IsEnabled = false;
                            lblDescArticulo.Text = String.Empty;
                            lblDescArticulo.IsVisible = false;
                            bArticuloPorLotes = false;
                            zonaLotes.IsVisible = false;
                            txtLote.Text = String.Empty;
                            btnAceptarCB.IsEnabled = false;
                            txtCodBarras.Focus();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                    mostrarMensaje("ERROR: " + ex.Message, Color.Red);
                }
            }
        }

        /// <summary>
        /// Works like realizarBusqueda, but it looks up stock for a matricula in the selected
        /// warehouse. Lot, location, expiry and current stock then come from the returned stock
        /// record rather than from the scanned text.
        /// </summary>
        private async void realizarBusquedaMatricula()
        {
            bArticuloPorLotes = false;
            bArticuloPorNSerie = false;

            if (ValidarInformacionInventario(false))
            {
                try
                {
                    string sTxtMatricula = txtMatricula.Text;
                    sTxtMatricula = sTxtMatricula.Replace("\r\n", "");
                    // Input that GetEsLeidaMatricula rejects is cleared and refocused before any
                    // service call is made.
                    if (!Utils.GetEsLeidaMatricula(sTxtMatricula))
                    {
                        mostrarMensaje("El código leido no es una matricula.", Color.Red);
                        txtMatricula.Text = String.Empty;
                        await Task.Delay(1);
                        txtMatricula.Focus();
                        return;
                    }

                    string sMatricula = Utils.GetMatriculaLimpia(sTxtMatricula);

                    using (new HUD("Obteniendo información, espere por favor..."))
                    {
                        StocksService stockService = new StocksService();

                        // Unlike the barcode lookup, this lookup is scoped to the selected
                        // warehouse ID.
                        ResponseArticulo respuestaMatricula = await stockService.GetInfoMatricula(sMatricula, cmbAlmacen.SelectedValue.ToString());

                        if (respuestaMatricula.IsSuccess)
                        {
                            lblDescArticulo.Text = respuestaMatricula.StockArticulo[0].IDArticulo + " - " + respuestaMatricula.StockArticulo[0].DescArticulo;
                            if (respuestaMatricula.StockArticulo[0].GestionStockPorLotes)
                            {
                                bArticuloPorLotes = true;
                                bArticuloPorNSerie = false;

                                var sLote = respuestaMatricula.StockArticulo[0].Lote;
                                if (sLote != string.Empty)
                                {
                                    txtLote.Text = sLote;
                                }
                                if (viewModel.UbicacionesCollection.Count == 0)
                                {
                                    mostrarMensaje("No existen ubicaciones en el almacen a Inventariar.", Color.Red);
                                }

                                else
                                {
                                    // As in the barcode lookup, two locations preselect index 1.
                                    // Otherwise the location of the stock record is selected by
                                    // value.
                                    if (viewModel.UbicacionesCollection.Count == 2)
                                    {
                                        cmbUbicacion.SelectedIndex = 1;
                                    }
                                    else
                                    {
                                        cmbUbicacion.SelectedValue = respuestaMatricula.StockArticulo[0].Ubicacion;
                                    }
                                }
                                if (respuestaMatricula.StockArticulo[0].FechaCaducidad.HasValue)
                                {
                                    datFechaCaducidad.Date = respuestaMatricula.StockArticulo[0].FechaCaducidad.Value;
                                }
                                zonaLotes.IsVisible = true;
                                // The lot, location, expiry date and current stock fields are
                                // disabled here, so the values read from the stock record are sent
                                // unchanged. A reset does not re-enable them.
                                ntxtCantidadActual.IsEnabled = false;
                                txtLote.IsEnabled = false;
                                cmbUbicacion.IsEnabled = false;
                                datFechaCaducidad.IsEnabled = false;
                                zonaNSerie.IsVisible = false;
                                txtNSerie.Text = String.Empty;

                            }
                            else
                            {
                                if (respuestaMatricula.StockArticulo[0].GestionStockPorNSerie)
                                {
                                    bArticuloPorNSerie = true;
                                    zonaNSerie.IsVisible = true;
                                    bArticuloPorLotes = false;
                                    zonaLotes.IsVisible = false;
                                    txtLote.Text = String.Empty;
                                }
                                else
                                {
                                    bArticuloPorLotes = false;
                                    zonaLotes.IsVisible = false;
                                    txtLote.Text = String.Empty;
                                    bArticuloPorNSerie = false;
                                    zonaNSerie.IsVisible = false;
                                    txtNSerie.Text = String.Empty;
                                }

                            }

                            btnAceptarCB.IsEnabled = true;
                            lblDescArticulo.IsVisible = true;
                            // Shows the physical stock of the record, so the user can compare it
                            // with the count.
                            ntxtCantidadActual.Value = respuestaMatricula.StockArticulo[0].StockFisico;
                            if (respuestaMatricula.StockArticulo[0].GestionStockPorNSerie)
                            {
                                // The quantity starts at -1 in both branches. Full validation
                                // rejects any value below 0, so Accept, whether it comes from the
                                // button or from completing the serial field, fails until the user
                                // enters 0 or more.
                                ntxtCantidad.Value = -1;
                                ntxtCantidad.IsEnabled = true;
                                txtNSerie.Focus();
                            }
                            else
                            {
                                ntxtCantidad.Value = -1;
                                ntxtCantidad.IsEnabled = true;
                                ntxtCantidad.Focus();
                            }

                        }
                        else
                        {
                            // The failure path also sets the quantity to -1 and disables it, then
                            // refocuses the current mode's input after the same one-tick yield
                            // used elsewhere.
                            mostrarMensaje(respuestaMatricula.Message, Color.Red);
                            txtMatricula.Text = String.Empty;
                            ntxtCantidad.Value = -1;
                            ntxtCantidad.IsEnabled = false;
                            lblDescArticulo.Text = String.Empty;
                            lblDescArticulo.IsVisible = false;
                            bArticuloPorLotes = false;
                            zonaLotes.IsVisible = false;
                            txtLote.Text = String.Empty;
                            btnAceptarCB.IsEnabled = false;
                            await Task.Delay(1);
                            if (sGestionPorMatricula == "1")
                            {
                                txtMatricula.Focus();
                            }
                            else
                            {
                                txtCodBarras.Focus();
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
        }

        /// <summary>
        /// Returns false on the first failed check and shows its message. bCompleta false checks
        /// the warehouse and, depending on the flags, the lot with location or the serial.
        /// bCompleta true also checks the current mode's input and the quantity. For example, a
        /// quantity of -1 fails with the "menor que 0" message.
        /// </summary>
        private bool ValidarInformacionInventario(bool bCompleta)
        {
            //Comprobamos Requeridos Cabecera
            if (cmbAlmacen.SelectedValue == null)
            {
                mostrarMensaje("El Almacen no puede estar vacio.", Color.Red);
                return false;
            }
            if (cmbAlmacen.SelectedValue.ToString() == string.Empty)
            {
                mostrarMensaje("El Almacen no puede estar vacio.", Color.Red);
                return false;
            }

            //Comprobamos Requeridos si Gestion por Lotes
            if (bArticuloPorLotes)
            {
                // This compares with string.Empty only, so a null Text does not fail this check.
                if (txtLote.Text == string.Empty)
                {
                    mostrarMensaje("El Lote no puede estar vacio.", Color.Red);
                    return false;
                }
                if (cmbUbicacion.SelectedValue == null)
                {
                    mostrarMensaje("La Ubicacion de Origen no puede estar vacio.", Color.Red);
                    return false;
                }
                if (cmbUbicacion.SelectedValue.ToString() == string.Empty)
                {
                    mostrarMensaje("La Ubicacion de Origen no puede estar vacio.", Color.Red);
                    return false;
                }
            }

            //Comprobamos Requeridos si Gestion por N. Serie
            if (bArticuloPorNSerie)
            {
                if (txtNSerie.Text == string.Empty)
                {
                    mostrarMensaje("El Numero de Serie no puede estar vacio.", Color.Red);
                    return false;
                }
            }

            // Lookups call this with false, because the article input and quantity are what they
            // are about to fill in.
            if (bCompleta)
            {
                //Comprobamos Articulo - Matricula
                if (sGestionPorMatricula == "1")
                {
                    if (txtMatricula.Text == string.Empty)
                    {
                        mostrarMensaje("La Matricula no puede estar vacia.", Color.Red);
                        return false;
                    }
                }
                else
                {
                    if (txtCodBarras.Text == string.Empty)
                    {
                        mostrarMensaje("El Articulo no puede estar vacio.", Color.Red);
                        return false;
                    }
                }

                //Comprobamos Cantidad
                if (ntxtCantidad.Value == null)
                {
                    mostrarMensaje("La cantidad no puede ser menor que 0.", Color.Red);
                    return false;
                }
                if (Convert.ToDouble(ntxtCantidad.Value.ToString()) < 0)
                {
                    mostrarMensaje("La cantidad no puede ser menor que 0.", Color.Red);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Called on every appearance. The collection is replaced with a new one sorted by
        /// description. A successful response with a null list keeps the previous collection.
        /// </summary>
        private async Task RellenarAlmacenes()
        {
            using (new HUD("Cargando Almacenes, espere por favor..."))
            {
                var servicioStocks = new StocksService();

                ResponseAlmacen response = await servicioStocks.GetAlmacenes(String.Empty, false);

                if (response.IsSuccess)
                {
                    if (response.Almacenes != null)
                    {
                        var almacenCollection = response.Almacenes.ToObservableCollection<Almacen>();
                        viewModel.AlmacenesCollection = almacenCollection.OrderBy(x => x.DescAlmacen).ToObservableCollection<Almacen>();
                    }
                }
                else
                {
                    mostrarMensaje(response.Message, Color.Red);
                }
            }
        }

        /// <summary>
        /// Locations are sorted by description. A successful response with no list empties the
        /// collection. A failed response empties it too and shows the service's message, so the
        /// previous warehouse's locations are not offered.
        /// </summary>
        private async Task RellenarUbicaciones(String IDAlmacen)
        {
            // Called only when the warehouse selection changes, so the location counts checked by
            // the lookups belong to the warehouse currently selected.
            using (new HUD("Cargando Ubicaciones, espere por favor..."))
            {
                var servicioStocks = new StocksService();

                ResponseAlmacen response = await servicioStocks.GetUbicacionesAlmacen(IDAlmacen, String.Empty, String.Empty);

                if (response.IsSuccess)
                {
                    if (response.Ubicaciones != null)
                    {
                        viewModel.UbicacionesCollection = response.Ubicaciones.OrderBy(x => x.DescUbicacion).ToObservableCollection<Ubicacion>();
                    }
                    else
                    {
                        viewModel.UbicacionesCollection.Clear();
                    }
                }
                else
                {
                    viewModel.UbicacionesCollection.Clear();
                    mostrarMensaje(response.Message, Color.Red);
                }
            }
        }

        /// <summary>
        /// Shows the message on a colored label at full opacity and a height of 100, then fades it
        /// out over 4000 ms. The method is async void, so callers do not wait for the fade.
        /// </summary>
        async void mostrarMensaje(string sMensaje, Color colorFondo)
        {
            lblMensaje.BackgroundColor = colorFondo;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 100;
            lblMensaje.Text = sMensaje;
            // FadeTo returns true when the fade is cancelled. In that case the height stays at
            // 100, and the label is collapsed only after a fade that runs to completion.
            if (!await lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }
    }
}
