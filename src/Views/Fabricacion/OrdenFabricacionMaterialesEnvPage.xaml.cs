/*
 * Moves stock for one material line of a manufacturing order, or for the same component across a
 * group of orders, into the line's warehouse. OnAppearing reads the view model from
 * BindingContext. It then shows either the lot zone (locations and lot) or the no-lot zone (origin
 * warehouse), depending on whether the item uses a pallet code, lots or serial numbers, and fills
 * that zone's lists through StocksService. A pallet scan fills lot, location, expiry and stock,
 * and stores the origin warehouse in IDAlmacenOrigen, which the accept path later reads. Accepting
 * checks quantities and the visible zone's fields, builds TransferenciaMaterial records from the
 * controls, sends them through FabricacionService and pops the page on success; every failure goes
 * to the fading message label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TorvaRen.SYDALOR.ViewModels.Fabricacion;
using Microsoft.AppCenter.Crashes;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.Models.Fabricacion;

using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.DataSource.Extensions;
using System.Text.RegularExpressions;

namespace TorvaRen.SYDALOR.Views.Fabricacion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdenFabricacionMaterialesEnvPage : ContentPage
    {
        /// <summary>
        /// Set from BindingContext in OnAppearing. Every handler and helper below reads it without
        /// a null check, so they depend on OnAppearing having run with a binding context of this
        /// view model type.
        /// </summary>
        OrdenFabricacionMaterialesEnvioViewModel viewModel;
        // Para guardar el almacen de la matricula
        string IDAlmacenOrigen;

        public OrdenFabricacionMaterialesEnvPage()
        {
            InitializeComponent();

            // With the navigation bar hidden, the page is left only through btnCancelar or through
            // the PopAsync after a successful transfer.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                // A BindingContext of another type throws InvalidCastException here. A null one
                // passes the cast and fails on the next line with a null reference. Both land in
                // the catch below and are shown as a message.
                viewModel = (OrdenFabricacionMaterialesEnvioViewModel)BindingContext;

                // Mostramos El materia Seleccionado
                lblDescArticulo.Text = viewModel.lineaMaterialSeleccionado.IDComponente + " - " + viewModel.lineaMaterialSeleccionado.DescArticulo;
                // The quantity starts at the whole pending amount; a later pallet scan may lower
                // it to the pallet's stock.
                ntxtCantidad.Value = viewModel.lineaMaterialSeleccionado.QPendientePreparar;

                // Pallet items show the pallet fields and take lot, location and expiry from the
                // scan, so the manual location and expiry inputs are hidden in the lot case. For
                // serial-number items without lots, this method changes neither zone in either
                // branch.
                if (viewModel.lineaMaterialSeleccionado.IsVisibleMatricula)
                {
                    sfTxtMatricula.IsVisible = true;
                    sfCanMatricula.IsVisible = true;
                    if (viewModel.lineaMaterialSeleccionado.GestionStockPorLotes)
                    {
                        zonaSinLotes.IsVisible = false;
                        zonaLotes.IsVisible = true;

                        // Control de que hay cosas relacionadas con matricula!
                        sfTxtUbicacionMatricula.IsVisible = true;
                        sfTxtUbicacion.IsVisible = false;
                        sfTxtFechaCadMatricula.IsVisible = true;
                        sfTxtFechaCad.IsVisible = false;
                        // Passing false fills the destination list, not the origin one. With a
                        // pallet the origin location comes from the scan.
                        await RellenarUbicaciones(viewModel.lineaMaterialSeleccionado.IDAlmacen, false);
                    }
                    else if (!viewModel.lineaMaterialSeleccionado.GestionStockPorNSerie)
                    {
                        zonaSinLotes.IsVisible = true;
                        zonaLotes.IsVisible = false;
                        await RellenarAlmacenes();
                    }
                    // Yielding once lets the method resume after the current UI pass, so the focus
                    // request is issued after the visibility changes above.
                    await Task.Delay(1);
                    txtMatricula.Focus();
                    // The return stops the non-pallet setup below from running and loading the
                    // lists a second time.
                    return;
                }
                if (viewModel.lineaMaterialSeleccionado.GestionStockPorLotes)
                {
                    zonaSinLotes.IsVisible = false;
                    zonaLotes.IsVisible = true;
                    txtLote.IsReadOnly = false;
                    // Without a pallet, both lists come from the line's own warehouse: true fills
                    // the origin location list and false the destination list, each through a
                    // separate service call.
                    await RellenarUbicaciones(viewModel.lineaMaterialSeleccionado.IDAlmacen, true);
                    await RellenarUbicaciones(viewModel.lineaMaterialSeleccionado.IDAlmacen, false);
                }
                else if (!viewModel.lineaMaterialSeleccionado.GestionStockPorNSerie)
                {
                    zonaSinLotes.IsVisible = true;
                    zonaLotes.IsVisible = false;
                    await RellenarAlmacenes();
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                mostrarMensaje("ERROR: " + e.Message, Color.Red);
            }
        }

        /// <summary>
        /// Autocomplete handler: after a location is picked, focus jumps to the lot box only when
        /// it is still empty, so a lot already typed or scanned is left alone.
        /// </summary>
        private async void cmbUbicacion_SelectionChanged(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            await Task.Delay(1);
            if (string.IsNullOrEmpty(txtLote.Text))
            {
                txtLote.Focus();
            }
        }

        /// <summary>
        /// Loads the locations of IDAlmacen, filtered by the selected component and sorted by
        /// description. bOrigen true writes them to the origin collection, false to the destination
        /// one. Each successful load replaces the collection object rather than editing it.
        /// </summary>
        async Task RellenarUbicaciones(string IDAlmacen, bool bOrigen)
        {
            using (new HUD("Cargando Ubicaciones, espere por favor..."))
            {
                StocksService stockService = new StocksService();
                ResponseAlmacen responseUbi = await stockService.GetUbicacionesAlmacen(IDAlmacen, viewModel.lineaMaterialSeleccionado.IDComponente, string.Empty);
                if (responseUbi.IsSuccess)
                {
                    if (responseUbi.Ubicaciones != null)
                    {
                        if (bOrigen)
                        {
                            viewModel.UbicacionesCollection = responseUbi.Ubicaciones.OrderBy(x => x.DescUbicacion).ToObservableCollection();
                        }
                        else
                        {
                            viewModel.UbicacionesDestinoCollection = responseUbi.Ubicaciones.OrderBy(x => x.DescUbicacion).ToObservableCollection();
                        }
                    }
                    else
                    {
                        // A successful response with no location list empties the current
                        // collection. A failed response leaves it as it was and shows no message.
                        if (bOrigen)
                        {
                            viewModel.UbicacionesCollection.Clear();
                        }
                        else
                        {
                            viewModel.UbicacionesDestinoCollection.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Origin warehouses for items without lot, sorted by description.
        /// </summary>
        async Task RellenarAlmacenes()
        {
            using (new HUD("Cargando Almacenes, espere por favor..."))
            {
                StocksService stockService = new StocksService();
                // On failure or a null list, the current AlmacenesCollection is kept and no
                // message is shown.
                ResponseAlmacen responseAlm = await stockService.GetAlmacenes(string.Empty, false);
                if (responseAlm.IsSuccess && responseAlm.Almacenes != null)
                {
                    viewModel.AlmacenesCollection = responseAlm.Almacenes.OrderBy(x => x.DescAlmacen).ToObservableCollection();
                }
            }
        }

        #region "Eventos Matricula Origen"
        /// <summary>
        /// Enter on the pallet box triggers the lookup; TextChanged below covers a line feed that
        /// arrives inside the text itself.
        /// </summary>
        private void txtMatricula_Completed(object sender, EventArgs e)
        {
            realizarBusqueda();
        }

        /// <summary>
        /// Runs the lookup when the newest character is a line feed and the text is longer than two
        /// characters. For example, "AB\n" (length 3) triggers it, while "A\n" (length 2) does not,
        /// because sUltimaLetra stays empty.
        /// </summary>
        private void txtMatricula_TextChanged(object sender, TextChangedEventArgs e)
        {
            string sUltimaLetra = "";
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                if (e.NewTextValue.Length > 2)
                {
                    sUltimaLetra = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1);
                }
            }
            // Si la ultima letra que metemos es un intro llamamos a la busqueda
            if (sUltimaLetra == "\n")
            {
                realizarBusqueda();
            }
        }

        /// <summary>
        /// Runs from event handlers as async void; exceptions in the lookup are caught below and
        /// shown, so they do not reach the UI thread.
        /// </summary>
        private async void realizarBusqueda()
        {
            // Clearing first means a failed or mismatched scan leaves no warehouse from an earlier
            // pallet. btnAceptar's pallet check then refuses to go on until a matching scan
            // succeeds.
            IDAlmacenOrigen = string.Empty;
            string sNMatricula = txtMatricula.Text ?? string.Empty;
            // A null Text became empty above and takes the "Introduzca Matricula" branch; only the
            // "\r\n" pair is stripped here.
            sNMatricula = sNMatricula.Replace("\r\n", "");
            if (sNMatricula == string.Empty)
            {
                mostrarMensaje("Introduzca Matricula", Color.Red);
                await Task.Delay(1);
                txtMatricula.Focus();
            }
            else
            {
                try
                {
                    string sNMat = sNMatricula;
                    // The raw code is checked with Utils.GetEsLeidaMatricula and then reduced with
                    // GetMatriculaLimpia; the reduced form is what the service receives.
                    if (Utils.GetEsLeidaMatricula(sNMat))
                    {
                        sNMat = Utils.GetMatriculaLimpia(sNMat);

                        using (new HUD("Obteniendo información, espere por favor..."))
                        {
                            StocksService stockService = new StocksService();
                            ResponseArticulo response = await stockService.GetInfoStockMatricula(sNMat, "");

                            if (response.IsSuccess)
                            {
                                // Only the first stock row is used. A successful response with no
                                // rows changes nothing and shows no message.
                                if ((response.StockArticulo != null) && (response.StockArticulo.Count > 0))
                                {
                                    // The pallet must hold the selected line's component;
                                    // otherwise the pallet box is emptied and refocused for
                                    // another scan.
                                    if (response.StockArticulo[0].IDArticulo == viewModel.lineaMaterialSeleccionado.IDComponente)
                                    {
                                        txtLote.Text = response.StockArticulo[0].Lote;
                                        txtUbicacionMatricula.Text = response.StockArticulo[0].Ubicacion;
                                        if (response.StockArticulo[0].FechaCaducidad.HasValue)
                                        {
                                            // The nullable date is formatted with the current
                                            // culture's default format; without a date the box
                                            // keeps its previous text.
                                            txtFechaCaducidadMatricula.Text = response.StockArticulo[0].FechaCaducidad.ToString();
                                        }
                                        // The pallet's physical stock is shown apart from the
                                        // quantity to move.
                                        ntxtCantidadInfo.Value = response.StockArticulo[0].StockFisico;
                                        // Guardamos el almacen origen para cuando se realice la transferencia!
                                        this.IDAlmacenOrigen = response.StockArticulo[0].IDAlmacen;
                                        // When the pallet holds less than the pending quantity, the
                                        // amount is lowered to the pallet stock. Otherwise the
                                        // pending quantity already shown is kept and focus moves
                                        // on to let the user adjust it.
                                        if (viewModel.lineaMaterialSeleccionado.QPendientePreparar > response.StockArticulo[0].StockFisico)
                                        {
                                            // Example: pending 12 with pallet stock 8 sets the
                                            // quantity to 8, while pending 5 with stock 8 keeps 5
                                            // and focuses the quantity box.
                                            ntxtCantidad.Value = response.StockArticulo[0].StockFisico;
                                        }
                                        else
                                        {
                                            await Task.Delay(1);
                                            ntxtCantidad.Focus();
                                        }
                                    }
                                    else
                                    {
                                        mostrarMensaje("Articulo no encontrado en la Matricula Seleccionada.", Color.Red);
                                        txtMatricula.Text = string.Empty;
                                        await Task.Delay(1);
                                        txtMatricula.Focus();
                                    }
                                }
                            }
                            else
                            {
                                // On a service failure its message is shown and the pallet box is
                                // refocused with its text kept, so the code can be corrected.
                                mostrarMensaje(response.Message, Color.Red);
                                await Task.Delay(1);
                                txtMatricula.Focus();
                            }
                        }
                    }
                    else
                    {
                        mostrarMensaje("El código leido no es una matricula.", Color.Red);
                        txtMatricula.Text = string.Empty;
                        await Task.Delay(1);
                        txtMatricula.Focus();
                        return;
                    }
                }
                catch (Exception ex)
                {
                    mostrarMensaje("ERROR: " + ex.Message, Color.Red);
                    Crashes.TrackError(ex);
                }
            }
        }
        #endregion

        #region "Evento Botones"

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, each with its own message; a
        /// transfer is sent only when all pass. Grouped materials need a non-empty order list, and
        /// single lines need both the order ID and the order line ID.
        /// </summary>
        private async void btnAceptar_Clicked(object sender, EventArgs e)
        {
            string sIDArticulo = viewModel.lineaMaterialSeleccionado.IDComponente;
            if (viewModel.EsMaterialAgrupado)
            {
                if (viewModel.IDsOrdenesAgrupadas == string.Empty)
                {
                    mostrarMensaje("Debe de contener lineas de agrupación, no puede estar vacias.", Color.Red);
                    return;
                }
            }
            else
            {
                if (viewModel.lineaMaterialSeleccionado.IDOrden == 0)
                {
                    mostrarMensaje("La Orden no puede estar vacia.", Color.Red);
                    return;
                }
                if (viewModel.lineaMaterialSeleccionado.IDOrdenEstructura == 0)
                {
                    mostrarMensaje("La Linea de la Orden no puede estar vacia.", Color.Red);
                    return;
                }
            }
            
            if (sIDArticulo == string.Empty)
            {
                mostrarMensaje("El Articulo no puede estar vacio.", Color.Red);
                return;
            }
            // A missing quantity and one below 1 get the same message.
            if (ntxtCantidad.Value == null)
            {
                mostrarMensaje("La cantidad no puede ser menor que 1.", Color.Red);
                return;
            }
            if (Convert.ToDouble(ntxtCantidad.Value) < 1)
            {
                mostrarMensaje("La cantidad no puede ser menor que 1.", Color.Red);
                return;
            }
            // Compares against the pending amount rounded to two decimals: pending 3.456 allows
            // 3.46 but refuses 3.47.
            if(Convert.ToDouble(ntxtCantidad.Value) > Math.Round(viewModel.lineaMaterialSeleccionado.QPendientePreparar,2))
            {
                mostrarMensaje("No se puede prerarar mas cantidad de la pendiente de Preparar.", Color.Red);
                return;
            }
            if (viewModel.lineaMaterialSeleccionado.QPendientePreparar <= 0)
            {
                mostrarMensaje("Ya se ha preparado toda la cantidad necesaria.", Color.Red);
                return;
            }
            // Also refused when the rounded pending amount exceeds the rounded needed amount. For
            // example, pending 11 against needed 10 stops here, while 10.004 against 9.996 (both
            // 10.00) passes.
            if (Math.Round(viewModel.lineaMaterialSeleccionado.QPendientePreparar,2) > Math.Round(viewModel.lineaMaterialSeleccionado.QNecesaria,2))
            {
                mostrarMensaje("Ya se ha preparado toda la cantidad necesaria.", Color.Red);
                return;
            }
            // para aquellos que se le pida se le piden los parametros
            if (zonaLotes.IsVisible)
            {
                // The origin warehouse is only set by a successful pallet scan, so it is required
                // with a pallet; without one the origin is the picked location.
                if (viewModel.lineaMaterialSeleccionado.IsVisibleMatricula && string.IsNullOrEmpty(IDAlmacenOrigen))
                {
                    mostrarMensaje("El Almacen no puede estar vacio.", Color.Red);
                    return;
                }

                // With a pallet, the origin location comes from the scanned field. Without one it
                // must be picked in cmbUbicacion, whose SelectedValue must be non-null and must
                // not render as empty text.
                if (viewModel.lineaMaterialSeleccionado.IsVisibleMatricula)
                {
                    if (string.IsNullOrEmpty(txtUbicacionMatricula.Text))
                    {
                        mostrarMensaje("La Ubicacion no puede estar vacia.", Color.Red);
                        return;
                    }
                }
                else // no es matricula!
                {
                    if (cmbUbicacion.SelectedValue == null)
                    {
                        mostrarMensaje("La Ubicacion no puede estar vacia.", Color.Red);
                        return;
                    }
                    if (cmbUbicacion.SelectedValue.ToString() == string.Empty)
                    {
                        mostrarMensaje("La Ubicacion no puede estar vacia.", Color.Red);
                        return;
                    }
                }

                // Ubicación Destino sea matricula o no matricula!!!
                if (cmbUbicacionDestino.SelectedValue == null)
                {
                    mostrarMensaje("La Ubicacion de Destino no puede estar vacia.", Color.Red);
                    return;
                }
                // The destination location is required with or without a pallet, because both
                // transfer builders read cmbUbicacionDestino.SelectedValue for lot items.
                if (cmbUbicacionDestino.SelectedValue.ToString() == string.Empty)
                {
                    mostrarMensaje("La Ubicacion de Destino no puede estar vacia.", Color.Red);
                    return;
                }

                // The lot is required even with a pallet, where the scan filled it; in the manual
                // case OnAppearing made txtLote editable.
                if (string.IsNullOrEmpty(txtLote.Text))

                {
                    mostrarMensaje("El Lote no puede estar vacio.", Color.Red);
                    return;
                }
            }
            else if (zonaSinLotes.IsVisible)
            {
                // No-lot items need only the origin warehouse, which becomes IDAlmacenOrigen of
                // each transfer.
                if (cmbAlmacen.SelectedValue == null)
                {
                    mostrarMensaje("El Almacen no puede estar vacio.", Color.Red);
                    return;
                }
                if (cmbAlmacen.SelectedValue.ToString() == string.Empty)
                {
                    mostrarMensaje("El Almacen no puede estar vacio.", Color.Red);
                    return;
                }
            }

            // The whole transfer, including the grouped path's per-order lookups, runs inside this
            // HUD block. Either path pops the page on success or shows the service message.
            using (new HUD("Realizando movimiento en almacen, espere por favor..."))
            {
                if (viewModel.EsMaterialAgrupado)
                {
                    await RealizarMovimientoMercanciaAgrupada();
                }
                else
                {
                    await RealizarMovimientoMercancia();
                }
            }
        }

        /// <summary>
        /// Spreads the entered quantity over the comma-separated orders in list order. Each order
        /// gets at most what it still lacks: needed minus prepared in the app, both rounded to two
        /// decimals. Example: total 10 over "5,7,9", where order 5 lacks 4 and order 7 lacks 8.
        /// Order 5 gets 4, order 7 gets 6, and order 9 is never queried because 10 is no longer
        /// greater than 10.
        /// </summary>
        async Task RealizarMovimientoMercanciaAgrupada()
        {
            string sIDArticulo = viewModel.lineaMaterialSeleccionado.IDComponente;
            string sIDAlmacen = viewModel.lineaMaterialSeleccionado.IDAlmacen;
            // Each entry is later passed to Convert.ToInt32, so the list must hold plain integer
            // IDs.
            string[] ordenes = Regex.Split(viewModel.IDsOrdenesAgrupadas, ",");
            double dCantidadTotal = Convert.ToDouble(ntxtCantidad.Value.ToString());
            double dCantidadOrden = 0;
            double dCantidadRepartida = 0;

            FabricacionService fabricacionService = new FabricacionService();
            List<TransferenciaMaterial> listmovimientoMaterial = new List<TransferenciaMaterial>();
            foreach (string orden in ordenes)
            {
                // Once the whole quantity is assigned, the remaining orders are skipped without a
                // service call.
                if(dCantidadTotal > dCantidadRepartida)
                {
                    ResponseOrdenFabricacionMateriales responseLinea = await fabricacionService.GetLineaMaterialOrdenFabricacion(orden.ToString(), sIDAlmacen, sIDArticulo);
                    // A failed lookup skips that order silently, and its share is left for later
                    // orders.
                    if (responseLinea.IsSuccess)
                    {
                        // Only the first returned material row of each order is used.
                        dCantidadOrden = Math.Round(responseLinea.Materiales[0].QNecesaria, 2) - Math.Round(responseLinea.Materiales[0].QPreparadaApp, 2);
                        // An order with nothing left to prepare gets no record, and the loop moves
                        // on to the next order.
                        if (dCantidadOrden <= 0)
                        {
                            continue;
                        }
                        // The last order served gets only the remainder, so the assigned amounts
                        // add up to the entered total.
                        if(dCantidadOrden> (dCantidadTotal- dCantidadRepartida))
                        {
                            dCantidadOrden = dCantidadTotal - dCantidadRepartida;
                        }
                        dCantidadRepartida = dCantidadRepartida + dCantidadOrden;

                        TransferenciaMaterial movimientoMaterial = new TransferenciaMaterial();
                        // The destination warehouse is the selected line's for every order; the
                        // order line ID and order number come from each order's own lookup.
                        movimientoMaterial.IDAlmacenDestino = viewModel.lineaMaterialSeleccionado.IDAlmacen;
                        movimientoMaterial.IDArticulo = sIDArticulo;
                        movimientoMaterial.Cantidad = dCantidadOrden;
                        movimientoMaterial.IDOrden = Convert.ToInt32(orden);
                        movimientoMaterial.IDOrdenEstructura = responseLinea.Materiales[0].IDOrdenEstructura;
                        movimientoMaterial.NOrden = responseLinea.Materiales[0].NOrden;
                        movimientoMaterial.GestionStockPorLotes = viewModel.lineaMaterialSeleccionado.GestionStockPorLotes;
                        movimientoMaterial.GestionStockPorNSerie = viewModel.lineaMaterialSeleccionado.GestionStockPorNSerie;

                        // Origin fields follow the same rules as RealizarMovimientoMercancia: lot,
                        // locations and pallet data for lot items, and only cmbAlmacen for the
                        // rest.
                        if (viewModel.lineaMaterialSeleccionado.GestionStockPorLotes)
                        {
                            movimientoMaterial.Lote = txtLote.Text;

                            if (viewModel.lineaMaterialSeleccionado.IsVisibleMatricula)
                            {
                                movimientoMaterial.IDAlmacenOrigen = this.IDAlmacenOrigen;
                                movimientoMaterial.IDUbicacionOrigen = txtUbicacionMatricula.Text;
                                movimientoMaterial.Matricula = Utils.GetMatriculaLimpia(txtMatricula.Text);
                            }
                            else
                            {
                                movimientoMaterial.IDUbicacionOrigen = cmbUbicacion.SelectedValue.ToString();
                            }
                            movimientoMaterial.IDUbicacionDestino = cmbUbicacionDestino.SelectedValue.ToString();
                        }
                        else if (!viewModel.lineaMaterialSeleccionado.GestionStockPorLotes)
                        {
                            movimientoMaterial.IDAlmacenOrigen = cmbAlmacen.SelectedValue.ToString();
                        }
                        listmovimientoMaterial.Add(movimientoMaterial);
                    }
                }

            }

            // When nothing was assigned, because every order failed or was complete, no call is
            // made and a message is shown instead.
            if (listmovimientoMaterial.Count > 0)
            {
                // All per-order records go in one call, together with the selected line's pallet
                // flag.
                ResponseTransferencia responseMovimientoMercancia = await fabricacionService.SetTransferenciaMateriales(listmovimientoMaterial, viewModel.lineaMaterialSeleccionado.IsVisibleMatricula);
                if (responseMovimientoMercancia.IsSuccess)
                {
                    // Unlike the single path, the grouped path shows the service message in an
                    // alert before popping.
                    await Application.Current.MainPage.DisplayAlert("Información", responseMovimientoMercancia.Message, "OK");
                    await Navigation.PopAsync();
                }
                else
                {
                    mostrarMensaje(responseMovimientoMercancia.Message, Color.Red);
                }
            }
            else
            {
                mostrarMensaje("No se han encontrado movimientos que realizar.", Color.Red);
            }

        }

        /// <summary>
        /// Builds one TransferenciaMaterial from the selected line and the controls, and sends it
        /// as a one-item list, the same form the grouped path uses.
        /// </summary>
        async Task RealizarMovimientoMercancia()
        {
            string sIDArticulo = viewModel.lineaMaterialSeleccionado.IDComponente;
            TransferenciaMaterial movimientoMaterial = new TransferenciaMaterial();
            movimientoMaterial.IDAlmacenDestino = viewModel.lineaMaterialSeleccionado.IDAlmacen;
            movimientoMaterial.IDArticulo = sIDArticulo;
            // This is the quantity that btnAceptar already checked against the pending amount.
            movimientoMaterial.Cantidad = Convert.ToDouble(ntxtCantidad.Value.ToString());
            movimientoMaterial.IDOrden = viewModel.lineaMaterialSeleccionado.IDOrden;
            movimientoMaterial.IDOrdenEstructura = viewModel.lineaMaterialSeleccionado.IDOrdenEstructura;
            movimientoMaterial.NOrden = viewModel.lineaMaterialSeleccionado.NOrden;
            movimientoMaterial.GestionStockPorLotes = viewModel.lineaMaterialSeleccionado.GestionStockPorLotes;
            movimientoMaterial.GestionStockPorNSerie = viewModel.lineaMaterialSeleccionado.GestionStockPorNSerie;

            // Lot items take the lot and both locations from the controls; with a pallet they also
            // take the scanned origin warehouse and the reduced pallet code. Items without lots
            // take only the origin warehouse from cmbAlmacen.
            if (viewModel.lineaMaterialSeleccionado.GestionStockPorLotes)
            {
                movimientoMaterial.Lote = txtLote.Text;
                if (viewModel.lineaMaterialSeleccionado.IsVisibleMatricula)
                {
                    movimientoMaterial.IDAlmacenOrigen = this.IDAlmacenOrigen;
                    movimientoMaterial.IDUbicacionOrigen = txtUbicacionMatricula.Text;
                    movimientoMaterial.Matricula = Utils.GetMatriculaLimpia(txtMatricula.Text);
                }
                else
                {
                    movimientoMaterial.IDUbicacionOrigen = cmbUbicacion.SelectedValue.ToString();
                }
                movimientoMaterial.IDUbicacionDestino = cmbUbicacionDestino.SelectedValue.ToString();
            }
            else if (!viewModel.lineaMaterialSeleccionado.GestionStockPorLotes)
            {
                movimientoMaterial.IDAlmacenOrigen = cmbAlmacen.SelectedValue.ToString();
            }
            
            List<TransferenciaMaterial> listmovimientoMaterial = new List<TransferenciaMaterial>();
            listmovimientoMaterial.Add(movimientoMaterial);

            FabricacionService fabricacionService = new FabricacionService();
            ResponseTransferencia response = await fabricacionService.SetTransferenciaMateriales(listmovimientoMaterial, viewModel.lineaMaterialSeleccionado.IsVisibleMatricula);
            if (response.IsSuccess)
            {
                // On success the page is popped without a confirmation alert.
                await Navigation.PopAsync();
            }
            else
            {
                mostrarMensaje(response.Message, Color.Red);
            }
        }

        /// <summary>
        /// Overload for the combo box's event arguments; it only yields once and has no other
        /// effect.
        /// </summary>
        private async void cmbUbicacion_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            await Task.Delay(1);
        }

        /// <summary>
        /// Leaves the page without sending any transfer.
        /// </summary>
        private async void btnCancelar_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
        #endregion

        #region "Mensaje"
        /// <summary>
        /// Shows the text on the banner label at full opacity and a height of 100, then fades it
        /// out over four seconds. FadeTo yields true when its animation is cancelled, as happens
        /// when a newer message starts its own fade on the same label. In that case the height is
        /// kept so the newer message stays visible; only a fade that runs to completion collapses
        /// the label to height zero.
        /// </summary>
        private async void mostrarMensaje(string sMensaje, Color color)
        {
            lblMensaje.BackgroundColor = color;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 100;
            lblMensaje.Text = sMensaje;
            if (!await lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }
        #endregion
    }
}
