/*
 * Drives a stock-adjustment screen. The operator picks a warehouse, then scans either an item
 * barcode or a Matricula, chosen by the global parameter IBGXM. A service lookup decides whether
 * the item needs lot data, a serial number or neither. Accepting builds a single Ajuste and sends
 * it through StocksService.SetRealizarAjuste. The lookup sets the lot and serial flags, and the
 * accept handler later reads them, so a search must run before accepting. resetearValoresZonaCB
 * returns the screen to its initial input state after a warehouse change, a cancel or a successful
 * adjustment. Swipe events on the lot list fill two fields that the delete action needs before it
 * removes a line.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.Interfaces;
using Microsoft.AppCenter.Crashes;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AjustePage : ContentPage
    {
        /// <summary>
        /// These flags are set from the lookup response in realizarBusqueda, copied into the Ajuste
        /// on accept, and cleared by a full reset.
        /// </summary>
        private bool bArticuloPorLotes = false;
        private bool bArticuloPorNSerie = false;
        /// <summary>
        /// "1" selects the Matricula input path for search, submit and focus. Any other value
        /// selects the barcode path.
        /// </summary>
        private string sGestionPorMatricula;
        /// <summary>
        /// This is the index of the swiped lot line. SwipeEnded sets it and SwipeStarted clears it
        /// back to -1. EliminarLineaLote needs it to be zero or more.
        /// </summary>
        private int itemSeleccionado = -1;
        /// <summary>
        /// This holds the first row image that raised BindingContextChanged. Once it is set, later
        /// rows skip the tap and icon setup.
        /// </summary>
        private Image leftImage;
        /// <summary>
        /// This is the item data of the line being swiped. Swiping sets it and SwipeStarted clears
        /// it.
        /// </summary>
        private AjusteLote lineaLoteSeleccionada = null;
        private AjusteViewModel viewModel;

        public AjustePage()
        {
            InitializeComponent();

            BindingContext = new AjusteViewModel();
            viewModel = (AjusteViewModel)BindingContext;

            // A missing or empty parameter becomes "0", so every later comparison with "1" falls
            // back to barcode mode.
            sGestionPorMatricula = Utils.GetValorParametroGlobal("IBGXM");
            if (sGestionPorMatricula == null || sGestionPorMatricula == string.Empty)
            {
                sGestionPorMatricula = "0";
            }
        }

        /// <summary>
        /// Nothing awaits this async void handler, so any error from the reset or the warehouse
        /// load is caught and shown here. The reset runs first so that the page starts in its
        /// initial input state each time it appears.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            try
            {
                resetearValoresZonaCB();
                await RellenarAlmacenes();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }
        }

        private async void cmbAlmacen_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            // An empty IDAlmacen clears the location list and warns the operator. Any other
            // warehouse loads its locations from the selected value.
            if (((Almacen)e.Value).IDAlmacen != string.Empty)
            {
                await this.RellenarUbicaciones(this.cmbAlmacen.SelectedValue.ToString());
                // Awaiting the delay yields once, so the Focus call runs in a later turn of the UI
                // loop rather than inside this handler.
                await Task.Delay(1);
                if (sGestionPorMatricula == "1")
                {
                    this.txtMatricula.Focus();
                }
                else
                {
                    this.txtCodBarras.Focus();
                }
            }
            else
            {
                viewModel.UbicacionesCollection.Clear();
                mostrarMensaje("El almacen no puede estar vacio.", Color.Red);
            }

            // Both branches end with a full cancel, so changing the warehouse discards the loaded
            // item and any pending lot lines.
            btnCancelarCB_Clicked(sender, new EventArgs());
        }

        /// <summary>
        /// This sums Cantidad over LineasAjusteLote and derives the pending amount from the main
        /// quantity. For example, a quantity of 10 with lines of 4 and 3 shows 7 assigned and 3
        /// pending. A null or empty list counts as 0 assigned, so pending equals the whole
        /// quantity.
        /// </summary>
        private void RefrescarCantidadAsignadaLote()
        {
            double cantidadTotalAsignada = 0;

            if (viewModel.LineasAjusteLote != null && viewModel.LineasAjusteLote.Count > 0)
            {
                foreach (AjusteLote model in viewModel.LineasAjusteLote)
                {
                    cantidadTotalAsignada = cantidadTotalAsignada + model.Cantidad;
                }
            }

            this.ntxtCantidadAsignada.Value = cantidadTotalAsignada;

            this.ntxtCantidadPendiente.Value = Convert.ToDouble(this.ntxtCantidad.Value.ToString()) - cantidadTotalAsignada;
        }

        /// <summary>
        /// This clears only the lot-entry fields and leaves the already added lot lines alone. With
        /// exactly two locations the second one is preselected; otherwise the selection is cleared.
        /// </summary>
        private async void btnCancelarLineaLote_Clicked(object sender, EventArgs e)
        {
            try
            {
                txtLote.Text = string.Empty;
                ntxtCantidadLote.Value = 0;
                datFechaCaducidad.CleanDate();
                if (viewModel.UbicacionesCollection.Count == 2)
                {
                    cmbUbicacion.SelectedIndex = 1;
                }
                else
                {
                    cmbUbicacion.SelectedValue = null;
                }
                await Task.Delay(1);
                txtLote.Focus();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }
        }

        /// <summary>
        /// The adjustment is built only when ValidarInformacionAjuste(true) passes.
        /// </summary>
        private async void btnAceptarCB_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (ValidarInformacionAjuste(true))
                {

                    using (new HUD("Realizando ajuste, espere por favor..."))
                    {
                        Ajuste model = new Ajuste();
                        model.IDAlmacen = this.cmbAlmacen.SelectedValue.ToString();
                        if (sGestionPorMatricula == "1")
                        {
                            // In Matricula mode the cleaned Matricula identifies the item.
                            // Otherwise the "01" piece taken from the scanned barcode is sent as
                            // IDArticulo.
                            model.Matricula = Utils.GetMatriculaLimpia(txtMatricula.Text);
                        }
                        else
                        {
                            model.IDArticulo = await Utils.GetTrozoCodigoBarras(txtCodBarras.Text, "01");
                        }
                        model.Cantidad = Convert.ToDouble(ntxtCantidad.Value.ToString());
                        model.GestionStockPorLotes = bArticuloPorLotes;
                        model.GestionStockPorNSerie = bArticuloPorNSerie;
                        // In Matricula mode one lot is taken from the entry fields together with
                        // its location and expiry date. In barcode mode the accumulated lot lines
                        // from the view model are sent instead.
                        if (bArticuloPorLotes)
                        {
                            if (sGestionPorMatricula == "1")
                            {
                                model.Lote = txtLote.Text;
                                model.IDUbicacion = cmbUbicacion.SelectedValue.ToString();
                                model.FechaCaducidad = datFechaCaducidad.NullableDate;
                            }
                            else
                            {
                                model.Lotes = viewModel.ListLineasAjusteLote;
                            }
                        }
                        // A serial number is sent in the Lote field.
                        if (bArticuloPorNSerie)
                        {
                            model.Lote = this.txtNSerie.Text;
                        }
                        List<Ajuste> lAjustes = new List<Ajuste>();
                        lAjustes.Add(model);

                        StocksService ds = new StocksService();
                        // This tells the service which identification mode the Ajuste uses.
                        bool bMatricula = false;
                        if (sGestionPorMatricula == "1")
                        {
                            bMatricula = true;
                        }
                        ResponseAjuste respuesta = await ds.SetRealizarAjuste(lAjustes, bMatricula);
                        // On success, serial mode clears only the serial field and returns early.
                        // resetearValoresZonaCB(true) already focuses txtNSerie and keeps the item
                        // loaded, so the next serial can be scanned at once. Other modes fully
                        // reset and drop the lot lines. On failure the entry stays on screen so it
                        // can be corrected.
                        if (respuesta.IsSuccess)
                        {
                            mostrarMensaje(respuesta.Message, Color.Green);
                            if (bArticuloPorNSerie)
                            {
                                resetearValoresZonaCB(true);
                                return;
                            }
                            else
                            {
                                resetearValoresZonaCB();
                                viewModel.ListLineasAjusteLote.Clear();
                            }
                        }
                        else
                        {
                            mostrarMensaje(respuesta.Message, Color.Red);
                        }
                    }
                    // Focus returns to the identification field once the busy indicator's using
                    // block has ended.
                    await Task.Delay(1);
                    if (sGestionPorMatricula == "1")
                    {
                        this.txtMatricula.Focus();
                    }
                    else
                    {
                        this.txtCodBarras.Focus();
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
        /// Cancel is a full reset plus clearing the lot lines, which resetearValoresZonaCB does not
        /// touch. Focus then goes back to the field for the current mode.
        /// </summary>
        private async void btnCancelarCB_Clicked(object sender, EventArgs e)
        {
            resetearValoresZonaCB();
            viewModel.ListLineasAjusteLote.Clear();
            await Task.Delay(1);
            if (sGestionPorMatricula == "1")
            {
                this.txtMatricula.Focus();
            }
            else
            {
                this.txtCodBarras.Focus();
            }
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
        /// This handles a newline typed into the field. When the text is longer than two characters
        /// and ends in a line feed, the search runs as if Completed had fired. For example, "ABC\n"
        /// triggers it, while "A\n" is too short.
        /// </summary>
        private void txtCodBarras_TextChanged(object sender, TextChangedEventArgs e)
        {
            string sValor = "";
            if (!string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length > 2)
            {
                sValor = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1);
            }
            if (sValor == "\n")
            {
                realizarBusqueda();
            }
        }

        /// <summary>
        /// The same trailing-line-feed check as for the barcode field, but it starts the Matricula
        /// search.
        /// </summary>
        private void txtMatricula_TextChanged(object sender, TextChangedEventArgs e)
        {
            string sValor = "";
            if (!string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length > 2)
            {
                sValor = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1);
            }
            if (sValor == "\n")
            {
                realizarBusquedaMatricula();
            }
        }

        /// <summary>
        /// Only lot-managed items move on to the lot field. Otherwise focus stays where it is.
        /// </summary>
        private async void ntxtCantidad_Completed(object sender, EventArgs e)
        {
            if (this.bArticuloPorLotes)
            {
                await Task.Delay(1);
                this.txtLote.Focus();
            }
        }

        /// <summary>
        /// An empty serial number does nothing.
        /// </summary>
        private void txtNSerie_Completed(object sender, EventArgs e)
        {
            if (this.txtNSerie.Text != string.Empty)
            {
                if ((sGestionPorMatricula == "1" ? this.txtMatricula.Text : this.txtCodBarras.Text) == string.Empty)
                {
                    mostrarMensaje("El Articulo no puede estar vacio.", Color.Red);
                }
                else
                {
                    // Completing a serial number submits the adjustment at once, but only when an
                    // item code (a label in label mode) is present.
                    btnAceptarCB_Clicked(sender, new EventArgs());
                }
            }
        }

        /// <summary>
        /// After a lot quantity, the location is auto-selected when there are exactly two entries.
        /// Otherwise the location picker receives focus so the operator can choose one.
        /// </summary>
        private async void ntxtCantidadLote_Completed(object sender, EventArgs e)
        {
            if (this.bArticuloPorLotes)
            {
                await Task.Delay(1);
                if (viewModel.UbicacionesCollection.Count == 2)
                {
                    this.cmbUbicacion.SelectedIndex = 1;
                }
                else
                {
                    this.cmbUbicacion.Focus();
                }
            }
        }

        private void txtLote_Completed(object sender, EventArgs e)
        {
            this.ntxtCantidadLote.Focus();
        }

        /// <summary>
        /// A trailing line feed after more than two characters moves focus to the lot quantity,
        /// like pressing Completed.
        /// </summary>
        private void txtLote_TextChanged(object sender, TextChangedEventArgs e)
        {
            string sValor = "";
            if (!string.IsNullOrEmpty(e.NewTextValue) && e.NewTextValue.Length > 2)
            {
                sValor = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1);
            }
            if (sValor == "\n")
            {
                this.ntxtCantidadLote.Focus();
            }
        }

        /// <summary>
        /// With nserie true, only the serial field is cleared and focused, and the loaded item,
        /// quantity and flags are kept. Otherwise everything is reset: flags, lot and serial zones,
        /// counters, description, quantity, the accept button and both input fields. Only the input
        /// that matches the mode is shown. Lot lines in the view model are left to the caller.
        /// </summary>
        private void resetearValoresZonaCB(bool nserie = false)
        {
            if (nserie)
            {
                txtNSerie.Text = string.Empty;
                txtNSerie.Focus();
                return;
            }
            bArticuloPorLotes = false;
            this.zonaLotes.IsVisible = false;
            this.txtLote.Text = string.Empty;
            this.listView.ItemsSource = null;
            this.ntxtCantidadAsignada.Value = 0;
            this.ntxtCantidadActual.Value = 0;
            this.ntxtCantidadPendiente.Value = 0;
            this.ntxtCantidadAsignada.IsEnabled = false;
            this.ntxtCantidadActual.IsEnabled = false;
            this.ntxtCantidadPendiente.IsEnabled = false;
            bArticuloPorNSerie = false;
            this.zonaNSerie.IsVisible = false;
            this.txtNSerie.Text = string.Empty;

            this.lblDescArticulo.Text = string.Empty;
            this.lblDescArticulo.IsVisible = false;
            this.ntxtCantidad.Value = 0;
            this.ntxtCantidad.IsEnabled = false;
            this.btnAceptarCB.IsEnabled = false;
            this.txtCodBarras.Text = string.Empty;
            this.txtMatricula.Text = string.Empty;

            this.inpAlmacen.IsVisible = true;

            if (sGestionPorMatricula == "1")
            {
                this.inptMatricula.IsVisible = true;
                this.inptCodBarras.IsVisible = false;
            }
            else
            {
                this.inptMatricula.IsVisible = false;
                this.inptCodBarras.IsVisible = true;
            }
        }

        /// <summary>
        /// The tap recognizer goes on the image's parent, so tapping the swipe area runs
        /// EliminarLineaLote. The icon comes from the MaterialFontFamily application resource.
        /// </summary>
        private void leftImage_BindingContextChanged(object sender, EventArgs e)
        {
            if (leftImage == null)
            {
                leftImage = sender as Image;
                (leftImage.Parent as View).GestureRecognizers.Add(new TapGestureRecognizer()
                {
                    Command = new Command(EliminarLineaLote),
                });

                leftImage.Source = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Size = 30,
                    Color = Color.White,
                    Glyph = "\uF1C0",
                };
            }
        }

        /// <summary>
        /// A line is removed only when the swipe recorded both an index and an item. The list is
        /// then rebound and the totals are recomputed. The swipe is closed in every case.
        /// </summary>
        private void EliminarLineaLote()
        {
            if ((itemSeleccionado >= 0) && (lineaLoteSeleccionada != null))
            {
                viewModel.ListLineasAjusteLote.RemoveAt(itemSeleccionado);
                listView.ItemsSource = viewModel.LineasAjusteLote;
                this.RefrescarCantidadAsignadaLote();
            }

            listView.ResetSwipe(false);
        }

        /// <summary>
        /// Clearing both values at the start of each swipe stops a delete from acting on an earlier
        /// swipe.
        /// </summary>
        private void listView_SwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            itemSeleccionado = -1;
            lineaLoteSeleccionada = null;
        }

        private void listView_SwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            itemSeleccionado = e.ItemIndex;
        }

        private void listView_Swiping(object sender, Syncfusion.ListView.XForms.SwipingEventArgs e)
        {
            lineaLoteSeleccionada = (AjusteLote)e.ItemData;
        }

        /// <summary>
        /// Both flags are cleared before validation, so a failed or rejected lookup leaves the item
        /// in plain mode.
        /// </summary>
        private async void realizarBusqueda()
        {
            this.bArticuloPorLotes = false;
            this.bArticuloPorNSerie = false;

            if (ValidarInformacionInventario(false))
            {
                try
                {
                    string sTxtCodBarras = this.txtCodBarras.Text;
                    // Any "\r\n" is removed before the "01" piece is extracted as the item code.
                    sTxtCodBarras = sTxtCodBarras.Replace("\r\n", "");

                    string sIDArticulo = await Utils.GetTrozoCodigoBarras(sTxtCodBarras, "01");
                    string sAlmacen = this.cmbAlmacen.SelectedValue.ToString();

                    using (new HUD("Obteniendo información, espere por favor..."))
                    {
                        StocksService ds = new StocksService();
                        ResponseArticulo respuestaStock = await ds.GetInfoArticulo(sIDArticulo, true, sAlmacen);
                        if (respuestaStock.IsSuccess)
                        {
                            this.lblDescArticulo.Text = respuestaStock.InfoArticulo[0].IDArticulo + " - " + respuestaStock.InfoArticulo[0].DescArticulo;
                            // The first InfoArticulo entry decides the mode. If an item reports
                            // both lot and serial management, the lot branch wins.
                            if (respuestaStock.InfoArticulo[0].GestionStockPorLotes)
                            {
                                this.bArticuloPorLotes = true;
                                this.bArticuloPorNSerie = false;
                                // In lot mode the current physical stock comes from the first
                                // StockArticulo entry. The lot field is prefilled only when the
                                // barcode holds a non-empty "10" piece.
                                this.ntxtCantidadActual.Value = respuestaStock.StockArticulo[0].StockFisico;
                                string sLote = await Utils.GetTrozoCodigoBarras(sTxtCodBarras, "10");
                                if (sLote != string.Empty)
                                {
                                    this.txtLote.Text = sLote;
                                }
                                // With no locations the operator is warned, but the lot zone still
                                // opens. With exactly two locations the second one is preselected.
                                if (viewModel.UbicacionesCollection.Count == 0)
                                {
                                    mostrarMensaje("No existen ubicaciones en el almacen a Inventariar.", Color.Red);
                                }
                                else if (viewModel.UbicacionesCollection.Count == 2)
                                {
                                    this.cmbUbicacion.SelectedIndex = 1;
                                }
                                this.zonaLotes.IsVisible = true;
                                this.zonaNSerie.IsVisible = false;
                                this.txtNSerie.Text = string.Empty;
                                this.ntxtCantidadActual.IsEnabled = false;
                                this.ntxtCantidadAsignada.Value = 0;
                                this.ntxtCantidadPendiente.Value = 0;
                                this.ntxtCantidadAsignada.IsEnabled = false;
                                this.ntxtCantidadPendiente.IsEnabled = false;
                            }
                            else if (respuestaStock.InfoArticulo[0].GestionStockPorNSerie)
                            {
                                this.bArticuloPorNSerie = true;
                                this.zonaNSerie.IsVisible = true;
                                this.bArticuloPorLotes = false;
                                this.zonaLotes.IsVisible = false;
                                this.txtLote.Text = string.Empty;
                            }
                            else
                            {
                                this.bArticuloPorLotes = false;
                                this.zonaLotes.IsVisible = false;
                                this.txtLote.Text = string.Empty;
                                this.bArticuloPorNSerie = false;
                                this.zonaNSerie.IsVisible = false;
                                this.txtNSerie.Text = string.Empty;
                            }
                            this.btnAceptarCB.IsEnabled = true;
                            this.lblDescArticulo.IsVisible = true;
                            if (respuestaStock.InfoArticulo[0].GestionStockPorNSerie)
                            {
                                // Serial-numbered items always adjust one unit, and the quantity
                                // field is disabled so the operator cannot change it.
                                this.ntxtCantidad.Value = 1;
                                this.ntxtCantidad.IsEnabled = false;
                                this.txtNSerie.Focus();
                            }
                            else
                            {
                                // Non-serial items start at quantity 0, and the field is enabled
                                // for the operator to type in.
                                this.ntxtCantidad.Value = 0;
                                this.ntxtCantidad.IsEnabled = true;
                                this.ntxtCantidad.Focus();
                            }
                        }
                        else
                        {
                            // After a failed lookup the message is shown, the item fields are
                            // cleared and the accept button is disabled, so nothing can be
                            // submitted until a new search succeeds.
                            mostrarMensaje(respuestaStock.Message, Color.Red);
                            this.txtCodBarras.Text = string.Empty;
                            this.ntxtCantidad.Value = 0;
                            this.ntxtCantidad.IsEnabled = false;
                            this.lblDescArticulo.Text = string.Empty;
                            this.lblDescArticulo.IsVisible = false;
                            this.bArticuloPorLotes = false;
                            this.zonaLotes.IsVisible = false;
                            this.txtLote.Text = string.Empty;
                            this.btnAceptarCB.IsEnabled = false;
                            this.txtCodBarras.Focus();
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
    }
}
