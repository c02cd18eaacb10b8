using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.XForms.Border;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.Buttons;
using Syncfusion.DataSource.Extensions;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using TorvaRen.SYDALOR.ViewModels.Stocks;
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.Models.Stocks;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TransferenciaAlmacenesPage : ContentPage
    {
        //VARIABLES. 
        //      bArticuloPorLotes guarda si el articulo escaneado maneja lotes o no, para mostrar el campo lote o no.
        //      bArticuloPorNSerie guarda si el articulo escaneado maneja nº serie o no, para casi lo mismo que el de lotes.
        //      sGestionPorMatricula guarda si la gestión es por matricula o por articulo.
        //      viewModel guarda las colecciones que se muestran en la pantalla.

        private bool bArticuloPorLotes;
        private bool bArticuloPorNSerie;
        private string sGestionPorMatricula;
        private TransferenciaAlmacenesViewModel viewModel;

        //PAGINA.

        public TransferenciaAlmacenesPage()
        {
            InitializeComponent();
            this.BindingContext = new TransferenciaAlmacenesViewModel(); //Instanciamos el viewModel.
            viewModel = (TransferenciaAlmacenesViewModel)BindingContext;
            // "IBGXM" is the global parameter that chooses plate mode ("1") or item mode. A null
            // or empty value is treated as "0", so every later comparison sees exactly "0" or "1".
            sGestionPorMatricula = Utils.GetValorParametroGlobal("IBGXM"); //Miramos si la gestión es por matricula o por articulo, de ahí que pintemos unas cosas u otras.
            if (sGestionPorMatricula == null || sGestionPorMatricula == string.Empty )
            {
                sGestionPorMatricula = "0";
            }
        }

        //EVENTOS DE LA PAGINA.

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                // ResetearValores runs on every appearance, so returning to this page always
                // discards a half-entered transfer.
                ResetearValores(); //Ponemos los valores a su estado inicial.
                await RellenarAlmacenes(); //Rellenar todos los almacenes.
                // Clearing SelectedValue after the collections are replaced and the UI loop has
                // run leaves both warehouse combos with no selection.
                await Task.Delay(1);
                cmbAlmacenOrigen.SelectedValue = string.Empty;
                cmbAlmacenDestino.SelectedValue = string.Empty;
                
                if (sGestionPorMatricula == "1")
                {
                    txtMatricula.Focus(); //Si es gestion por matricula nos ponemos en el campo de entrada de matricula.
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                mostrarMensaje("ERROR: " + ex.Message, Color.Red);
            }
        }

        //Seleccion en  cmbAlmacenOrigen.
        private void cmbAlmacenOrigen_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
        }

        //Seleccion en  cmbAlmacenDestino.
        private async void cmbAlmacenDestino_SelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            Almacen itemSeleccionado = (Almacen)e.Value;
            // Empty IDs are skipped, so clearing the combo in OnAppearing does not trigger a
            // location load or a focus change.
            if (itemSeleccionado.IDAlmacen != string.Empty)
            {
                await Task.Delay(1);
                if (sGestionPorMatricula == "1")
                {
                    // In plate mode, picking the destination warehouse loads its locations for the
                    // destination location combo. In item mode that load happens after the item
                    // lookup.
                    await RellenarUbicaciones(itemSeleccionado.IDAlmacen, false, string.Empty, string.Empty); //metodo que rellenara las ubicaciones de dicho almacen.
                }
                else
                {
                    txtCodBarras.Focus(); //Nos ponemos en el txtCodBarras, campo de entrada del articulo.
                }

            
            }
        }

        //Cuando termina de leer un articulo nos vamos a realizarBusqueda.
        private void txtCodBarras_Completed(object sender, System.EventArgs e)
        {
            realizarBusqueda();
        }

        //Cuando termina de leer una matricula nos vamos a realizarBusquedaMatricula.
        private void txtMatricula_Completed(object sender, System.EventArgs e)
        {
            realizarBusquedaMatricula();
        }

        //Evento que salta al cambiar el texto del txtCodBarras.
        private void txtCodBarras_TextChanged(object sender, TextChangedEventArgs e)
        {
            string txt = "";
            // The last character is only examined for texts longer than 2 characters, so a one or
            // two character entry ending in a newline never triggers a lookup from here.
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                if (e.NewTextValue.Length > 2)
                {
                    txt = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1); //Sacamos el ultimo caracter del texto.
                }
            }
            // A trailing "\n" means the scanner sent its Enter as text. This path and the
            // Completed event can both start a lookup for the same scan.
            if (txt == "\n") // Si es un enter, se pulso el enter, eso significa que acabo de leer el codigo de barras, asi que realizamos la busqueda.
            {
                realizarBusqueda();
            }
        }

        //Evento que salta al cambiar el texto del txtMatricula.
        private void txtMatricula_TextChanged(object sender, TextChangedEventArgs e)
        {
            string txt = "";
            if (!string.IsNullOrEmpty(e.NewTextValue))
            {
                if (e.NewTextValue.Length > 2)
                {
                    txt = e.NewTextValue.Substring(e.NewTextValue.Length - 1, 1); //Sacamos el ultimo caracter del texto.
                }
            }
            // Same newline detection as txtCodBarras_TextChanged, but it starts the licence plate
            // lookup instead.
            if (txt == "\n") // Si es un enter, se pulso el enter, eso significa que acabo de leer la matricula, asi que realizamos la busqueda.
            {
                realizarBusquedaMatricula();
            }
        }

        //Cuando se pulsa next en la cantidad nos podemos ir a unos de estos dos sitios.
        private async void ntxtCantidad_Completed(object sender, EventArgs e)
        {
            if (bArticuloPorLotes) //Si maneja lotes, nos podemos en el campo entrada del lote.
            {
              await Task.Delay(1);
              txtLote.Focus();
            }
            else if (bArticuloPorNSerie) //Si maneja nº serie, nos podemos en el campo entrada del nº serie.
            {
              await Task.Delay(1);
              txtNSerie.Focus();
            }
        }

        //Cuando se termina el lote, rellenamos las ubicaciones de origen con dicho lote y ponemos la que le corresponde.
        private async void txtLote_Completed(object sender, EventArgs e)
        {
            if (txtLote.Text != string.Empty)
            {
                // Origin locations are filtered by the item code taken out of txtCodBarras, as
                // realizarBusqueda does.
                await RellenarUbicaciones(cmbAlmacenOrigen.SelectedValue.ToString(), true, await Utils.GetTrozoCodigoBarras(txtCodBarras.Text, "01"), txtLote.Text); //rellenar ubicaciones con el articulo - lote.
                if (viewModel.UbicacionesOrigenCollection.Count == 0)
                {
                    mostrarMensaje("No existen ubicaciones en el almacen de origen para el lote especificado.", Color.Red);
                }
                else
                {
                    // A count of exactly 2 is treated as a single real location at index 1, so it
                    // is preselected. Any other count leaves the choice to the user.
                    if (viewModel.UbicacionesOrigenCollection.Count == 2)
                    {
                        cmbUbicacion.SelectedIndex = 1; //Ponemos la ubicacion.
                    }
                    btnAceptar.IsEnabled = true;
                }
            }
        }

        //Cuando se termina el numero de serie, comprobamos si existe en el almacen de origen y si sí es que sí metemos este numero de serie en el datagrid y lo marcamos como correcto para poder escanear el siguiente nº serie o hacer la transferencia.
        private async void txtNSerie_Completed(object sender, EventArgs e)
        {
            if (txtNSerie.Text != string.Empty)
            {
                bool bError = false;
                // The empty check only runs when SelectedValue is not null, so ToString is never
                // called on null.
                if (cmbAlmacenOrigen.SelectedValue == null)
                {
                    mostrarMensaje("El Almacen de Origen no puede estar vacio.", Color.Red); 
                    bError = true;
                }
                else if (cmbAlmacenOrigen.SelectedValue.ToString() == string.Empty)
                {
                    mostrarMensaje("El Almacen de Origen no puede estar vacio.", Color.Red);
                    bError = true;
                }
                if (txtCodBarras.Text == string.Empty)
                {
                    mostrarMensaje("El Articulo no puede estar vacio.", Color.Red);
                    bError = true;
                }
                if (!bError)
                {
                    using (new HUD("Consultando Nº de Serie, espere por favor..."))
                    {
                        StocksService StocksService = new StocksService();
                        Response response = await StocksService.GetExisteNSerieAlmacen(await Utils.GetTrozoCodigoBarras(txtCodBarras.Text, "01"), cmbAlmacenOrigen.SelectedValue.ToString(), txtNSerie.Text);
                        if (response.IsSuccess)
                        {
                            // The serial number is stored in the Lote property because the grid
                            // column is mapped to Lote. Duplicates are not filtered here, so
                            // scanning the same number twice adds two rows that count toward the
                            // quantity.
                            viewModel.DataGridNSerieLeidos.Add(new ArticuloStock() { Lote = txtNSerie.Text }); //Metemos el nº serie en el datagrid y lo marcamos como correcto.
                            txtNSerie.Text = string.Empty;
                            // Accept is enabled after the first valid serial. The serial count
                            // against quantity is enforced later, in
                            // ValidarInformacionTransferencia.
                            btnAceptar.IsEnabled = true;
                            mostrarMensaje("Numero de serie correcto.", Color.Green);
                            await Task.Delay(1);
                            txtNSerie.Focus();
                        }
                        else
                        {
                            // On failure the bad serial is cleared but focus is not moved back,
                            // unlike on success.
                            mostrarMensaje("El Numero de serie no existe en el almacen de Origen.", Color.Red); //No existe, lanzamos un error.
                            txtNSerie.Text = string.Empty;
                        }
                    }
                }
            }
        }

        //Metodos internos de la pantalla.

        //Metodo usado sobretodo desde la pistola zubu y zebra que realiza la busqueda del articulo y pinta la linea si todo va bien.
        private async void realizarBusqueda()
        {
            bArticuloPorLotes = false;
            bArticuloPorNSerie = false;
            // Warehouses are validated before the item is looked up, because the lot branch below
            // needs both selected values to load locations.
            if (ValidarInformacionTransferencia(false))
            {
                try
                {
                    string sTxtCodBarras = txtCodBarras.Text;
                    // Only CRLF pairs are removed, so a lone "\n" left by the scanner stays in the
                    // text passed to GetTrozoCodigoBarras.
                    sTxtCodBarras = sTxtCodBarras.Replace("\r\n", string.Empty);
                    // "01" and "10" are the segment keys passed to GetTrozoCodigoBarras, for the
                    // item code and the lot respectively.
                    string sCodArticulo = await Utils.GetTrozoCodigoBarras(sTxtCodBarras, "01"); //Sacamos el trozo del codigo del articulo.

                    using (new HUD("Obteniendo información, espere por favor..."))
                    {
                        StocksService StocksService = new StocksService();
                        ResponseArticulo response = await StocksService.GetInfoArticulo(sCodArticulo, true, string.Empty); //Miramos datos del articulo.
                        if (response.IsSuccess)
                        {
                            // Only the first element of InfoArticulo is used. An empty list throws
                            // here and is caught below as a generic error.
                            lblDescArticulo.Text = response.InfoArticulo[0].IDArticulo + " - " + response.InfoArticulo[0].DescArticulo; //Mostraremos la decripcion del articulo.
                            //Miramos si el articulo manjeja lotes o nº serie para ver que elementos del pantallas mostraremos, que se vea que zona escribir.
                            if (response.InfoArticulo[0].GestionStockPorLotes == true)
                            {
                                bArticuloPorLotes = true;
                                bArticuloPorNSerie = false;
                                // Destination locations are loaded for the whole target warehouse,
                                // with no item or lot filter, before the lot is known.
                                await RellenarUbicaciones(cmbAlmacenDestino.SelectedValue.ToString(), false, string.Empty, string.Empty);
                                string sLoteArticulo = await Utils.GetTrozoCodigoBarras(sTxtCodBarras, "10"); //sacamos el lote, si nos viene del codigo de barras ponemos el lote.
                                // When the barcode carries no lot, the lot area is still shown and
                                // the user types it. txtLote_Completed then loads the origin
                                // locations.
                                if (sLoteArticulo != string.Empty)
                                {
                                    txtLote.Text = sLoteArticulo;
                                    await RellenarUbicaciones(cmbAlmacenOrigen.SelectedValue.ToString(), true, sCodArticulo, sLoteArticulo); //rellenar ubicaciones con el articulo - lote.
                                    if (viewModel.UbicacionesOrigenCollection.Count == 0)
                                    {
                                        mostrarMensaje("No existen ubicaciones en el almacen de origen para el lote especificado.", Color.Red);
                                    }
                                    else
                                    {
                                        // Same rule as the lot entry: with exactly two entries,
                                        // index 1 is taken as the only location for this lot and
                                        // is selected automatically.
                                        if (viewModel.UbicacionesOrigenCollection.Count == 2)
                                        {
                                            cmbUbicacion.SelectedIndex = 1; //Ponemos la ubicacion.
                                        }
                                    }
                                }
                                zonaLotes.IsVisible = true;
                                zonaNSerie.IsVisible = false;
                                txtNSerie.Text = string.Empty;
                            }
                            else if (response.InfoArticulo[0].GestionStockPorNSerie == true)
                            {
                                bArticuloPorNSerie = true;
                                zonaNSerie.IsVisible = true;
                                bArticuloPorLotes = false;
                                zonaLotes.IsVisible = false;
                                txtLote.Text = string.Empty;
                                viewModel.DataGridNSerieLeidos.Clear();
                            }
                            else
                            {
                                bArticuloPorLotes = false;
                                zonaLotes.IsVisible = false;
                                txtLote.Text = string.Empty;
                                // A plain item needs no locations or serials, so the leftovers
                                // from a previous lot or serial item are cleared and Accept is
                                // enabled straight away.
                                viewModel.UbicacionesOrigenCollection.Clear();
                                viewModel.UbicacionesDestinoCollection.Clear();
                                bArticuloPorNSerie = false;
                                zonaNSerie.IsVisible = false;
                                txtNSerie.Text = string.Empty;
                                viewModel.DataGridNSerieLeidos.Clear();
                                btnAceptar.IsEnabled = true;
                            }
                            lblDescArticulo.IsVisible = true;
                            ntxtCantidad.Value = 0;
                            // The one-millisecond delay yields to the UI loop before Focus, so the
                            // focus change is applied after the layout updates above.
                            await Task.Delay(1);

                            ntxtCantidad.Focus();

                        }
                        else
                        {
                             //Si el articulo no existe, vaciamos y mostramos el error.
                            txtCodBarras.Text = string.Empty;
                            ntxtCantidad.Value = 0;
                            lblDescArticulo.Text = string.Empty;
                            lblDescArticulo.IsVisible = false;
                            bArticuloPorLotes = false;
                            bArticuloPorNSerie = false;
                            zonaLotes.IsVisible = false;
                            zonaNSerie.IsVisible = false;
                            txtLote.Text = string.Empty;
                            txtNSerie.Text = string.Empty;
                            btnAceptar.IsEnabled = false;
                            viewModel.UbicacionesOrigenCollection.Clear();
                            viewModel.UbicacionesDestinoCollection.Clear();
                            viewModel.DataGridNSerieLeidos.Clear();
                            mostrarMensaje(response.Message, Color.Red);
                            await Task.Delay(1);
                            // Focus goes back to the item entry so the next scan replaces the
                            // rejected one.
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

        //Metodo usado sobretodo desde la pistola zubu y zebra que realiza la busqueda de matricula y pinta la linea si todo va bien.
        private async void realizarBusquedaMatricula()
        {
            bArticuloPorLotes = false;
            bArticuloPorNSerie = false;
            try
            {
                string sTxtMatricula = txtMatricula.Text;
                sTxtMatricula = sTxtMatricula.Replace("\r\n", string.Empty);

                // A code that is not recognised as a plate is rejected before any server call, and
                // the field is cleared for a rescan.
                if (!Utils.GetEsLeidaMatricula(sTxtMatricula))
                {
                    mostrarMensaje("El código leido no es una matricula.", Color.Red);
                    txtMatricula.Text = string.Empty;
                    await Task.Delay(1);
                    txtMatricula.Focus();
                    return;
                }
                // The plate is normalised here, and btnAceptar_Clicked normalises it again from
                // the raw text when it sends the transfer.
                sTxtMatricula = Utils.GetMatriculaLimpia(sTxtMatricula);

                using (new HUD("Obteniendo información, espere por favor..."))
                {
                    StocksService StocksService = new StocksService();
                    ResponseArticulo response = await StocksService.GetInfoStockMatricula(sTxtMatricula, string.Empty); //Miramos datos del articulo por la matricula.
                    if (response.IsSuccess)
                    {
                        //Mostramos de una vez los desplegables y el articulo, son necesarios para la logica para un articulo por matricula.
                        inpAlmOrigen.IsVisible = true;
                        inpAlmDestino.IsVisible = true;
                        lblDescArticulo.Text = response.StockArticulo[0].IDArticulo + " - " + response.StockArticulo[0].DescArticulo; //Mostraremos la decripcion del articulo.
                        // The origin warehouse comes from the plate stock and the origin combo is
                        // disabled in this mode. The user only picks the destination.
                        cmbAlmacenOrigen.SelectedValue = response.StockArticulo[0].IDAlmacen; //Ponemos el almacen de origen.
                        //Miramos si el articulo manjeja lotes o nº serie para ver que elementos del pantallas mostraremos, que se vea que zona escribir.
                        if (response.StockArticulo[0].GestionStockPorLotes == true)
                        {
                            bArticuloPorLotes = true;
                            bArticuloPorNSerie = false;
                          
                            string sLoteArticulo = response.StockArticulo[0].Lote; //sacamos el lote, si nos viene del codigo de barras ponemos el lote.
                            if (sLoteArticulo != string.Empty)
                            {
                                txtLote.Text = sLoteArticulo;
                                // Origin locations are looked up with the warehouse and item from
                                // the plate response, not from the combos.
                                await RellenarUbicaciones(response.StockArticulo[0].IDAlmacen, true, response.StockArticulo[0].IDArticulo, sLoteArticulo); //rellenar ubicaciones con el articulo - lote.
                                if (viewModel.UbicacionesOrigenCollection.Count == 0)
                                {
                                    mostrarMensaje("No existen ubicaciones en el almacen de origen para el lote especificado.", Color.Red);
                                }
                                else
                                {
                                    // With exactly two entries index 1 is selected. Otherwise the
                                    // location returned with the licence plate stock is applied,
                                    // which only takes effect if that ID exists in the loaded
                                    // collection.
                                    if (viewModel.UbicacionesOrigenCollection.Count == 2)
                                    {
                                        cmbUbicacion.SelectedIndex = 1; //Ponemos la ubicacion.
                                    }
                                    else
                                    {
                                        cmbUbicacion.SelectedValue = response.StockArticulo[0].Ubicacion;
                                    }
                                }
                            }
                            zonaLotes.IsVisible = true;
                            zonaNSerie.IsVisible = false;
                            txtNSerie.Text = string.Empty;
                        }
                        else if (response.StockArticulo[0].GestionStockPorNSerie == true)
                        {
                            bArticuloPorNSerie = true;
                            zonaNSerie.IsVisible = true;
                            bArticuloPorLotes = false;
                            zonaLotes.IsVisible = false;
                            txtLote.Text = string.Empty;
                        }
                        else
                        {
                            bArticuloPorLotes = false;
                            zonaLotes.IsVisible = false;
                            txtLote.Text = string.Empty;
                            viewModel.UbicacionesOrigenCollection.Clear();
                            viewModel.UbicacionesDestinoCollection.Clear();
                            bArticuloPorNSerie = false;
                            zonaNSerie.IsVisible = false;
                            txtNSerie.Text = string.Empty;
                            viewModel.DataGridNSerieLeidos.Clear();
                            btnAceptar.IsEnabled = true;
                        }
                        lblDescArticulo.IsVisible = true;
                        ntxtCantidad.Value = 0;
                        // Accept is enabled for every successful plate lookup, including lot and
                        // serial items that have not yet been completed.
                        // ValidarInformacionTransferencia still checks them on submit.
                        btnAceptar.IsEnabled = true;
                        await Task.Delay(1);

                        // In plate mode the quantity box is not focused. The focus stays where the
                        // plate scan left it.
                        if (sGestionPorMatricula == "0")
                        {
                            ntxtCantidad.Focus();
                        }

                    }
                    else
                    {
                        //Si el articulo no existe, vaciamos y mostramos el error.
                        txtCodBarras.Text = string.Empty;
                        txtMatricula.Text = string.Empty;
                        ntxtCantidad.Value = 0;
                        lblDescArticulo.Text = string.Empty;
                        lblDescArticulo.IsVisible = false;
                        bArticuloPorLotes = false;
                        bArticuloPorNSerie = false;
                        zonaLotes.IsVisible = false;
                        zonaNSerie.IsVisible = false;
                        txtLote.Text = string.Empty;
                        txtNSerie.Text = string.Empty;
                        btnAceptar.IsEnabled = false;
                        viewModel.UbicacionesOrigenCollection.Clear();
                        viewModel.UbicacionesDestinoCollection.Clear();
                        viewModel.DataGridNSerieLeidos.Clear();
                        mostrarMensaje(response.Message, Color.Red);
                        await Task.Delay(1);
                        // On a failed plate lookup, focus goes back to whichever entry is visible
                        // in the current mode.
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

        //Metodo para comprobar que todos las entradas anteriores están rellenadas antes de hacer una transferencia, bCompleta si es true comprueba todo, si es falso solo los almacen y las ubicaciones si es que es con lotes.
        private bool ValidarInformacionTransferencia(bool bCompleta)
        {
            if (cmbAlmacenOrigen.SelectedValue == null)
            {
                mostrarMensaje("El Almacen de Origen no puede estar vacio.", Color.Red);
                return false;
            }
            if (cmbAlmacenOrigen.SelectedValue.ToString() == string.Empty)
            {
                mostrarMensaje("El Almacen de Origen no puede estar vacio.", Color.Red);
                return false;
            }
            if (cmbAlmacenDestino.SelectedValue == null)
            {
                mostrarMensaje("El Almacen de Destino no puede estar vacio.", Color.Red);
                return false;
            }
            if (cmbAlmacenDestino.SelectedValue.ToString() == string.Empty)
            {
                mostrarMensaje("El Almacen de Destino no puede estar vacio.", Color.Red);
                return false;
            }
            if (bArticuloPorLotes == true)
            {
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
                if (cmbUbicacionDestino.SelectedValue == null)
                {
                    mostrarMensaje("La Ubicacion de Destino no puede estar vacio.", Color.Red);
                    return false;
                }
                if (cmbUbicacionDestino.SelectedValue.ToString() == string.Empty)
                {
                    mostrarMensaje("La Ubicacion de Destino no puede estar vacio.", Color.Red);
                    return false;
                }
                // Locations are compared by their ID strings, so two different warehouses whose
                // locations share an ID are also rejected here.
                if (cmbUbicacionDestino.SelectedValue.ToString() == cmbUbicacion.SelectedValue.ToString())
                {
                    mostrarMensaje("La Ubicacion de Origen y de Destino no pueden ser iguales.", Color.Red);
                    return false;
                }
            }
            // With bCompleta false, only the warehouses and, for lot items, the lot and locations
            // are checked. That is the check run before an item lookup, so a scan is refused until
            // both warehouses are chosen.
            if (bCompleta == true)
            {
                // In licence plate mode the plate replaces the item and the quantity is not
                // validated here. It is still sent as Cantidad, converted from the numeric box.
                if (sGestionPorMatricula == "1")
                {
                    // Any scanner CRLF is stripped before testing for empty, so a plate made only
                    // of a line break still counts as empty.
                    if (txtMatricula.Text.Replace("\r\n", string.Empty) == string.Empty)
                    {
                        mostrarMensaje("La Matricula no puede estar vacia.", Color.Red);
                        return false;
                    }
                }
                else
                {
                    if (txtCodBarras.Text.Replace("\r\n", string.Empty) == string.Empty)
                    {
                        mostrarMensaje("El Articulo no puede estar vacio.", Color.Red);
                        return false;
                    }
                    if (ntxtCantidad.Value == null)
                    {
                        mostrarMensaje("La cantidad no puede ser igual o menor que 0.", Color.Red);
                        return false;
                    }
                    if (Convert.ToDouble(ntxtCantidad.Value.ToString()) <= 0)
                    {
                        mostrarMensaje("La cantidad no puede ser igual o menor que 0.", Color.Red);
                        return false;
                    }
                }

                if (bArticuloPorNSerie == true)
                {
                    // Both sides are compared as doubles, so a quantity of 3 needs exactly three
                    // serial rows in the grid. A fractional quantity such as 2.5 can never match.
                    if (Convert.ToDouble(viewModel.DataGridNSerieLeidos.Count) != Convert.ToDouble(ntxtCantidad.Value.ToString()))
                    {
                        mostrarMensaje("La cantidad no coincide con los numeros de series leidos.", Color.Red);
                        return false;
                    }
                }
                    
                // The same warehouse on both sides is only rejected when the item is not lot
                // managed. Lot items may move within one warehouse because the location check
                // above already requires origin and destination locations to differ.
                if (bArticuloPorLotes == false)
                {
                    if (cmbAlmacenOrigen.SelectedValue.ToString() == cmbAlmacenDestino.SelectedValue.ToString())
                    {
                        mostrarMensaje("El Almacen Origen y Almacen Destino no pueden ser iguales.", Color.Red);
                        return false;
                    }
                }
            }
            return true;
        }

        //Metodo que resetea los valores a los valores por defecto.
        private void ResetearValores()
        {
            // Index 0 is set before the collections are loaded. OnAppearing later clears these
            // selections explicitly.
            cmbAlmacenOrigen.SelectedIndex = 0;
            cmbAlmacenDestino.SelectedIndex = 0;
            if (sGestionPorMatricula == "1")
            {
                zonaMatricula.IsVisible = true;
                zonaArticulo.IsVisible = false;
                // In plate mode the lot, origin location and origin warehouse come from the plate,
                // so they are locked against editing.
                txtLote.IsEnabled = false;
                cmbUbicacion.IsEnabled = false;
                cmbAlmacenOrigen.IsEnabled = false;
                inpAlmOrigen.IsVisible = false;
                inpAlmDestino.IsVisible = false;
            }
            else
            {
                zonaMatricula.IsVisible = false;
                zonaArticulo.IsVisible = true;
                txtLote.IsEnabled = true;
                cmbUbicacion.IsEnabled = true;
                cmbAlmacenOrigen.IsEnabled = true;
            }
            txtCodBarras.Text = string.Empty;
            ntxtCantidad.Value = 0;
            lblDescArticulo.Text = string.Empty;
            lblDescArticulo.IsVisible = false;
            zonaLotes.IsVisible = false;
            txtLote.Text = string.Empty;
            zonaNSerie.IsVisible = false;
            txtNSerie.Text = string.Empty;
            viewModel.UbicacionesOrigenCollection.Clear();
            viewModel.UbicacionesDestinoCollection.Clear();
            viewModel.DataGridNSerieLeidos.Clear();
            cmbUbicacion.SelectedIndex = 0;
            cmbUbicacionDestino.SelectedIndex = 0;
            bArticuloPorLotes = false;
            bArticuloPorNSerie = false;
            btnAceptar.IsEnabled = false;
            if (sGestionPorMatricula == "1")
            {
                txtMatricula.Text = string.Empty;
                // This focus can fire before the warehouses load. OnAppearing focuses the plate
                // entry again after loading.
                txtMatricula.Focus();
            }
        }
            
        //Metodo que trae los almacen mediante el servicio.

        private async Task RellenarAlmacenes()
        {
            using (new HUD("Cargando Almacenes, espere por favor..."))
            {
                StocksService StocksService = new StocksService();
                ResponseAlmacen response = await StocksService.GetAlmacenes(string.Empty, false);
                if (response.IsSuccess)
                {
                    if (response.Almacenes != null)
                    {
                        var myAlmacenes = response.Almacenes.ToObservableCollection();
                        // Origin and destination each get their own ordered copy, so each combo
                        // has its own collection instance.
                        viewModel.AlmacenesOrigenCollection = myAlmacenes.OrderBy(x => x.DescAlmacen).ToObservableCollection();
                        viewModel.AlmacenesDestinoCollection = myAlmacenes.OrderBy(x => x.DescAlmacen).ToObservableCollection();
                    }
                }
                else
                {
                    // A successful response with a null Almacenes list leaves the existing
                    // collections untouched and shows no message.
                    mostrarMensaje(response.Message, Color.Red);
                }
            }
        }

        //Metodo que trae las ubicaciones mediante el servicio.

        private async Task RellenarUbicaciones(string IDAlmacen, bool EsOrigen, string sCodArticulo, string sLote)
        {
            using (new HUD("Cargando Ubicaciones, espere por favor..."))
            {
                StocksService StocksService = new StocksService();
                ResponseAlmacen response = await StocksService.GetUbicacionesAlmacen(IDAlmacen, sCodArticulo, sLote);
                if (response.IsSuccess)
                {
                    if (response.Ubicaciones != null)
                    {
                        if (EsOrigen == true)
                        {
                            // Origin and destination collections are replaced, not merged, so each
                            // call fully defines what the matching combo offers. Results are
                            // ordered by DescUbicacion.
                            viewModel.UbicacionesOrigenCollection = response.Ubicaciones.OrderBy(x => x.DescUbicacion).ToObservableCollection();
                        }
                        else
                        {
                            viewModel.UbicacionesDestinoCollection = response.Ubicaciones.OrderBy(x => x.DescUbicacion).ToObservableCollection();
                        }
                    }
                    else
                    {
                        if (EsOrigen == true)
                        {
                            viewModel.UbicacionesOrigenCollection.Clear();
                        }
                        else
                        {
                            viewModel.UbicacionesDestinoCollection.Clear();
                        }
                    }
                }
            }
        }

        //Metodo que pintar en la parte superior de la pantalla un cuadro con el mensaje de error o de correcto y pasado 6 segundos, cero opacidad y tamaño alto 0, así solo sale una vez y desaparece.
        private async void mostrarMensaje(string sMensaje, Color color)
        {
            lblMensaje.BackgroundColor = color;
            lblMensaje.TextColor = Color.White;
            lblMensaje.Opacity = 1;
            lblMensaje.HeightRequest = 100;
            lblMensaje.Text = sMensaje;
            // FadeTo is awaited for 6 seconds. A second message during that time cancels the
            // first fade, which then returns true and leaves the height to the newer message.
            if (!await lblMensaje.FadeTo(0, 6000, Easing.SpringIn))
                lblMensaje.HeightRequest = 0;
        }

        private async void btnAceptar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (ValidarInformacionTransferencia(true)) //Comprobamos datos.
                {
                    using (new HUD("Realizando transferencia, espere por favor..."))
                    {
                        // One transfer is built per submit and sent as a one-item list.
                        TransferenciaAlmacen transferencia = new TransferenciaAlmacen(); //Creamos una transferencia de articulo por la cual luego la pasamos al servicio, rellenandola de datos.
                        transferencia.IDAlmacenOrigen = cmbAlmacenOrigen.SelectedValue.ToString(); //Almacen origen.
                        transferencia.IDAlmacenDestino = cmbAlmacenDestino.SelectedValue.ToString(); //Almacen Destino.
                        if (sGestionPorMatricula == "1")
                        {
                            // The plate is cleaned again from the entry text, so it matches the
                            // value used in the lookup.
                            transferencia.Matricula = Utils.GetMatriculaLimpia(txtMatricula.Text); //matricula del articulo, si es por matricula.
                        }
                        else
                        {
                            transferencia.IDArticulo = await Utils.GetTrozoCodigoBarras(txtCodBarras.Text, "01"); //Articulo.
                        }
                        // Cantidad is always sent. In plate mode it is not checked here and holds
                        // whatever the numeric box contains, 0 after a plate lookup unless the
                        // user changed it.
                        transferencia.Cantidad = Convert.ToDouble(ntxtCantidad.Value.ToString()); //Cantidad a transferir.
                        transferencia.GestionStockPorLotes = bArticuloPorLotes; //Gestion por lote o no.
                        transferencia.GestionStockPorNSerie = bArticuloPorNSerie; //Gestion por nº serie o no.
                        // Lot and location fields are only filled for lot items. For others they
                        // stay at the TransferenciaAlmacen defaults.
                        if (bArticuloPorLotes == true)
                        {
                            transferencia.Lote = txtLote.Text; //Lote del articulo.
                            transferencia.IDUbicacionOrigen = cmbUbicacion.SelectedValue.ToString(); //Ubicacion de origen.
                            transferencia.IDUbicacionDestino = cmbUbicacionDestino.SelectedValue.ToString(); //Ubicacion de destino.
                        }
                       
                        if (bArticuloPorNSerie == true) //Metemos la lista de nº series si la gestión del articulo es por nº serie, todos los nº serie del datagrid.
                        {
                            List <string> listaNSeries = new List<string>();
                            foreach(ArticuloStock articuloItem in viewModel.DataGridNSerieLeidos)
                            {
                                listaNSeries.Add(articuloItem.Lote);
                            }
                            transferencia.NSeries = listaNSeries;
                        }
                        List<TransferenciaAlmacen> listaTransferencias = new List<TransferenciaAlmacen>();
                        listaTransferencias.Add(transferencia);
                        StocksService StocksService = new StocksService();
                        bool bEsXMatricula = false;
                        if (sGestionPorMatricula == "1")
                        {
                            bEsXMatricula = true;
                        }
                        ResponseTransferencia response = await StocksService.SetTransferenciaAlmacenes(listaTransferencias,bEsXMatricula); //llamamos al servicio para realizar la transferencia.
                        if (response.IsSuccess)
                        {
                            mostrarMensaje(response.Message, Color.Green); //si fue todo bien, mostramos mensaje correcto y reseteamos, volvemos a empezar.
                            // Only a successful transfer resets the screen. On failure every entry
                            // stays so the user can correct it and try again.
                            ResetearValores();
                        }
                        else
                        {
                            mostrarMensaje(response.Message, Color.Red); //si falla, mostramos error.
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

        //Cancela todo y nos volvemos a la pagina anterior.
        private void btnCancelar_Clicked(object sender, EventArgs e)
        {
            // The task returned by PopAsync is not awaited.
            Navigation.PopAsync();
        }
    }
}
