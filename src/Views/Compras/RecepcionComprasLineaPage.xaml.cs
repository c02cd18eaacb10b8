/*
 * Records the receipt of one purchase-order line, taking its data from the selected line of the
 * RecepcionCompraViewModel found in BindingContext and from the public IDAlmacen, NAlbaran and
 * FechaAlbaran fields, which the creating code must set before the page appears. OnAppearing fills
 * the article label and quantity, and for lot-managed articles it shows the lot zone and loads the
 * warehouse's locations. Accept validates the fields one at a time, reloads the order line from
 * ComprasService, and asks for confirmation when the quantity exceeds the ordered amount. It then
 * sends a one-item list to SetLineaPedidoRecepcion and pops the page on success. Scanning a
 * matricula fills the quantity from its stock, and errors appear in a fading banner.
 */
using TorvaRen.SYDALOR.Controls;
using TorvaRen.SYDALOR.Helpers;
using System;
using System.Threading.Tasks;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Syncfusion.SfNumericTextBox.XForms;
using TorvaRen.SYDALOR.Models.Compras;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Linq;
using Syncfusion.DataSource.Extensions;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.ViewModels.Compras;
using TorvaRen.SYDALOR.Interfaces;

namespace TorvaRen.SYDALOR.Views.Compras
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecepcionComprasLineaPage : ContentPage
    {
        /// <summary>
        /// These fields are never assigned here. They are read when loading locations, when looking
        /// up a matricula and when building the reception record.
        /// </summary>
        public string IDAlmacen;
        public string NAlbaran;
        public System.DateTime FechaAlbaran;
        /// <summary>
        /// Read once, in the constructor, and fixed for the page's lifetime. It decides whether the
        /// matricula entry is shown, required on accept and sent.
        /// </summary>
        bool bGestionPorMatricula;
        /// <summary>
        /// Assigned in OnAppearing from BindingContext. Every later handler dereferences it, so
        /// they rely on OnAppearing having run first.
        /// </summary>
        private RecepcionCompraViewModel viewModel;


        public RecepcionComprasLineaPage()
        {
            InitializeComponent();

            // The navigation bar is hidden, so the page is left only through PopAsync, from Cancel
            // or after a successful insert.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);

            bGestionPorMatricula = Utils.GetGestionPorMatriculaActiva();

        }

        protected override async void OnAppearing()
        {


            base.OnAppearing();

            try
            {

                // A BindingContext of another type throws here, and the exception is reported
                // through the catch below.
                viewModel = (RecepcionCompraViewModel)BindingContext;

                lblDescArticulo.Text = viewModel.pedidoLineaSeleccionado.IDArticulo + " - " + viewModel.pedidoLineaSeleccionado.DescArticulo;
                // The quantity is preset to the ordered quantity, so accepting without edits
                // submits exactly what was ordered.
                ntxtCantidad.Value = viewModel.pedidoLineaSeleccionado.QPedida;

                // The zone's visibility set here is what btnAceptar_Clicked and
                // InsertarLineaRecepcion later test to decide whether location and lot are
                // validated and sent.
                if (viewModel.pedidoLineaSeleccionado.GestionStockPorLotes == true)
                {
                    zonaLotes.IsVisible = true;
                    await RellenarUbicaciones(IDAlmacen);
                    txtLote.Text = Utils.GetLotePorDefectoRecepcionCompra();
                }
                else
                {
                    zonaLotes.IsVisible = false;
                    // Clearing the locations stops the combo from offering entries loaded for an
                    // earlier lot-managed line.
                    if(viewModel.UbicacionesCollection != null) { viewModel.UbicacionesCollection.Clear(); }
                    txtLote.Text = string.Empty;
                }

                // The entry is only ever shown here, never hidden. This is consistent because the
                // flag cannot change after construction.
                if (bGestionPorMatricula == true)
                {
                    sfTxtMatricula.IsVisible = true;

                }

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }
        }

        /// <summary>
        /// The parameter hides the field of the same name; OnAppearing passes the field's value.
        /// </summary>
        private async Task RellenarUbicaciones(string IDAlmacen)
        {

            // Disposing the HUD at the end of the using block removes the overlay even when the
            // service call throws.
            using (new HUD("Cargando Ubicaciones, espere por favor..."))
            {
                StocksService oStockService = new StocksService();
                var respuesta = await oStockService.GetUbicacionesAlmacen(IDAlmacen, string.Empty, string.Empty);

                // On a failed response, the existing collection is left untouched and no message
                // is shown.
                if (respuesta.IsSuccess)
                {

                    if (respuesta.Ubicaciones != null)
                    {
                        // The collection is replaced with a new instance sorted by location
                        // description.
                        this.viewModel.UbicacionesCollection = respuesta.Ubicaciones.OrderBy(x => x.DescUbicacion).ToObservableCollection();

                    }
                    else
                    {
                        this.viewModel.UbicacionesCollection.Clear();

                    }



                }

            }
        }



        /// <summary>
        /// Each check shows its message and returns at the first failure, so one tap reports at
        /// most one problem and nothing is sent.
        /// </summary>
        private async void btnAceptar_Clicked(object sender, EventArgs e)
        {
            string IDArticulo = "";

            IDArticulo = viewModel.pedidoLineaSeleccionado.IDArticulo;
            int IDPedido = viewModel.pedidoLineaSeleccionado.IDPedido;
            string NPedido = viewModel.pedidoLineaSeleccionado.NPedido;


            //Control Campo Almacen Origen
            if (IDAlmacen == string.Empty)
            {
                mostrarMensaje("El Almacen de Origen no puede estar vacio.", Color.Red);
                return;
            }

            //Control campo Pedido
            if (IDPedido == 0)
            {
                mostrarMensaje("El Pedido no puede estar vacio.", Color.Red);
                return;
            }

            //Control campo Albaran
            if (NAlbaran == string.Empty)
            {
                mostrarMensaje("El Nº Albaran no puede estar vacio.", Color.Red);
                return;
            }

            //Control campo Articulo
            if (IDArticulo == string.Empty)
            {
                mostrarMensaje("El Articulo no puede estar vacio.", Color.Red);
                return;
            }

            //Control Cantidad
            if (ntxtCantidad.Value == null)
            {
                mostrarMensaje("La cantidad no puede ser menor que 1.", Color.Red);
                return;
            }

            // A value of 0.5 is rejected here, while 1 or more passes.
            if (Convert.ToDouble(ntxtCantidad.Value) < 1)
            {
                mostrarMensaje("La cantidad no puede ser menor que 1.", Color.Red);
                return;
            }

            // Location and lot are checked only for lot-managed articles, which are the ones whose
            // zone OnAppearing made visible.
            if (zonaLotes.IsVisible == true)
            {

                //Control Campo Lote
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

                if (txtLote.Text == string.Empty)
                {
                    mostrarMensaje("El Lote no puede estar vacio.", Color.Red);
                    return;
                }

            }

            // Control Matricula
            if (bGestionPorMatricula == true)
            {
                // A matricula must be non-null, non-empty and recognised by
                // Utils.GetEsLeidaMatricula. An unrecognised code clears the field and refocuses
                // it so it can be rescanned.
                if (txtMatricula.Text != null)
                {
                    if (txtMatricula.Text != string.Empty)
                    {
                        if (Utils.GetEsLeidaMatricula(txtMatricula.Text) == false)
                        {
                            mostrarMensaje("La Matricula Destino leida no es una matricula.", Color.Red);
                            txtMatricula.Text = string.Empty;
                            // Yields to the UI loop once so the focus request follows the cleared
                            // text.
                            await Task.Delay(1);
                            txtMatricula.Focus();
                            return;
                        }

                        
                    }
                    else
                    {
                        mostrarMensaje("La Matricula Destino no puede estar vacio.", Color.Red);
                        return;
                    }
                }
                else
                {
                    mostrarMensaje("La Matricula Destino no puede estar vacio.", Color.Red);
                    return;
                }
            }




            using (new HUD("Registrando informacion, espere por favor..."))
            {
                ComprasService oComprasService = new ComprasService();
                // The order line is fetched again by article, order number and line id, so the
                // over-quantity check uses the server's current ordered amount rather than the
                // cached one.
                ResponsePedidoLinea respuestaPedidos = await oComprasService.GetInfoLineaPedidos(IDArticulo, NPedido, viewModel.pedidoLineaSeleccionado.IDLineaPedido);

                if (respuestaPedidos.IsSuccess)
                {

                    if (respuestaPedidos.InfoLinea != null && respuestaPedidos.InfoLinea.Count > 0)
                    {

                        // Only the first returned line is used.
                        double dCantidadPedido = respuestaPedidos.InfoLinea[0].QPedida;

                        // For example, with 10 ordered, entering 12 asks for confirmation and
                        // answering NO leaves the page open with nothing sent. Entering 10 inserts
                        // directly.
                        if (Convert.ToDouble(ntxtCantidad.Value) > dCantidadPedido)
                        {
                            // The dialog is raised on Application.Current.MainPage rather than on
                            // this page.
                            var resp = await Application.Current.MainPage.DisplayAlert("Confirmacion", "La cantidad indicada es mayor que la del pedido seleccionado, ¿DESEA INSERTAR EL REGISTRO?", "SI", "NO");


                            if (resp == true)
                            {
                                await InsertarLineaRecepcion(respuestaPedidos);
                            }

                        }
                        else
                        {
                            await InsertarLineaRecepcion(respuestaPedidos);
                        }

                    }
                    else
                    {
                        mostrarMensaje("ERROR: No se ha encontrado la linea del pedido.", Color.Red);
                    }

                }
                else
                {
                    mostrarMensaje("ERROR: " + respuestaPedidos.Message, Color.Red);
                }

            }
        }


        /// <summary>
        /// Builds one reception record. Description, IDPedido and IDLineaPedido come from the
        /// freshly fetched server line, while IDArticulo and NPedido come from the cached
        /// selection.
        /// </summary>
        private async Task InsertarLineaRecepcion(ResponsePedidoLinea respuestaPedidos)
        {
            string IDArticulo = "";

            IDArticulo = viewModel.pedidoLineaSeleccionado.IDArticulo;

            PedidoCompraRecepcion oPedidoCompraRecepcion = new PedidoCompraRecepcion();
            oPedidoCompraRecepcion.IDAlmacen = IDAlmacen;
            oPedidoCompraRecepcion.IDArticulo = IDArticulo;
            oPedidoCompraRecepcion.DescArticulo = respuestaPedidos.InfoLinea[0].DescArticulo;
            // The numeric value is converted through its string form.
            oPedidoCompraRecepcion.Cantidad = Convert.ToDouble(ntxtCantidad.Value.ToString());
            oPedidoCompraRecepcion.FechaAlbaran = FechaAlbaran;
            oPedidoCompraRecepcion.NAlbaran = NAlbaran;
            oPedidoCompraRecepcion.IDPedido = respuestaPedidos.InfoLinea[0].IDPedido;
            oPedidoCompraRecepcion.NPedido = viewModel.pedidoLineaSeleccionado.NPedido;
            oPedidoCompraRecepcion.IDLineaPedido = respuestaPedidos.InfoLinea[0].IDLineaPedido;
            // Defaults to false and becomes true below only when the lot zone is visible.
            oPedidoCompraRecepcion.GestionStockPorLotes = false;

            if (zonaLotes.IsVisible == true)
            {
                oPedidoCompraRecepcion.GestionStockPorLotes = true;
                oPedidoCompraRecepcion.Lote = txtLote.Text;
                // The earlier validation has already ensured SelectedValue is non-null and
                // non-empty when the zone is visible.
                oPedidoCompraRecepcion.IDUbicacion = cmbUbicacion.SelectedValue.ToString();
                // NullableDate allows the expiry date to be sent as null.
                oPedidoCompraRecepcion.FechaCaducidad = datFechaCaducidad.NullableDate;

            }

            if (bGestionPorMatricula == true)
            {
                // The raw entry text is normalised here at submit time, independently of any
                // earlier scan lookup.
                oPedidoCompraRecepcion.Matricula = Utils.GetMatriculaLimpia(txtMatricula.Text);
            }

            // The service takes a list, so the single record is wrapped in one.
            List<PedidoCompraRecepcion> lPedidoLineaRecepcion = new List<PedidoCompraRecepcion>();
            lPedidoLineaRecepcion.Add(oPedidoCompraRecepcion);

            ComprasService oComprasService = new ComprasService();
            ResponseRecepcionPedidoCompra respuestaDatosRecepcionPedidoCompra = await oComprasService.SetLineaPedidoRecepcion(lPedidoLineaRecepcion);

            if (respuestaDatosRecepcionPedidoCompra.IsSuccess)
            {
                // On success the page closes; on failure it stays open with its inputs kept so the
                // user can retry.
                await Navigation.PopAsync();

            }
            else
            {
                // Mostrar Error
                mostrarMensaje("ERROR: " + respuestaDatosRecepcionPedidoCompra.Message, Color.Red);
            }
        }

        private async void cmbUbicacion_SelectionChanged(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {

            // The one-tick delay lets the selection change finish before focus moves.
            await Task.Delay(1);
            if (string.IsNullOrEmpty(txtLote.Text))
            {
                // Si no ha habido entrada desde la pistola, el focus lo ponemos en el lote.
                txtLote.Focus();
            }
        }

        private void txtLote_TextChanged(object sender, TextChangedEventArgs e)
        {
            string letra = "";

            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                if (e.NewTextValue.Length > 2)
                {

                    letra = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1);
                }
            }
        }

        private void txtLote_Completed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Leaves the page without validating or sending anything.
        /// </summary>
        private async void btnCancelar_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }

        /// <summary>
        /// This is fire-and-forget. The banner fades over 4000 ms and then collapses to zero
        /// height, unless a newer message has cancelled the fade and taken the banner over.
        /// </summary>
        private async void mostrarMensaje(string sMensaje, Color color)
        {
            // Setting opacity back to 1 and height back to 100 re-expands a banner that an earlier
            // message collapsed.
            lblMensaje.BackgroundColor = color;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 100;
            lblMensaje.Text = sMensaje;
            // FadeTo returns true when the animation was cancelled, so in that case the height is
            // left to the newer message.
            if (!await lblMensaje.FadeTo(0, 4000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }

        /// <summary>
        /// Pressing Enter, or a scanner that ends its input with Enter, triggers the matricula
        /// lookup.
        /// </summary>
        private void txtMatricula_Completed(object sender, EventArgs e)
        {
            realizarBusquedaMatricula();
        }

        private async void realizarBusquedaMatricula()
        {
            // Null text is treated as empty, and CR-LF pairs are stripped before validation.
            string matricula = (txtMatricula.Text ?? string.Empty).Replace("\r\n", "");

            if(Utils.GetEsLeidaMatricula(matricula) == false)
            {
                mostrarMensaje("El código leido no es una matricula.", Color.Red);
                txtMatricula.Text = string.Empty;
                await Task.Delay(1);
                txtMatricula.Focus();
                return;
            }

            matricula = Utils.GetMatriculaLimpia(matricula);

            using (new HUD("Buscando Matricula, espere por favor..."))
            {
                StocksService oStocksService = new StocksService();

                // Stock is looked up for the cleaned matricula in the page's warehouse.
                ResponseArticulo respuestaStockArticuloMatricula = await oStocksService.GetInfoStockMatricula(matricula, IDAlmacen);


                if (respuestaStockArticuloMatricula.IsSuccess)
                {
                    //Actualizar las cantidades disponibles en la linea
                    ntxtCantidad.Value = respuestaStockArticuloMatricula.StockArticulo[0].StockFisico;

                    await Task.Delay(1);
                    // Focus moves to the location combo, the next field in the scanning sequence.
                    cmbUbicacion.Focus();



                }
            }

        }


    }
}
