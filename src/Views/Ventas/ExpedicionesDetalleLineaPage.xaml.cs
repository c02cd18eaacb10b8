/*
 * Records the shipment of one sales order line: the view model passed as BindingContext supplies
 * the selected line, and the quantity, pallet, lot, location and expiry entered or scanned here
 * are sent as one expedition record. On a pallet line, scanning the pallet looks up its stock,
 * checks that it is the same article and fills lot, location, expiry and available quantity. On
 * other lot-managed lines the user types the lot and picks a location from a list loaded for
 * IDAlmacen. Accept runs a chain of checks that stops at the first failure with a red fading
 * message, then posts the record and pops the page on success. OnAppearing must run first, because
 * it sets the view model field that every other handler reads.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.Models.Ventas;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.ViewModels.Compras;
using TorvaRen.SYDALOR.ViewModels.Ventas;
using Microsoft.AppCenter.Crashes;
using Syncfusion.DataSource.Extensions;
using Syncfusion.SfNumericTextBox.XForms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Ventas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpedicionesDetalleLineaPage : ContentPage
    {
        
        /// <summary>
        /// Warehouse of origin, set by the caller before the page appears; it is used to load
        /// locations, is checked on Accept and is copied into the posted record.
        /// </summary>
        public string IDAlmacen;
        /// <summary>
        /// Filled only in OnAppearing from BindingContext; every handler below reads the selected
        /// line through it.
        /// </summary>
        private ExpedicionesVentaViewModel viewModel;
        
        public ExpedicionesDetalleLineaPage()
        {
            this.InitializeComponent();
            // The page shows without the navigation bar, so leaving it goes through the Accept and
            // Cancel handlers, which call PopAsync.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // The cast requires the caller to have set BindingContext to an
                // ExpedicionesVentaViewModel; any other value throws and ends in the catch below.
                viewModel = (ExpedicionesVentaViewModel)BindingContext;
                lblDescArticulo.Text = viewModel.pedidoLineaSeleccionado.IDArticulo + " - " + viewModel.pedidoLineaSeleccionado.DescArticulo;
                // The quantity starts at the line's pending amount; a pallet scan may later lower
                // it to the pallet's stock.
                ntxtCantidad.Value = viewModel.pedidoLineaSeleccionado.QPendiente;
                // Pallet mode shows the pallet and picking pallet inputs; a pallet line without
                // lot management leaves the lot zone hidden.
                if (viewModel.pedidoLineaSeleccionado.IsVisibleMatricula)
                {
                    sfTxtMatricula.IsVisible = true;
                    sfCanMatricula.IsVisible = true;

                    sfTxtMatriculaPicking.IsVisible = true;
                    lblInfoMatriculaPicking.IsVisible = true;
                    // For lot-managed pallet lines, location and expiry come from the scanned
                    // pallet, so the pallet versions of those fields replace the manual ones.
                    if (viewModel.pedidoLineaSeleccionado.GestionStockPorLotes)
                    {
                        zonaLotes.IsVisible = true;
                        sfTxtUbicacionMatricula.IsVisible = true;
                        sfTxtUbicacion.IsVisible = false;
                        sfTxtFechaCadMatricula.IsVisible = true;
                        sfTxtFechaCad.IsVisible = false;
                    }

                    // Yielding once lets the visibility changes above take effect before focus is
                    // requested on the pallet input.
                    await Task.Delay(1);

                    txtMatricula.Focus();

                }
                else
                {
                    if (viewModel.pedidoLineaSeleccionado.GestionStockPorLotes)
                    {
                        zonaLotes.IsVisible = true;
                        // Without a pallet nothing fills the lot, so the user types it.
                        txtLote.IsReadOnly = false;
                        // Only the manual lot path needs the location list; in pallet mode the
                        // location comes from the scan.
                        await RellenarUbicaciones(IDAlmacen);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while preparing the page is reported to crash tracking and shown to
                // the user; the page stays open.
                Crashes.TrackError(ex);

                mostrarMensaje("ERROR: " + ex.Message, Color.Red);

            }
        }

        /// <summary>
        /// After a location is chosen from the autocomplete list, focus moves to the lot input, but
        /// only while the lot is still empty.
        /// </summary>
        private async void cmbUbicacion_SelectionChanged(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            await Task.Delay(1);
            if (txtLote.Text == "" || txtLote.Text == null)
            {
                txtLote.Focus();
            }

        }

        /// <summary>
        /// Resets the values filled by a pallet scan, and the quantity to 0, after a scan of the
        /// wrong article; the picking pallet input is not touched.
        /// </summary>
        private void LimpiarDatos()
        {
            txtMatricula.Text = "";
            txtLote.Text = "";
            txtUbicacionMatricula.Text = "";
            ntxtCantidad.Value = 0;
            txtLote.Text = "";
            txtFechaCaducidadMatricula.Text = "";
        }

        /// <summary>
        /// Asks the stock service for the locations of this warehouse and article, with an empty
        /// third argument, and hands them to the view model sorted by description.
        /// </summary>
        private async Task RellenarUbicaciones(string IDAlmacen)
        {
            using (new HUD("Cargando Ubicaciones, espere por favor..."))
            {
                var svr = new StocksService();
                ResponseAlmacen res = await svr.GetUbicacionesAlmacen(IDAlmacen, viewModel.pedidoLineaSeleccionado.IDArticulo, string.Empty);

                // On a failed reply the current list is kept and no message is shown.
                if (res.IsSuccess)
                {

                    if (res.Ubicaciones != null)
                    {
                        // A new collection replaces the old one instead of being filled item by
                        // item, so the list is rebuilt for each call.
                        viewModel.UbicacionesCollection = res.Ubicaciones.OrderBy(x => x.DescUbicacion).ToObservableCollection<Ubicacion>();
                    }
                    else
                    {
                        // A successful reply with no locations empties the existing list rather
                        // than leaving stale entries.
                        viewModel.UbicacionesCollection.Clear();
                    }
                }
            }

        }

        private void txtMatricula_Completed(object sender, EventArgs e)
        {
            // Nz turns a null text into an empty string, so the search runs only when something
            // was typed or scanned.
            if (Utils.Nz(txtMatricula.Text,"").ToString() != "")
            {
                realizarBusqueda();
            }
        }

        /// <summary>
        /// Scanners that end their read with a newline trigger the search here without the
        /// Completed event. Text of three or more characters whose last character is a newline
        /// counts: "AB\n" searches, "A\n" does not.
        /// </summary>
        private void txtMatricula_TextChanged(object sender, TextChangedEventArgs e)
        {
            string ultimoCaracter = "";

            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
               
                if (e.NewTextValue.Length > 2)
                {
                    ultimoCaracter = e.NewTextValue.Substring((e.NewTextValue.Length - 1), 1);
                }
            }

            if (ultimoCaracter == "\n")
            {
                realizarBusqueda();
            }
        }

        /// <summary>
        /// Uses the same newline rule as the pallet input, but only validates the code; the stock
        /// lookup for the picking pallet runs from the Completed handler.
        /// </summary>
        private void txtMatriculaPicking_TextChanged(object sender, TextChangedEventArgs e)
        {
            string ultimoCaracter = "";

            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                if (e.NewTextValue.Length > 2)
                {
                    ultimoCaracter = e.NewTextValue.Substring((e.NewTextValue.Length - 1), 1);
                }
            }

            if (ultimoCaracter == "\n")
            {
                if (!Utils.GetEsLeidaMatricula(e.NewTextValue))
                {
                    mostrarMensaje("El código leido no es una matricula.", Color.Red);
                    return;
                }
            }
        }

        /// <summary>
        /// Cleans the scanned picking pallet code and asks the stock service about it. A successful
        /// reply changes nothing on the page; a failed one shows the service message, clears the
        /// input and refocuses it.
        /// </summary>
        private async void comprobarMatricula()
        {
            string matricula = "";
            matricula = Utils.GetMatriculaLimpia(txtMatriculaPicking.Text);
            using (new HUD("Obteniendo información, espere por favor..."))
            {
                var svr = new StocksService();
                ResponseMatriculaPicking res = await svr.GetInfoMatriculaPicking(matricula);
                if (!res.IsSuccess)
                {
                    mostrarMensaje(res.Message, Color.Red);
                    // Yielding before clearing and focusing lets the message update go through
                    // first; the same short delay precedes each refocus in this page.
                    await Task.Delay(1);
                    txtMatriculaPicking.Text = "";
                    txtMatriculaPicking.Focus();
                }
            }
        }

        /// <summary>
        /// Looks up the scanned pallet and fills the lot, location, expiry and quantity fields from
        /// its stock.
        /// </summary>
        private async void realizarBusqueda()
        {
            var sMatricula = txtMatricula.Text;
            // Strips the trailing newline left by the scanner, "\r\n" first and then any lone
            // "\n", before the empty check.
            sMatricula = sMatricula.Replace("\r\n", "").Replace("\n", "");

            if (sMatricula == string.Empty)
            {
                mostrarMensaje("Introduzca Matricula", Color.Red);
                await Task.Delay(1);
                txtMatricula.Focus();
            }
            else
            {
                #region Obtener Stock Articulo
                try
                {
                    var ean128 = sMatricula;

                    // A code that does not pass GetEsLeidaMatricula is rejected and the input is
                    // cleared, so a new scan starts fresh.
                    if (!Utils.GetEsLeidaMatricula(ean128))
                    {
                        mostrarMensaje("El código leido no es una matricula.", Color.Red);
                        txtMatricula.Text = string.Empty;
                        await Task.Delay(1);
                        txtMatricula.Focus();
                        return;
                    }
                    else
                    {
                        ean128= Utils.GetMatriculaLimpia(ean128);
                    }

                    using (new HUD("Obteniendo información, espere por favor..."))
                    {
                        var svr = new StocksService();
                        // The cleaned code is sent with an empty second argument.
                        ResponseArticulo res = await svr.GetInfoStockMatricula(ean128, "");

                        if (res.IsSuccess)
                        {
                            // A successful reply with a null stock list leaves every field as it
                            // was.
                            if (res.StockArticulo != null)
                            {

                                //comprobar si el articulo introducido es el mismo
                                string idArticuloMatricula = "";
                                string idArticuloActual = viewModel.pedidoLineaSeleccionado.IDArticulo; 
                                idArticuloMatricula = res.StockArticulo[0].IDArticulo;


                                // Article codes are compared after ToUpper, so "ab12" and "AB12"
                                // count as the same article.
                                if (idArticuloActual.ToUpper() != idArticuloMatricula.ToUpper())
                                {
                                    mostrarMensaje("La matrícula no corresponde con el artículo seleccionado", Color.Red);
                                    await Task.Delay(1);
                                    LimpiarDatos();
                                    txtMatricula.Focus();
                                    return;
                                }
                                else
                                {
                                    // Picks the first stock record with positive physical stock;
                                    // if none has any, the first record is used. Stocks [0, -2, 5]
                                    // give index 2; [0, 0] run off the end and fall back to 0.
                                    int nCont = 0;
                                    while (nCont < res.StockArticulo.Count && res.StockArticulo[nCont].StockFisico <= 0)
                                    {
                                        nCont++;
                                    }

                                    if (nCont >= res.StockArticulo.Count)
                                    {
                                        nCont = 0;
                                    }

                                    txtLote.Text = res.StockArticulo[nCont].Lote;
                                    txtUbicacionMatricula.Text = res.StockArticulo[nCont].Ubicacion;

                                    if (res.StockArticulo[nCont].FechaCaducidad != null)
                                    {
                                        // The expiry is shown as the date's ToString text;
                                        // InsertarLineaExpedicion parses it back with
                                        // Convert.ToDateTime.
                                        txtFechaCaducidadMatricula.Text = res.StockArticulo[nCont].FechaCaducidad.ToString();
                                    }
                                    else
                                    {
                                        txtFechaCaducidadMatricula.Text = "";
                                    }

                                    ntxtCantidadInfo.Value = res.StockArticulo[nCont].StockFisico;

                                    // The quantity is capped at the pallet's stock: pending 10
                                    // with stock 6 sets it to 6. With pending 4 and stock 6 the
                                    // quantity is left as it is and gets focus for editing.
                                    if (viewModel.pedidoLineaSeleccionado.QPendiente > res.StockArticulo[nCont].StockFisico)
                                    {
                                        ntxtCantidad.Value = res.StockArticulo[nCont].StockFisico;
                                    }
                                    else
                                    {
                                        await Task.Delay(1);
                                        ntxtCantidad.Focus();
                                    }

                                }
                            }
                        }
                        else
                        {
                            mostrarMensaje(res.Message, Color.Red);
                            await Task.Delay(1);
                            txtMatricula.Focus();
                        }

                        // Every path that reaches the service ends here, so the catch below only
                        // sees exceptions raised by the lookup or the filling of fields.
                        return;
                    }
                }
                catch (Exception ex)
                {
                    mostrarMensaje("ERROR: " + ex.Message, Color.Red);
                    Crashes.TrackError(ex);
                }

                #endregion
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure shows its message and returns without
        /// posting anything.
        /// </summary>
        private async void btnAceptar_Clicked(object sender, EventArgs e)
        {
            string idArticulo = viewModel.pedidoLineaSeleccionado.IDArticulo;
            int nIDPedido = viewModel.pedidoLineaSeleccionado.IDPedido;

            if (IDAlmacen == string.Empty)
            {
                mostrarMensaje("El Almacen de Origen no puede estar vacio.", Color.Red);
                return;
            }
            else if(nIDPedido == 0)
            {
                mostrarMensaje("El Pedido no puede estar vacio.", Color.Red);
                return;
            }
            else if (idArticulo == string.Empty)
            {
                mostrarMensaje("El Articulo no puede estar vacio.", Color.Red);
                return;
            }
            else if (ntxtCantidad.Value == null)
            {
                // A null quantity gets the same message as one below 1.
                mostrarMensaje("La cantidad no puede ser menor que 1.", Color.Red);
                return;
            }
            else if (viewModel.pedidoLineaSeleccionado.IsVisibleMatricula && txtMatricula.Text == null)
            {
                mostrarMensaje("La matricula no puede estar vacia.", Color.Red);
                return;
            }
            else if (Convert.ToDouble(ntxtCantidad.Value) < 1)
            {
                mostrarMensaje("La cantidad no puede ser menor que 1.", Color.Red);
                return;
            }
            else if (zonaLotes.IsVisible == true)
            {
                if (viewModel.pedidoLineaSeleccionado.IsVisibleMatricula)
                {
                    // In pallet mode the location is the one filled by the scan; otherwise it must
                    // be chosen in the combo.
                    if (txtUbicacionMatricula.Text == string.Empty)
                    {
                        mostrarMensaje("La Ubicacion no puede estar vacia.", Color.Red);
                        return;
                    }
                }
                else
                {
                    if (cmbUbicacion.SelectedValue == null)
                    {
                        mostrarMensaje("La Ubicacion no puede estar vacia.", Color.Red);
                        return;

                    }
                    else if (cmbUbicacion.SelectedValue.ToString() == string.Empty)
                    {
                        mostrarMensaje("La Ubicacion no puede estar vacia.", Color.Red);
                        return;
                    }
                }

                if (txtLote.Text == string.Empty)
                {
                    mostrarMensaje("El Lote no puede estar vacio.", Color.Red);
                    return;
                }

            }

            // The insert is awaited inside the using block, so the block is disposed only after
            // the service call returns or throws.
            using (new HUD("Registrando informacion, espere por favor..."))
            {
                await InsertarLineaExpedicion();
            }
        }

        /// <summary>
        /// Builds a single expedition record from the selected line and the page inputs, and sends
        /// it as a one-item list.
        /// </summary>
        private async Task InsertarLineaExpedicion()
        {
            var idArticulo = viewModel.pedidoLineaSeleccionado.IDArticulo;

            PedidoVentaExpedicion pedidoVentaExpedicion = new PedidoVentaExpedicion();

            pedidoVentaExpedicion.IDAlmacen = IDAlmacen;
            pedidoVentaExpedicion.IDArticulo = idArticulo;
            // The numeric box value goes through its string form before being converted to double.
            pedidoVentaExpedicion.Cantidad = Convert.ToDouble(ntxtCantidad.Value.ToString());
            pedidoVentaExpedicion.IDPedido = viewModel.pedidoLineaSeleccionado.IDPedido;
            pedidoVentaExpedicion.IDLineaPedido = viewModel.pedidoLineaSeleccionado.IDLineaPedido;
            pedidoVentaExpedicion.GestionStockPorLotes = viewModel.pedidoLineaSeleccionado.GestionStockPorLotes;

            // Lot, location, expiry and pallet data are sent only for lot-managed lines; a pallet
            // line without lot management sends none of them.
            if (viewModel.pedidoLineaSeleccionado.GestionStockPorLotes)
            {
                pedidoVentaExpedicion.Lote = txtLote.Text;

                if (viewModel.pedidoLineaSeleccionado.IsVisibleMatricula) 
                {
                    pedidoVentaExpedicion.Matricula = Utils.GetMatriculaLimpia(txtMatricula.Text);
                    pedidoVentaExpedicion.IDUbicacion = txtUbicacionMatricula.Text;
                    if (txtFechaCaducidadMatricula.Text != null && txtFechaCaducidadMatricula.Text.Length > 0)
                    {
                        // The text was written by DateTime.ToString in realizarBusqueda; both
                        // calls use the current culture.
                        pedidoVentaExpedicion.FechaCaducidad = Convert.ToDateTime(txtFechaCaducidadMatricula.Text);
                    }

                    // The picking pallet is optional and is sent, cleaned, only when something was
                    // entered.
                    if (txtMatriculaPicking.Text != null && txtMatriculaPicking.Text.Length > 0)
                    {
                        pedidoVentaExpedicion.MatriculaPicking = Utils.GetMatriculaLimpia(txtMatriculaPicking.Text);
                    }
                   
                }
                else
                {
                    // Accept has already checked that a location is selected whenever the lot zone
                    // is visible.
                    pedidoVentaExpedicion.IDUbicacion = cmbUbicacion.SelectedValue.ToString();
                    pedidoVentaExpedicion.FechaCaducidad = datFechaCaducidad.NullableDate;
                }

            }

            List<PedidoVentaExpedicion> pedidoVentaExpedicionList = new List<PedidoVentaExpedicion>();
            pedidoVentaExpedicionList.Add(pedidoVentaExpedicion);

            var svrVentas = new VentasService();
            ResponseExpedicionPedidoVenta response = await svrVentas.SetLineaPedidoExpedicion(pedidoVentaExpedicionList);

            // On success the page closes; on failure it stays open with the service message so the
            // user can correct and retry.
            if (response.IsSuccess)
            {
                await Navigation.PopAsync();
            }
            else
            {
                mostrarMensaje(response.Message, Color.Red);
            }

        }

        /// <summary>
        /// Handles selection changes from the Syncfusion combo box; it differs from the handler
        /// above only in its event argument type and just yields.
        /// </summary>
        private async void cmbUbicacion_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            await Task.Delay(1);
        }

        /// <summary>
        /// Leaves the page without posting anything.
        /// </summary>
        private async void btnCancelar_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Callers do not await this method; it returns at the fade, so code after each call runs
        /// while the message is still visible.
        /// </summary>
        private async void mostrarMensaje(string sMensaje, Color color)
        {
            lblMensaje.BackgroundColor = color;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 100;
            lblMensaje.Text = sMensaje;
            // The message fades out over four seconds, then its height drops back to 0 so it stops
            // taking space, unless a newer message cancelled the fade.
            if (!await lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }

        /// <summary>
        /// An invalid picking pallet code is cleared at once; a valid one is checked against the
        /// stock service by comprobarMatricula.
        /// </summary>
        private void txtMatriculaPicking_Completed(object sender, EventArgs e)
        {
            if (!Utils.GetEsLeidaMatricula(txtMatriculaPicking.Text))
            {
                mostrarMensaje("El código leido no es una matricula.", Color.Red);
                txtMatriculaPicking.Text = string.Empty;
                return;
            }
            else
            {
                comprobarMatricula();
            }
        }
    }
}
