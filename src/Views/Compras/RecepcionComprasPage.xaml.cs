/*
 * Drives receiving of purchase orders on a terminal. The user picks a warehouse, then a supplier,
 * then an order, and the order's pending lines fill a list; tapping a line opens a per-line
 * receiving page. A selection change clears the form and the lists below it before loading the
 * next level from ComprasService or StocksService, which keeps the warehouse, supplier, order and
 * lines cascade consistent. All data sits in one RecepcionCompraViewModel, created in the
 * constructor and shared by every handler. Received lines are submitted together, and leaving the
 * page first asks the server for unsubmitted lines and may delete them.
 */
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models.Compras;
using TorvaRen.SYDALOR.ViewModels.Compras;
using Syncfusion.ListView.XForms;
using Syncfusion.SfAutoComplete.XForms;
using Syncfusion.XForms.ComboBox;
using Syncfusion.DataSource.Extensions;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TorvaRen.SYDALOR.Services;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using TorvaRen.SYDALOR.Helpers;
using Microsoft.AppCenter.Crashes;

namespace TorvaRen.SYDALOR.Views.Compras
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecepcionComprasPage : ContentPage
    {
        /// <summary>
        /// Exit flag set by VerificamosSalida and read by btnCerrar_Clicked once that check has
        /// finished; false keeps the page open.
        /// </summary>
        private bool bCerrar = true;
        /// <summary>
        /// Same instance as BindingContext, cached so handlers can reach the collections without
        /// casting each time.
        /// </summary>
        RecepcionCompraViewModel viewModel;
        public RecepcionComprasPage()
        {
            // The page hides the navigation bar and closes through its own btnCerrar button.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // BindingContext must be set before VaciarFormulario and RellenarAlmacenes run,
            // because both write to viewModel.
            BindingContext = new RecepcionCompraViewModel();
            viewModel = (RecepcionCompraViewModel)BindingContext;
            // Starts in the "no records" state until an order's lines are loaded.
            viewModel.SinRegistros = true;
            try
            {
                // Resets the albaran fields and hides the header and lines zones before the
                // warehouses are loaded.
                VaciarFormulario();
                RellenarAlmacenes();               
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Runs again when the page reappears, for example after a pushed line page is popped.
            // It reloads the selected order's pending lines so lines just received drop out of the
            // list.
            if (cmbPedido.SelectedValue != null && cmbPedido.SelectedValue.ToString() != string.Empty)
            {
                await RellenarLineasPedido(cmbPedido.SelectedValue.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the toolbar from scratch, first the view-lines item and then the submit item,
        /// so repeated calls add no duplicates.
        /// </summary>
        private void SetToolBarItems()
        {
            ToolbarItems.Clear();
            ToolbarItems.Add(GetLineasRecepcionToolBarItem());

            ToolbarItems.Add(GetTerminarRecepcionToolBarItem());
        }

		#region Eventos Toolbar
		/// <summary>
		/// Builds the toolbar item that opens the received-lines page, using an icon font glyph
		/// from the MaterialFontFamily resource.
		/// </summary>
		private ToolbarItem GetLineasRecepcionToolBarItem()
        {

            var addItem = new ToolbarItem
            {
                Text = "Lineas Recepcionadas", 
                IconImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Size = 30,
                    Color = Color.White,
                    Glyph = "ﳠ"
                }
            };

            addItem.Clicked += VerLineasRecepcionToolBarItem_Clicked;
            return addItem;
        }

        /// <summary>
        /// Builds the toolbar item that submits all received lines, styled like the view-lines
        /// item.
        /// </summary>
        private ToolbarItem GetTerminarRecepcionToolBarItem()
        {

            var addItem = new ToolbarItem
            {
                Text = "Terminar Recepcion",
                IconImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Size = 30,
                    Color = Color.White,
                    Glyph = "\uF12C"
                }
            };

            addItem.Clicked += TerminarRecepcionToolBarItem_Clicked;
            return addItem;
        }

        /// <summary>
        /// Same confirm-and-submit flow as btnTerminar_Clicked, except the message appears before
        /// the form reset and there is no delay.
        /// </summary>
        private async void TerminarRecepcionToolBarItem_Clicked(object sender, EventArgs e)
        {
            var answer = await Application.Current.MainPage.DisplayAlert("Confirmacion", "¿Desea Tramitar la recepcion de las lineas procesadas?", "SI", "NO");

            if (answer)
            {
                using (var mensaje = new HUD("Tramitando lineas recepcionadas, espere por favor..."))
                {
                    ComprasService service = new ComprasService();
                    ResponseRecepcionPedidoCompra respuestaPedidos = await service.SetTramitarLineasPedidoRecepcion();
                    // On success the whole form is reset, combos included, so the next reception
                    // starts from the first entries; on failure the form is kept so the user can
                    // retry.
                    if (respuestaPedidos.IsSuccess == true)
                    {
                        mostrarMensaje(respuestaPedidos.Message, Color.Green);
                        VaciarFormulario(true);
                    }
                    else
                    {
                        mostrarMensaje(respuestaPedidos.Message, Color.Red);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the page listing received lines that are still waiting to be submitted, the same
        /// page btnVerPendientes_Clicked opens.
        /// </summary>
        private async void VerLineasRecepcionToolBarItem_Clicked(object sender, EventArgs e)
        {
            VerLineasRecepcionadasCompra PageDetalle = new VerLineasRecepcionadasCompra() { Title = "Lineas Pendientes Terminar" };
            await Navigation.PushAsync(PageDetalle);
        }
		#endregion

		#region Eventos Boton
        /// <summary>
        /// VerificamosSalida must be awaited before bCerrar is read, because it sets the flag only
        /// after its server calls and any confirmation dialog.
        /// </summary>
        private async void btnCerrar_Clicked(object sender, EventArgs e)
        {
            await VerificamosSalida();

            if (bCerrar)
                await Navigation.PopAsync();
        }

        /// <summary>
        /// Asks for confirmation, then submits every received line on the server under a HUD that
        /// is disposed once the call returns.
        /// </summary>
        private async void btnTerminar_Clicked(object sender, EventArgs e)
        {
            var answer = await Application.Current.MainPage.DisplayAlert("Confirmacion", "¿Desea Tramitar la recepcion de las lineas procesadas?", "SI", "NO");
            
            if (answer)
            {
                using (var mensaje = new HUD("Tramitando lineas recepcionadas, espere por favor..."))
                {
                    ComprasService service = new ComprasService();
                    ResponseRecepcionPedidoCompra respuestaPedidos = await service.SetTramitarLineasPedidoRecepcion();
                    if (respuestaPedidos.IsSuccess == true)
                    {
                        // A full reset clears the albaran number and date, hides both zones and
                        // moves the combos back to their first entries.
                        VaciarFormulario(true);

                        //Es para dar tiempo a vaciar los lists view antes de mostrar el mensaje
                        await Task.Delay(1);

                        mostrarMensaje(respuestaPedidos.Message, Color.Green);

                    }
                    else
                    {
                        mostrarMensaje(respuestaPedidos.Message, Color.Red);
                    }
                }
            }
            
        }

        /// <summary>
        /// Same navigation as the view-lines toolbar item, started from a button on the page.
        /// </summary>
        private async void btnVerPendientes_Clicked(object sender, EventArgs e)
        {
            VerLineasRecepcionadasCompra PageDetalle = new VerLineasRecepcionadasCompra() { Title="Lineas Pendientes Terminar"};
            await Navigation.PushAsync(PageDetalle);
        }
		#endregion

		#region Eventos ComboBox
		/// <summary>
		/// A warehouse change invalidates everything below it: suppliers are reloaded for the new
		/// warehouse, while orders and lines are emptied until a supplier is chosen.
		/// </summary>
		private async void cmbAlmacenOrigen_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (e.Value != null)
            {
                // A string value here is text rather than an Almacen item, so it is handled as no
                // selection and the dependent lists are emptied.
                if (e.Value.GetType() != typeof(string))
                {
                    var selectItem = (Models.Stocks.Almacen)e.Value;
                    // An empty IDAlmacen is also handled as no selection.
                    if (selectItem.IDAlmacen != string.Empty)
                    {
                        VaciarFormulario();

                        await RellenarProveedores(selectItem.IDAlmacen);
                        // Orders and lines are cleared after the suppliers finish loading, so no
                        // data from the previous warehouse stays visible.
                        viewModel.PedidosCollection.Clear();
                        viewModel.DataGridDatos.Clear();
                    }
                    else
                    {
                        viewModel.ProveedoresCollection.Clear();
                        viewModel.PedidosCollection.Clear();
                        viewModel.DataGridDatos.Clear();
                    }
                }
                else
                {
                    viewModel.ProveedoresCollection.Clear();
                    viewModel.PedidosCollection.Clear();
                    viewModel.DataGridDatos.Clear();
                }
            }
            else
            {
                viewModel.ProveedoresCollection.Clear();
                viewModel.PedidosCollection.Clear();
                viewModel.DataGridDatos.Clear();
            }
        }

        /// <summary>
        /// A supplier change reloads that supplier's orders. A string value, an empty IDProveedor
        /// or a null value clears the form, the orders and the lines.
        /// </summary>
        private async void cmbProveedor_SelectionChanged(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            if (e.Value != null)
            {
                if (e.Value.GetType() != typeof(string))
                {
                    var selectItem = (Proveedor)e.Value;
                    if (selectItem.IDProveedor != string.Empty)
                    {
                        VaciarFormulario();

                        // RellenarPedidos clears PedidosCollection itself, so this branch does not
                        // clear it separately.
                        await RellenarPedidos(selectItem.IDProveedor);

                        //Limpiamos los datagrid por si habia datos de otro Pedido;
                        viewModel.DataGridDatos.Clear();
                    }
                    else
                    {
                        VaciarFormulario();
                        viewModel.PedidosCollection.Clear();
                        viewModel.DataGridDatos.Clear();
                    }
                }
                else
                {
                    VaciarFormulario();
                    viewModel.PedidosCollection.Clear();
                    viewModel.DataGridDatos.Clear();
                }
            }
            else
            {
                VaciarFormulario();
                viewModel.PedidosCollection.Clear();
                viewModel.DataGridDatos.Clear();
            }
        }

        /// <summary>
        /// An order change reloads that order's pending lines. A string or null value clears the
        /// form and the lines, and an IDPedido of 0 leaves them as they are.
        /// </summary>
        private async void cmbPedido_SelectionChanged(object sender, Syncfusion.SfAutoComplete.XForms.SelectionChangedEventArgs e)
        {
            if (e.Value != null)
            {
                if (e.Value.GetType() != typeof(string))
                {
                    var selectItem = (TorvaRen.SYDALOR.Models.Compras.Pedido)e.Value;
                    if (selectItem.IDPedido != 0)
                    {
                        // VaciarFormulario runs first because it hides znaLineas and sets
                        // SinRegistros to true; RellenarLineasPedido then shows the lines zone and
                        // sets SinRegistros from what the call returned.
                        VaciarFormulario();

                        await RellenarLineasPedido(selectItem.IDPedido.ToString());

                        //Si se han recuperado linea, mostramos lo datos de Su Albaran pues a partir de ahora se podra tramitar
                        if (viewModel.DataGridDatos.Count>0)
                            znaDatosSuAlbaran.IsVisible = true;
                    }
                }
                else
                {
                    VaciarFormulario();
                    viewModel.DataGridDatos.Clear();
                }
            }
            else
            {
                VaciarFormulario();
                viewModel.DataGridDatos.Clear();
            }
        }
		#endregion

		#region Eventos ListView
		/// <summary>
		/// Opens the receiving page for a tapped order line and passes it the warehouse, albaran
		/// number and albaran date entered on this page.
		/// </summary>
		private async void listViewArticulos_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Only record rows react, so taps on other ListView item types, such as headers, are
            // ignored.
            if (e.ItemType == Syncfusion.ListView.XForms.ItemType.Record)
            {
                var lineaPedido = (PedidoLinea)e.ItemData;
                if (lineaPedido != null)
                {
                    // A line can only be received against an albaran number; with an empty number
                    // a red message is shown and no page opens.
                    if (txtNAlbaran.Text.Length > 0)
                    {
                        // The detail page gets its own view model built from the tapped line, plus
                        // this page's Navigation so it can navigate itself.
                        RecepcionComprasLineaPage PageDetalle = new RecepcionComprasLineaPage()
                        {
                            BindingContext = new RecepcionCompraViewModel(lineaPedido)
                            {
                                Navigation = Navigation
                            },
                            Title = "Detalles Recepcion",
                            IDAlmacen = cmbAlmacenOrigen.SelectedValue.ToString(),
                            NAlbaran = txtNAlbaran.Text,
                            FechaAlbaran = datFechaAlbaran.Date
                        };

                        await Navigation.PushAsync(PageDetalle);
                    }
                    else
                    {
                        mostrarMensaje("El Nº de Albaran no puede estar vacio.", Color.Red);
                    }
                }
            }
        }
		#endregion

		#region Eventos Entry
        private void txtNAlbaran_TextChanged(object sender, TextChangedEventArgs e)
        {
            string sLetra = "";
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                if (e.NewTextValue.Length > 2)
                {
                    sLetra = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1);
                }
            }
        }

        private void txtNAlbaran_Completed(object sender, EventArgs e)
        {
            
        }
		#endregion

		#region Eventos Label
        /// <summary>
        /// A tap on the label reloads the pending lines of the selected order, the same refresh
        /// OnAppearing performs.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (cmbPedido.SelectedValue != null && cmbPedido.SelectedValue.ToString() != string.Empty)
            {
                await RellenarLineasPedido(cmbPedido.SelectedValue.ToString());
            }
        }
        #endregion

		#region Metodos
        /// <summary>
        /// Clears the albaran header and hides the header and lines zones. With bCompleto it also
        /// moves the three combos back to index 0 after a one-millisecond delay.
        /// </summary>
        private async void VaciarFormulario(bool bCompleto = false)
        {
            if (bCompleto == true)
            {
                //Es para dar tiempo a vaciar los lists view antes de mostrar el mensaje
                await Task.Delay(1);

                //Ponemos el almacen en la primera fila
                cmbAlmacenOrigen.SelectedIndex = 0;
                cmbProveedor.SelectedIndex = 0;
                cmbPedido.SelectedIndex = 0;
            }

            // Clearing the albaran number means a later line tap is refused until a new number is
            // typed.
            txtNAlbaran.Text = string.Empty;
            datFechaAlbaran.NullableDate = null;

            // The grid is treated as empty until RellenarLineasPedido finds lines.
            viewModel.SinRegistros = true;
            znaDatosSuAlbaran.IsVisible = false;
            znaLineas.IsVisible = false;
        }

        private void btnCancelar_Clicked(object sender, EventArgs e)
        {
            VaciarFormulario();
        }

        /// <summary>
        /// Decides whether the page may close and leaves the answer in bCerrar. Closing is allowed
        /// when the server reports no received lines waiting, or when the user agrees to delete
        /// them and the delete succeeds.
        /// </summary>
        private async Task VerificamosSalida()
        {
            // Set to false first, so the early return on a failed check leaves the page open.
            bCerrar = false;
            bool bTieneRegistros = false;


            //Verificamos que no hay lineas sin tramitar
            ComprasService comprasService = new ComprasService();
            using (var mensaje = new HUD("Verificando, espere por favor..."))
            {
                // This checks pending lines on the server, not in the local grid, so lines
                // recorded for other orders in this session are counted too. If the call fails,
                // the error is shown and the page stays open.
                ResponseRecepcionPedidoCompra respuestaPedidos = await comprasService.GetLineasRecepcionadasCompraTerminal();
                if (respuestaPedidos.IsSuccess == true)
                {
                    // A null or empty Registros list counts as nothing pending, and the page
                    // closes without a prompt.
                    if (respuestaPedidos.Registros != null && respuestaPedidos.Registros.Count > 0)
                    {
                        bTieneRegistros = true;
                    }
                }
                else
                {
                    mostrarMensaje(respuestaPedidos.Message, Color.Red);
                    return;
                }
            }

            if (bTieneRegistros == true)
            {
                // Answering SI both closes the page and deletes every received line that has not
                // been submitted. If the delete fails, the error is shown and the page stays open.
                bCerrar = await Application.Current.MainPage.DisplayAlert("Confirmacion", "Hay lineas sin Tramitar. ¿Desea Salir y eliminar las lineas recepcionadas sin tramitar?", "SI", "NO");
                
                if (bCerrar)
                {
                    //Eliminamos las lineas sin tramitar
                    ResponseRecepcionPedidoCompra respuestaEliminar = await comprasService.SetEliminarLineasRecepcionTerminal(0);
                    // On a failed delete the message is shown and bCerrar is reset to false, so
                    // btnCerrar_Clicked does not pop the page.
                    if (respuestaEliminar.IsSuccess == false)
                    {
                        mostrarMensaje(respuestaEliminar.Message, Color.Red);
                        bCerrar = false;
                    }
                }
            }
            else
            {
                // Nothing is pending, so the page closes without a prompt.
                bCerrar = true;
            }
        }
        #endregion

        #region Rellenar
        /// <summary>
        /// Loads the warehouse list under a HUD and selects the first warehouse, which is what
        /// starts the cascade through cmbAlmacenOrigen_SelectionChanged.
        /// </summary>
        private async void RellenarAlmacenes()
        {
            using (var mensaje = new HUD("Cargando Almacenes, espere por favor..."))
            {
                // Suppliers and orders are emptied as well, because they depend on a warehouse
                // that is about to change.
                viewModel.AlmacenesOrigenCollection.Clear();
                viewModel.ProveedoresCollection.Clear();
                viewModel.PedidosCollection.Clear();

                StocksService almacenService = new StocksService();

                ResponseAlmacen responseAlmacenes = await almacenService.GetAlmacenes(String.Empty, true);

                if (responseAlmacenes.IsSuccess == true)
                {
                    if (responseAlmacenes.Almacenes != null)
                    {
                        var almacenes = responseAlmacenes.Almacenes.ToObservableCollection();
                        // Warehouses are shown ordered by description, so index 0 below is the
                        // first one alphabetically.
                        viewModel.AlmacenesOrigenCollection = almacenes.OrderBy(x => x.DescAlmacen).ToObservableCollection();
                        // Only reached when the list is not null; a failed call shows a red
                        // message and selects nothing.
                        cmbAlmacenOrigen.SelectedIndex = 0;
                    }
                }
                else
                {
                    mostrarMensaje(responseAlmacenes.Message, Color.Red);
                }
            }
        }

        /// <summary>
        /// Loads the given supplier's orders into PedidosCollection. The collection is cleared
        /// first, so a failed call or a null list leaves it empty instead of holding the last
        /// supplier's orders.
        /// </summary>
        private async Task RellenarPedidos(string sCodProveedor)
        {
            using (var mensaje = new HUD("Cargando Pedidos, espere por favor..."))
            {
                viewModel.PedidosCollection.Clear();

                ComprasService service = new ComprasService();

                ResponsePedido respuestaPedidos = await service.GetPedidosProveedor(sCodProveedor);

                if (respuestaPedidos.IsSuccess == true)
                {
                    if (respuestaPedidos.Pedidos != null)
                    {
                        var Pedidos = respuestaPedidos.Pedidos.ToObservableCollection();
                        // Orders are shown sorted by NPedido.
                        viewModel.PedidosCollection = Pedidos.OrderBy(x => x.NPedido).ToObservableCollection();
                    }
                }
                else
                {
                    mostrarMensaje(respuestaPedidos.Message, Color.Red);
                }
            }
        }

        /// <summary>
        /// Loads the suppliers for the given warehouse, cleared first like the orders, and shows a
        /// red message if the call fails.
        /// </summary>
        private async Task RellenarProveedores(string sCodAlmacen)
        {
            using (var mensaje = new HUD("Cargando Proveedores, espere por favor..."))
            {
                viewModel.ProveedoresCollection.Clear();

                ComprasService service = new ComprasService();

                ResponseProveedor respuestaProveedor = await service.GetProveedores(sCodAlmacen);
                if (respuestaProveedor.IsSuccess == true)
                {
                    if (respuestaProveedor.Proveedores != null)
                    {
                        var Proveedores = respuestaProveedor.Proveedores.ToObservableCollection();
                        // Suppliers are shown sorted by description.
                        viewModel.ProveedoresCollection = Proveedores.OrderBy(x => x.DescProveedor).ToObservableCollection();
                    }
                }
                else
                {
                    mostrarMensaje(respuestaProveedor.Message, Color.Red);
                }
            }
        }

        /// <summary>
        /// Loads the order's lines still pending receipt into DataGridDatos, sorted by article
        /// description. SinRegistros is false only when at least one line came back; an empty list,
        /// a null list or a failed call all leave it true.
        /// </summary>
        private async Task RellenarLineasPedido(string sIDPedido)
        {
            using (var mensaje = new HUD("Cargando Articulos del Pedido, espere por favor..."))
            {
                viewModel.DataGridDatos.Clear();
                // The lines zone is shown before the call, so an order with no pending lines
                // displays the empty state instead of a hidden zone.
                znaLineas.IsVisible = true;

                ComprasService service = new ComprasService();

                ResponsePedidoLinea respuestaPedidos = await service.GetArticulosPendientesPedido(sIDPedido);

                if (respuestaPedidos.IsSuccess == true)
                {
                    if (respuestaPedidos.InfoLinea != null)
                    {
                        // For example, 3 returned lines set SinRegistros to false, while 0 lines
                        // set it to true.
                        if (respuestaPedidos.InfoLinea.Count > 0)
                        {
                            var lineas = respuestaPedidos.InfoLinea.ToObservableCollection();
                            viewModel.DataGridDatos = lineas.OrderBy(x => x.DescArticulo).ToObservableCollection();
                            viewModel.SinRegistros = false;
                        }
                        else
                        {
                            viewModel.SinRegistros = true;
                        }
                    }
                    else
                    {
                        viewModel.SinRegistros = true;
                    }
                }
                else
                {
                    viewModel.SinRegistros = true;
                }
            }
        }
        #endregion

        /// <summary>
        /// Shows a message in the lblMensaje banner, using the given background color with white
        /// text.
        /// </summary>
        private async void mostrarMensaje(string sMensaje, Color color)
        {

            lblMensaje.BackgroundColor = color;
            lblMensaje.TextColor = Color.White;

            // Opacity and height are restored on every call, so a new message becomes visible even
            // if an earlier fade had hidden or collapsed the banner.
            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 100;

            lblMensaje.Text = sMensaje;

            // The banner fades out over 2000 ms. Its height is then collapsed so it stops taking
            // space in grid row 0, unless a newer message cancelled the fade.
            if (!await lblMensaje.FadeTo(0, 2000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }
    }
}
