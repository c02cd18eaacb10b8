using System;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Linq;

using TorvaRen.SYDALOR.ViewModels.Stocks;
using TorvaRen.SYDALOR.Comunes;
using System.Threading.Tasks;
using Syncfusion.SfDataGrid.XForms;
using System.Collections.ObjectModel;
using TorvaRen.SYDALOR.Controls;
using TorvaRen.SYDALOR.Models;
using TorvaRen.SYDALOR.Views.Stocks.Popups;
using System.Runtime.CompilerServices;
using TorvaRen.SYDALOR.DataService;

namespace TorvaRen.SYDALOR.Views.Stocks
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class AjustePage : ContentPage
    {
        public AjustePageVM viewModel;

        private MenuSwipeViewModel vm;

        public AjustePage(int _accessMode = 0)
        {
            this.InitializeComponent();

            // These globals reset the capture state and record the access mode for the handlers
            // below.
            Global.PCapturaAbierta = 0;
            Global.PAccesoFormulario = _accessMode;
            ClModelo _item = null;

            viewModel = new AjustePageVM();
            viewModel.ListaLeidosCollection = new ObservableCollection<ClModelo>();
            BindingContext = viewModel;

            Task task = Task.Run(async () => { _item = await viewModel.pedidoInventario.GetModeloFromCB(Global.PEmpresaSel, Global.PCodBarrasMaterial); });

            if (_accessMode == 0)  //Nuevo pedido
            {
                viewModel.AlmacenesCollection = new ObservableCollection<ClModelo>(viewModel.ListaAlmacenesCollection);

                // A single warehouse together with a preset material barcode lets operators load
                // automatically.
                if (viewModel.AlmacenesCollection.Count == 1 && Global.PCodBarrasMaterial != "")    //Caso almacen unico con codigo de barra de materiales
                    viewModel.AutoCargarOperarios = true;

                viewModel.UbicacionesCollection = new ObservableCollection<ClModelo>(viewModel.ListaDefaultUbicCollection);
            }

            // When the record is gone or editing is off, editing is cancelled and the page is not
            // pushed.
            if (_item != null || !Global.EditPedido)      //si el registro se ha ido o hemos cambiado el parametro es que se ha aplicado por completo la recepcion
            {
                CancelaEditPedido();
                return;
            }

            viewModel.MensajeLbl = "Lecturas en curso: " + viewModel.ListaLeidosCollection.Count;

            listView.ItemsSource = viewModel.LineasAjusteLote;

            inptCodBarras.HeightRequest = 55;


            MainPage.NavPage.PushAsync(this);

        }

        void txtCodBarras_Completed(object sender, System.EventArgs e)
        {

            if (String.IsNullOrWhiteSpace(txtCodBarras.Text))
                return;

            if (Global.PAccesoFormulario == 0)
            {
                // In access mode 0, a scan is matched against the reads. In other modes it is
                // matched against the adjustment lines.
                viewModel.ModeloSel = viewModel.ListaLeidosCollection.Where(x => x.IDMaterial == txtCodBarras.Text).FirstOrDefault();
                if (viewModel.ModeloSel != null)
                    viewModel.AccesoFormulario(9);
            }
            else
            {
                // While a line of this material still has quantity 0, no other line for it can be
                // opened.
                if(viewModel.LineasAjusteLote.Where(x => x.IDMaterial == txtCodBarras.Text && x.Cantidad == 0).FirstOrDefault() != null)
                {
                    App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Lineas pendientes de incluir", "ACEPTAR");
                    if (viewModel.error)
                        ClGlobal.MensajeFalloEnvioRed(viewModel.MensajeError);
                    return;
                }
                viewModel.ModeloSel = viewModel.LineasAjusteLote.Where(x => x.IDMaterial == txtCodBarras.Text).FirstOrDefault();
                if (viewModel.ModeloSel != null)
                    viewModel.AccesoFormulario(10);
            }
        }
        
        void txtCodBarras_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if(!viewModel.hastSearchBusy)
                viewModel.SearchLecturaCB();
        }

        void cmbAlmacen_SelectionChanged(System.Object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            if (e == null)
                return;

            viewModel.ObtenerUbicacionesCb(((Syncfusion.XForms.ComboBox.SfComboBox)sender).SelectedValue.ToString());
        }


        void btnAceptarCB_Clicked(System.Object sender, System.EventArgs e)
        {
            viewModel.Izquierda = false;
            viewModel.Derecha = false;

            if (viewModel.EditMode)
                AceptarModifRecepcionCB();
            else
                AceptarRecepcionCB();


            CerrarCapturaModelo();
        }


        void CerrarCapturaModelo()
        {
            viewModel.MensajeCapturaLbl = "Pendiente de añadir";

            // A HeightRequest of -1 lets the field size itself. Edit mode keeps the fixed 55.
            if (viewModel.EditMode)
                inptCodBarras.HeightRequest = 55;
            else
                inptCodBarras.HeightRequest = -1;
        }

        private async void AceptarRecepcionCB()
        {
            decimal cantidadAdd = 0;
            ClModelo item;
            ClModelo _item = null;

            if (String.IsNullOrWhiteSpace(viewModel.ModeloSel.IDMaterial))
                return;

            item = viewModel.ListaLeidosCollection.Where(x => x.IDMaterial == viewModel.ModeloSel.IDMaterial).FirstOrDefault();

            // With serial capture, a material already in the read list cannot be added again once
            // a lot quantity is set.
            if (item != null && viewModel.CapturaNSerieEnabled && viewModel.ntxtCantidadLote > 0)     //Caso en que el material ya esta en la lista y llevamos mas de un numero de serie
            {
                App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Código ya añadido", "ACEPTAR");
                return;
            }

            if (viewModel.CapturaNSerie)
            {
                viewModel.CodigoBarras = txtCodBarras.Text;
                _item = viewModel.ListaLeidosCollection.Where(x => x.IDMaterial == viewModel.ModeloSel.IDMaterial).FirstOrDefault();
                if (_item != null)
                {
                    App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Codigo de AENOR ya utilizado", "ACEPTAR");
                    return;
                }
                cantidadAdd = 1;
            }
            else
            {
                cantidadAdd = viewModel.ntxtCantidad;
            }

            if (item == null)    //Ello es que es un material diferente no incluido y asume los datos de lote o caducidad seleccionados
            {
                // Empty strings are stored as null so new lines do not carry blank values.
                if (viewModel.ModeloSel.IDMaterialEstado == "")
                    viewModel.ModeloSel.IDMaterialEstado = null;
                if (viewModel.ModeloSel.IDLote == "")
                    viewModel.ModeloSel.IDLote = null;
                if (viewModel.ModeloSel.Posicion == "")
                    viewModel.ModeloSel.Posicion = null;
                if (viewModel.ModeloSel.NSerie == "")
                    viewModel.ModeloSel.NSerie = null;
                // A negative lot quantity is only accepted on a single record, so the addition
                // stops here.
                if (viewModel.ModeloSelLote.Cantidad < 0)
               {
                    App.Current.MainPage.DisplayAlert("AVISO", "Stock negativo solo puede afectar a un register", "CANCELAR");
                    return;
                }

                // The line number counts the lines already held for this material plus one. For
                // example, two existing lines for the material give 3, and none gives 1.
                viewModel.ModeloSel.NLinea = viewModel.LineasAjusteLote.Where(x => x.IDMaterial == viewModel.ModeloSel.IDMaterial).FirstOrDefault() == null ? 1 : viewModel.LineasAjusteLote.Where(x => x.IDMaterial == viewModel.ModeloSel.IDMaterial).Count() + 1;
                // When a lot quantity is entered, the code is prefixed with it and a space, e.g. 5
                // and "ABC" give "5 ABC". A lot quantity of 0 leaves the code as read.
                viewModel.ModeloSel.CodBarras = viewModel.ntxtCantidadLote == 0 ? viewModel.CodigoBarras : viewModel.ntxtCantidadLote + " " + viewModel.CodigoBarras;

                //Comprobar si el material objetivo es un kit o no para añadir componentes
                DtMaterial _material = new DtMaterial();
                ClModelo _materialKit = _material.GetModeloFrom(Global.PEmpresaSel, viewModel.ModeloSel);
                if (_materialKit.TipoCodigoSeguim > 0)
                {
                    //buscamos todos los componentes del kit                
                    var query = viewModel.pedidoInventario.GetModeloElementosKit(Global.PEmpresaSel, viewModel.ModeloSel);
                    decimal cantidad = viewModel.ModeloSel.Cantidad;

                    ClModelo modelo;
                    foreach (ClModelo modBase in query)
                    {
                        // Each component is cloned so the kit definition returned by the query is
                        // not changed.
                        modelo = (ClModelo)modBase.Clone();

                        // Component quantities are per kit unit, so they scale by the kit
                        // quantity. For example, 2 per kit with 3 kits gives 6.
                        modelo.Cantidad *= cantidad;
                        modelo.IDPedidoPreparacion = viewModel.ModeloSel.IDPedidoPreparacion;
                        modelo.NLineaPreparacion = viewModel.ModeloSel.NLineaPreparacion;
                        modelo.NSerie = viewModel.CapturaNSerieCodBAenor ? viewModel.ModeloSel.NSerieFabricante : null;
                        modelo.SufijoLote = viewModel.ModeloSelLote.SufijoLote;
                        modelo.Posicion = viewModel.ModeloSelLote.Posicion;
                        modelo.IDMaterialEstado = viewModel.ModeloSelLote.IDMaterialEstado;
                        modelo.IDUbicacion = viewModel.ModeloUbicacionSel.IDUbicacion;
                        modelo.IDLote = viewModel.ModeloSelLote.IDLote;
                        modelo.CodBarras = viewModel.ntxtCantidadLote == 0 ? viewModel.CodigoBarras : viewModel.ntxtCantidadLote + " " + viewModel.CodigoBarras;

                        viewModel.AddLecturaPendiente(modelo, modelo.Cantidad);
                    }
                    if (viewModel.error)
                        return;
                    if (Global.PAccesoFormulario == 0)
                    {
                        _item = viewModel.ListaLeidosCollection.Where(x => x.IDMaterial == viewModel.ModeloSel.IDMaterial).FirstOrDefault();
                        if (_item != null)
                        {
                            _item.NLinea = viewModel.ModeloSel.NLinea;
                            _item.CodBarras = viewModel.CodigoBarras;
                        }
                    }

                    viewModel.CodigoBarras = "";
                    if (Global.PAccesoFormulario != 0 && viewModel.ntxtCantidadLote != 0)
                        viewModel.LineasLoteCollection.Add(viewModel.ModeloSelLote);
                    viewModel.ntxtCantidad = viewModel.ModeloSelLote.PendienteLinea;
                    // The lot field now holds what remains of the pending quantity after this
                    // lot's contribution.
                    viewModel.ntxtCantidadLote = viewModel.ModeloSelLote.PendienteLinea - viewModel.ntxtCantidadLote;
                }
                else
                {
                    viewModel.ModeloSel.NSerie = viewModel.CapturaNSerieCodBAenor ? viewModel.ModeloSel.NSerieFabricante : null;
                    viewModel.ModeloSel.SufijoLote = viewModel.ModeloSelLote.SufijoLote;
                    viewModel.ModeloSel.Posicion = viewModel.ModeloSelLote.Posicion;
                    viewModel.ModeloSel.IDMaterialEstado = viewModel.ModeloSelLote.IDMaterialEstado;
                    viewModel.ModeloSel.IDUbicacion = viewModel.ModeloUbicacionSel.IDUbicacion;
                    viewModel.ModeloSel.IDLote = viewModel.ModeloSelLote.IDLote;

                    // This runs when the lot quantity does not cover the whole pending quantity.
                    // For example, pending 10 with a lot of 4 leaves 6 in the quantity field, and
                    // PendienteLinea is then reduced by the lot's quantity.
                    if (viewModel.ModeloSelLote.PendienteLinea != viewModel.ntxtCantidadLote)   //cuando amplio la cantidad de lote aun falta cantidad por añadir
                    {
                        viewModel.ntxtCantidad = viewModel.ModeloSelLote.PendienteLinea - viewModel.ntxtCantidadLote;
                        viewModel.ntxtCantidadLote = viewModel.ModeloSelLote.Cantidad;
                        viewModel.ModeloSelLote.Cantidad = viewModel.ModeloSelLote.Cantidad;
                        viewModel.ModeloSelLote.TotalLinea = viewModel.ModeloSelLote.TotalLinea;
                        viewModel.ModeloSelLote.PendienteLinea -= viewModel.ntxtCantidadLote;
                        // This builds a multi-line label: state, then lot, position, location and
                        // expiry as dd.MM.yyyy. Each part after the state goes on its own line,
                        // and only when it is not blank.
                        viewModel.ModeloSelLote.CodBarras = viewModel.ModeloSelLote.IDMaterialEstado +
                          (String.IsNullOrWhiteSpace(viewModel.ModeloSelLote.IDLote) || String.IsNullOrWhiteSpace(viewModel.ModeloSelLote.IDLote.Trim()) ? "" : "\n" + viewModel.ModeloSelLote.IDLote) +
                          (String.IsNullOrWhiteSpace(viewModel.ModeloSelLote.Posicion) || String.IsNullOrWhiteSpace(viewModel.ModeloSelLote.Posicion.Trim()) ? "" : "\n" + viewModel.ModeloSelLote.Posicion) +
                          (String.IsNullOrWhiteSpace(viewModel.ModeloSelLote.IDUbicacion) || String.IsNullOrWhiteSpace(viewModel.ModeloSelLote.IDUbicacion.Trim()) ? "" : "\n" + viewModel.ModeloSelLote.IDUbicacion) +
                          (viewModel.ModeloSelLote.FechaCaducidad == null ? "" : "\n" + viewModel.ModeloSelLote.FechaCaducidad.Value.ToString("dd.MM.yyyy"));

                        // Empty fields are turned into null only after the label is built. The
                        // label therefore only sees blank-or-text values.
                        if (viewModel.ModeloSelLote.IDMaterialEstado == "")
                            viewModel.ModeloSelLote.IDMaterialEstado = null;
                        if (viewModel.ModeloSelLote.IDLote == "")
                            viewModel.ModeloSelLote.IDLote = null;
                        if (viewModel.ModeloSelLote.Posicion == "")
                            viewModel.ModeloSelLote.Posicion = null;

                        // The selected model receives the same multi-line label built from the
                        // lot.
                        viewModel.ModeloSel.CodBarras = viewModel.ModeloSelLote.IDMaterialEstado +
                              (String.IsNullOrWhiteSpace(viewModel.ModeloSelLote.IDLote) || String.IsNullOrWhiteSpace(viewModel.ModeloSelLote.IDLote.Trim()) ? "" : "\n" + viewModel.ModeloSelLote.IDLote) +
                              (String.IsNullOrWhiteSpace(viewModel.ModeloSelLote.Posicion) || String.IsNullOrWhiteSpace(viewModel.ModeloSelLote.Posicion.Trim()) ? "" : "\n" + viewModel.ModeloSelLote.Posicion) +
                              (String.IsNullOrWhiteSpace(viewModel.ModeloSelLote.IDUbicacion) || String.IsNullOrWhiteSpace(viewModel.ModeloSelLote.IDUbicacion.Trim()) ? "" : "\n" + viewModel.ModeloSelLote.IDUbicacion) +
                              (viewModel.ModeloSelLote.FechaCaducidad == null ? "" : "\n" + viewModel.ModeloSelLote.FechaCaducidad.Value.ToString("dd.MM.yyyy"));
                    }
                    else
                    {
                        // Pending and lot quantity being equal is treated as an error here, and
                        // nothing is added.
                        if (viewModel.ntxtCantidad == viewModel.ntxtCantidadLote)       //CASO ERRONEO Pendiente y lo que aporta el lote coinciden
                        {
                            App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Error en cantidad", "ACEPTAR");
                            return;
                        }
                        if (Global.PAccesoFormulario == 0)
                        {
                            _item = viewModel.ListaLeidosCollection.Where(x => x.IDMaterial == viewModel.ModeloSel.IDMaterial).FirstOrDefault();
                            if (_item != null)
                            {
                                _item.NLinea = viewModel.ModeloSel.NLinea;
                                _item.CodBarras = viewModel.CodigoBarras;
                            }
                        }

                        viewModel.CodigoBarras = "";
                        if (Global.PAccesoFormulario != 0 && viewModel.ntxtCantidadLote != 0)
                            viewModel.LineasLoteCollection.Add(viewModel.ModeloSelLote);
                        viewModel.ntxtCantidad = viewModel.ModeloSelLote.PendienteLinea;
                        viewModel.ntxtCantidadLote = viewModel.ModeloSelLote.PendienteLinea - viewModel.ntxtCantidadLote;
                    }
                }
            }
            else            //Caso material ya existente y esta capturando material con mas lotes dbe usar siempre nueva linea
            {
                // The read is cloned so the stored read is not altered while the new line is
                // built.
                ClModelo modelo = (ClModelo)item.Clone();    // El IDMaterial de las aportaciones de lote y el Pendiente serán los mismos por cumplimiento de mat

                //Comprobamos si el material ya esta registrado y es cantidad unica => error (no permitido)
                if (!viewModel.CapturaNSerie && viewModel.LineasCabeceraCollection.Where(x => x.IDMaterial == modelo.IDMaterial).FirstOrDefault() != null)
                {
                    App.Current.MainPage.DisplayAlert("INFORMACIÓN", "CODIGO Y CANTIDAD YA INFORMADOS DEVUELVA EL CONTROL CON OPCION CANCELAR", "ACEPTAR");
                    return;
                }
                //Obtenemos la ultima linea
                Global.PLineaSel = viewModel.LineasAjusteLote.Select(x => x.NLinea).DefaultIfEmpty().Max();

                if(Global.PLineaSel == 0)
                    modelo.NLinea = 1;
                else
                    modelo.NLinea = ++Global.PLineaSel;

                modelo.IDMaterialEstado = viewModel.ModeloSelLote.IDMaterialEstado;

                modelo.SufijoLote = viewModel.ModeloSelLote.SufijoLote;
                modelo.Posicion = viewModel.ModeloSelLote.Posicion;
                modelo.IDMaterialEstado = viewModel.ModeloSelLote.IDMaterialEstado;
                modelo.IDUbicacion = viewModel.ModeloUbicacionSel.IDUbicacion;

                // A PendienteLinea of 0 means there is no pending limit. Otherwise the quantity
                // added may not exceed it.
                if (viewModel.ModeloSelLote.PendienteLinea != 0 && viewModel.ModeloSelLote.PendienteLinea < cantidadAdd)
                {
                    App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Supera Cantidad pendiente", "ACEPTAR");
                    return;
                }
                modelo.IDLote = modelo.IDLote == "" ? viewModel.ModeloSelLote.IDLote : modelo.IDLote;

                modelo.Posicion = viewModel.ModeloSel.Posicion;
                modelo.IDMaterialEstado = viewModel.ModeloSelLote.IDMaterialEstado;
                modelo.CodBarras = viewModel.ntxtCantidadLote == 0 ? viewModel.CodigoBarras : viewModel.ntxtCantidadLote + " " + viewModel.CodigoBarras; ;

                // If the lot quantity differs from the pending quantity, the new line is recorded
                // with the lot quantity. Otherwise it is recorded with the typed quantity.
                if (viewModel.ModeloSelLote.PendienteLinea != viewModel.ntxtCantidadLote)   //cuando amplio la cantidad de lote necesito darla de alta con esa cantidad
                    modelo.Cantidad = viewModel.ntxtCantidadLote;
                else 
                    modelo.Cantidad = viewModel.ntxtCantidad;

                _item = viewModel.ListaLeidosCollection.Where(x => x.IDMaterial == modelo.IDMaterial).FirstOrDefault();
                if (_item != null)  //Si abrimos el formulario desde la lectura de datos, tenemos que modificar la cantidad leida
                {
                    if (viewModel.CapturaNSerie)
                    {
                        _item = viewModel.LineasLoteCollection.Where(x => x.CodBarras == modelo.CodBarras && x.IDMaterial == modelo.IDMaterial).FirstOrDefault();
                        if (_item != null)
                        {
                            // Units added to an existing line may not push it above its
                            // TotalLinea. For example, 9 of 10 plus 2 is rejected.
                            if (_item.Cantidad + cantidadAdd > _item.TotalLinea)
                            {
                                App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Supera Cantidad pendiente", "ACEPTAR");
                                return;
                            }

                            // Serial capture adds units to the matching earlier line instead of
                            // creating a new one, then stops.
                            _item.Cantidad += cantidadAdd;

                            modelo.IDLote = _item.IDLote == null ? "" : _item.IDLote;

                            viewModel.ntxtCantidadLote -= cantidadAdd;
                            viewModel.CodigoBarras = "";
                            cmbUbicacion.Focus();
                            return;    //Sigues añadiendo unidades a una linea previa
                        }
                    }
                    else
                    {
                        viewModel.CodigoBarras = "";
                        cmbUbicacion.Focus();
                    }
                }
                if (modelo.SufijoLote == "")
                {
                    // For lot types SL and CL without a suffix, the suffix has to be assigned
                    // through "Añadir Lote". Here that applies once more than one lot line exists.
                    if (modelo.TipoLote == "SL" || modelo.TipoLote == "CL")
                    {
                        if (viewModel.LineasLoteCollection.Count > 1)
                        {
                            App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Efectuar añadir Lote para asignar el sufijo de registro Lote", "ACEPTAR");
                            return;
                        }
                    }
                }

                modelo.TotalLinea = viewModel.ModeloSelLote.PendienteLinea;

                //Comprobar si el material objetivo es un kit o no para añadir componentes
                DtMaterial _material = new DtMaterial();
                ClModelo _materialKit = _material.GetModeloFrom(Global.PEmpresaSel, viewModel.ModeloSel);
                if (Global.PUsarKits && _materialKit.TipoCodigoSeguim > 0)
                {
                    //buscamos todos los componentes del kit                
                    var query = viewModel.pedidoInventario.GetModeloElementosKit(Global.PEmpresaSel, viewModel.ModeloSel);
                    decimal cantidad = viewModel.ModeloSel.Cantidad;

                    ClModelo modBase;
                    foreach (ClModelo modBase1 in query)
                    {
                        modBase = (ClModelo)modBase1.Clone();

                        // Component quantity times kit quantity, e.g. 2 per kit and 3 kits give 6.
                        modBase.Cantidad *= cantidad;
                        modBase.IDPedidoPreparacion = viewModel.ModeloSel.IDPedidoPreparacion;
                        modBase.NLineaPreparacion = viewModel.ModeloSel.NLineaPreparacion;
                        modBase.NSerie = viewModel.CapturaNSerieCodBAenor ? viewModel.ModeloSel.NSerieFabricante : null;
                        // A component without its own lot inherits the lot of the line being
                        // added.
                        modBase.IDLote = modBase.IDLote == "" ? modelo.IDLote : modBase.IDLote;
                        modBase.SufijoLote = viewModel.ModeloSelLote.SufijoLote;
                        modBase.Posicion = viewModel.ModeloSelLote.Posicion;
                        modBase.IDMaterialEstado = viewModel.ModeloSelLote.IDMaterialEstado;
                        modBase.IDUbicacion = viewModel.ModeloUbicacionSel.IDUbicacion;
                        modBase.CodBarras = viewModel.ntxtCantidadLote == 0 ? viewModel.CodigoBarras : viewModel.ntxtCantidadLote + " " + viewModel.CodigoBarras;

                        viewModel.AddLecturaPendiente(modBase, modBase.Cantidad);
                    }
                    if (viewModel.error)
                        return;
                    if (Global.PAccesoFormulario != 0)
                        viewModel.LineasLoteCollection.Add(viewModel.ModeloSelLote);
               }
                else
                {
                    //Para materiales normales
                    modelo.NSerie = viewModel.CapturaNSerieCodBAenor ? viewModel.ModeloSel.NSerieFabricante : null;
                    modelo.TotalLinea = viewModel.ModeloSelLote.PendienteLinea;

                    viewModel.NuevaLectura(modelo);

                    if (viewModel.error)
                        return;

                    if (Global.PAccesoFormulario != 0)
                        viewModel.LineasLoteCollection.Add(viewModel.ModeloSelLote);
                    // Part of the pending quantity is still open. The remainder goes to the
                    // quantity field and a further read is recorded under the next line number.
                    if (viewModel.ModeloSelLote.PendienteLinea != viewModel.ntxtCantidadLote)   //cuando amplio la cantidad de lote aun falta cantidad por añadir
                    {
                        viewModel.ntxtCantidad = viewModel.ModeloSelLote.PendienteLinea - viewModel.ntxtCantidadLote;
                        viewModel.ntxtCantidadLote = viewModel.ModeloSelLote.Cantidad;
                        viewModel.ModeloSelLote.Cantidad = viewModel.ModeloSelLote.Cantidad;
                        viewModel.ModeloSelLote.TotalLinea = viewModel.ModeloSelLote.TotalLinea;
                        viewModel.ModeloSelLote.PendienteLinea -= viewModel.ntxtCantidadLote;
                        viewModel.ModeloSelLote.NLinea += 1;
                        // This label always contains the lot and position lines, even when they
                        // are empty.
                        viewModel.ModeloSelLote.CodBarras = viewModel.ModeloSelLote.IDMaterialEstado +
                                                "\n" + viewModel.ModeloSelLote.IDLote +
                                                "\n" + viewModel.ModeloSelLote.Posicion +
                                                (viewModel.ModeloSelLote.FechaCaducidad == null ? "" : "\n" + viewModel.ModeloSelLote.FechaCaducidad.Value.ToString("dd.MM.yyyy"));
                        viewModel.NuevaLectura(viewModel.ModeloSelLote);
                    }
                    else
                    {
                        // Equal pending and lot quantities, or a lot quantity equal to the lot's
                        // own quantity, are rejected.
                        if (viewModel.ntxtCantidad == viewModel.ntxtCantidadLote || viewModel.ntxtCantidadLote == viewModel.ModeloSelLote.Cantidad)       //CASO ERRONEO Pendiente y lo que aporta el lote coinciden
                        {
                            App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Error en cantidad", "ACEPTAR");
                            return;
                        }
                        viewModel.ntxtCantidadLote = viewModel.ModeloSelLote.PendienteLinea - viewModel.ntxtCantidadLote;
                    }
                }
            }

            //Paso 4: Actualizar valores pantalla
            if (Global.PAccesoFormulario != 0 && viewModel.ModeloSelLote.IDLote != "")
            {
                viewModel.IDLote = viewModel.CapturaNSerieCodBAenor ? viewModel.ModeloSelLote.NSerieFabricante : viewModel.ModeloSelLote.IDLote;
                viewModel.SufijoLote = viewModel.CapturaNSerieCodBAenor ? "" : viewModel.ModeloSelLote.SufijoLote;
                // With no expiry on the lot, the date picker shows today.
                viewModel.FechaCaducidad = viewModel.ModeloSelLote.FechaCaducidad == null ? DateTime.Now : viewModel.ModeloSelLote.FechaCaducidad.Value;

                // The expiry date can only be edited when expiry is in use and no serial number is
                // being captured.
                if (!Global.PUsarCaducidad || viewModel.CapturaNSerieCodBAenor || viewModel.CapturaNSerie)
                    datFechaCaducidad.IsEnabled = false;
                else
                    datFechaCaducidad.IsEnabled = true;

                if (viewModel.CapturaNSerieAscii || viewModel.CapturaNSerieCodBAenor || viewModel.ModeloSelLote.IDMaterialEstado != "")
                    zonaNSerie.IsVisible = true;
                else if (!viewModel.CapturaNSerie)
                {
                    zonaNSerie.IsVisible = false;
                    inptMatricula.IsVisible = false;
                    zonaLotes.IsVisible = true;
                }
                txtNSerie.Text = viewModel.StrNSerie;
                datFechaCaducidad.NullableDate = viewModel.FechaCaducidad.Date;
            }
            else if (Global.PAccesoFormulario != 0)
            { 
                viewModel.IDLote = viewModel.CapturaNSerieCodBAenor ? viewModel.ModeloSelLote.NSerieFabricante : "";
                if (!Global.PUsarCaducidad || viewModel.CapturaNSerieCodBAenor || viewModel.CapturaNSerie)
                    datFechaCaducidad.IsEnabled = false;
                else
                    datFechaCaducidad.IsEnabled = true;
                if (viewModel.CapturaNSerieAscii || viewModel.CapturaNSerieCodBAenor || viewModel.ModeloSelLote.IDMaterialEstado != "" ||viewModel.ModeloSelLote.Posicion != "")
                    zonaNSerie.IsVisible = true;
                else if (!viewModel.CapturaNSerie)
                {
                    zonaNSerie.IsVisible = false;
                    zonaLotes.IsVisible = true;
                    inptMatricula.IsVisible = false;
                }
                datFechaCaducidad.NullableDate = DateTime.Now;
                viewModel.SufijoLote = "";
                txtNSerie.Text = viewModel.ModeloSelLote.IDLote + "\r\n" + (viewModel.CapturaNSerieCodBAenor ? viewModel.ModeloSelLote.NSerieFabricante : "");
            }
            else
            {
                viewModel.IDLote = "";
                if (!Global.PUsarCaducidad || viewModel.CapturaNSerieCodBAenor || viewModel.CapturaNSerie)
                    datFechaCaducidad.IsEnabled = false;
                else
                    datFechaCaducidad.IsEnabled = true;
                if (viewModel.CapturaNSerieAscii || viewModel.CapturaNSerieCodBAenor || viewModel.ModeloSelLote.IDMaterialEstado != "")
                    zonaNSerie.IsVisible = true;
                else if (!viewModel.CapturaNSerie)
                {
                    zonaNSerie.IsVisible = false;
                    zonaLotes.IsVisible = true;
                    inptMatricula.IsVisible = false;
                }
                datFechaCaducidad.NullableDate = DateTime.Now;
                viewModel.SufijoLote = "";
                txtNSerie.Text = viewModel.CapturaNSerieCodBAenor ? viewModel.ModeloSelLote.NSerieFabricante : "";
            }
            Global.PUbicacionSel = viewModel.ModeloUbicacionSel.IDUbicacion;
            // Without lots this field arrives as 0. The entered quantity moves into the lot field
            // and the main quantity is reset.
            if (viewModel.ntxtCantidadLote <= 0)    //en caso no lote esta cantidad llega como 0
            {
                viewModel.ntxtCantidadLote = viewModel.ntxtCantidad;
                viewModel.ntxtCantidad = 0;
                viewModel.sfTxtCantidadAsignada = 0;
            }
            else if (viewModel.EsLote)
                viewModel.ntxtCantidadActual = viewModel.ModeloStock.Cantidad;


            MainPage.NavPage.PopAsync();

        }
        private async void AceptarModifRecepcionCB()
        {
            decimal cantidadAdd = 0;
            ClModelo item = null;
            ClModelo _itemLeido = null;

            if (String.IsNullOrWhiteSpace(viewModel.ModeloSel.IDMaterial))
                return;

            if(viewModel.LineasAjusteLote.Count > 0)
                item = viewModel.LineasAjusteLote.Where(x => x.IDMaterial == viewModel.ModeloSel.IDMaterial).FirstOrDefault();

            // Edit mode only works on materials that already have an adjustment line.
            if (item == null)
            {
                App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Codigo de AENOR no informado", "ACEPTAR");
                return;
            }

            if (item != null && viewModel.CapturaNSerieCodBAenor && viewModel.ntxtCantidadLote > 0)
            {
                App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Código ya añadido", "ACEPTAR");
                return;
            }

            if (viewModel.CapturaNSerie)
            {
                viewModel.CodigoBarras = txtCodBarras.Text;
                _itemLeido = viewModel.LineasAjusteLote.Where(x => x.IDMaterial == viewModel.ModeloSel.IDMaterial).FirstOrDefault();
                if (_itemLeido != null)
                {
                    App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Codigo de AENOR ya utilizado", "ACEPTAR");
                    return;
                }
                else
                {
                    viewModel.ModeloSel.CodBarras = txtCodBarras.Text;
                    // Setting the code here marks the line for correction and reloads the pending
                    // list instead of adding a line.
                    viewModel.ModeloSel.CorrigeError = true;

                    viewModel.ListaLeidosCollection.Where(x => x.IDMaterial == viewModel.ModeloSel.IDMaterial).FirstOrDefault().CodBarras = txtCodBarras.Text;
                    CargarPendCollection();

                    CerrarCapturaModelo();
                    return;
                }
            }

            cantidadAdd = viewModel.ntxtCantidad;

            //Caso material ya existente y esta capturando material con mas lotes dbe usar siempre nueva linea
            ClModelo modelo = item.Clone() as ClModelo;    // El IDMaterial de las aportaciones de lote y el Pendiente serán los mismos por cumplimiento de mat

            //Obtenemos la ultima linea
            Global.PLineaSel = viewModel.LineasAjusteLote.Max(x => x.NLinea);

            if (Global.PLineaSel == 0)
                modelo.NLinea = 1;
            else
                modelo.NLinea = ++Global.PLineaSel;

            modelo.IDMaterialEstado = viewModel.ModeloSelLote.IDMaterialEstado;

            modelo.SufijoLote = viewModel.ModeloSelLote.SufijoLote;
            modelo.Posicion = viewModel.ModeloSelLote.Posicion;
            modelo.IDMaterialEstado = viewModel.ModeloSelLote.IDMaterialEstado;
            modelo.IDUbicacion = viewModel.ModeloUbicacionSel.IDUbicacion;

            // A pending quantity of 0 disables this check. Otherwise the quantity added is capped
            // by it.
            if (viewModel.ModeloSelLote.PendienteLinea != 0 && viewModel.ModeloSelLote.PendienteLinea < cantidadAdd)
            {
                App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Supera Cantidad pendiente", "ACEPTAR");
                return;
            }
            modelo.IDLote = modelo.IDLote == "" ? viewModel.ModeloSelLote.IDLote : modelo.IDLote;

            modelo.Posicion = viewModel.ModeloSel.Posicion;
            modelo.IDMaterialEstado = viewModel.ModeloSelLote.IDMaterialEstado;
            modelo.CodBarras = viewModel.ntxtCantidadLote == 0 ? viewModel.CodigoBarras : viewModel.ntxtCantidadLote + " " + viewModel.CodigoBarras; ;

            if (viewModel.ModeloSelLote.PendienteLinea != viewModel.ntxtCantidadLote)   //cuando amplio la cantidad de lote necesito darla de alta con esa cantidad
                modelo.Cantidad = viewModel.ntxtCantidadLote;
            else
                modelo.Cantidad = viewModel.ntxtCantidad;

            _itemLeido = viewModel.ListaLeidosCollection.Where(x => x.IDMaterial == modelo.IDMaterial).FirstOrDefault();
            if (_itemLeido != null)  //Si abrimos el formulario desde la lectura de datos, tenemos que modificar la cantidad leida
            {
                if (viewModel.CapturaNSerie)
                {
                    _itemLeido = viewModel.LineasLoteCollection.Where(x => x.CodBarras == modelo.CodBarras && x.IDMaterial == modelo.IDMaterial).FirstOrDefault();
                    if (_itemLeido != null)
                    {
                        // The accumulated units on the line may not exceed its TotalLinea.
                        if (_itemLeido.Cantidad + cantidadAdd > _itemLeido.TotalLinea)
                        {
                            App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Supera Cantidad pendiente", "ACEPTAR");
                            return;
                        }

                        _itemLeido.Cantidad += cantidadAdd;

                        modelo.IDLote = _itemLeido.IDLote == null ? "" : _itemLeido.IDLote;

                        viewModel.ntxtCantidadLote -= cantidadAdd;
                        viewModel.CodigoBarras = "";
                        cmbUbicacion.Focus();
                        return;    //Sigues añadiendo unidades a una linea previa
                    }
                }
                else
                {
                    viewModel.CodigoBarras = "";
                    cmbUbicacion.Focus();
                }
            }
            if (modelo.SufijoLote == "")
            {
                // In edit mode, a single existing lot line is already enough to require the suffix
                // through "Añadir Lote".
                if (modelo.TipoLote == "SL" || modelo.TipoLote == "CL")
                {
                    if (viewModel.LineasLoteCollection.Count >= 1)
                    {
                        App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Efectuar añadir Lote para asignar el sufijo de registro Lote", "ACEPTAR");
                        return;
                    }
                }
            }

            modelo.TotalLinea = viewModel.ModeloSelLote.PendienteLinea;

            //Comprobar si el material objetivo es un kit o no para añadir componentes
            DtMaterial _material = new DtMaterial();
            ClModelo _materialKit = _material.GetModeloFrom(Global.PEmpresaSel, viewModel.ModeloSel);
            if (Global.PUsarKits && _materialKit.TipoCodigoSeguim > 0)
            {
                //buscamos todos los componentes del kit                
                var query = viewModel.pedidoInventario.GetModeloElementosKit(Global.PEmpresaSel, viewModel.ModeloSel);
                decimal cantidad = viewModel.ModeloSel.Cantidad;

                ClModelo modBase;
                foreach (ClModelo modBase1 in query)
                {
                    modBase = (ClModelo)modBase1.Clone();

                    // Component quantity is scaled by the kit quantity, e.g. 2 per kit and 3 kits
                    // give 6.
                    modBase.Cantidad *= cantidad;
                    modBase.IDPedidoPreparacion = viewModel.ModeloSel.IDPedidoPreparacion;
                    modBase.NLineaPreparacion = viewModel.ModeloSel.NLineaPreparacion;
                    modBase.NSerie = viewModel.CapturaNSerieCodBAenor ? viewModel.ModeloSel.NSerieFabricante : null;
                    // A component with an empty lot takes the lot of the line being added.
                    modBase.IDLote = modBase.IDLote == "" ? modelo.IDLote : modBase.IDLote;
                    modBase.SufijoLote = viewModel.ModeloSelLote.SufijoLote;
                    modBase.Posicion = viewModel.ModeloSelLote.Posicion;
                    modBase.IDMaterialEstado = viewModel.ModeloSelLote.IDMaterialEstado;
                    modBase.IDUbicacion = viewModel.ModeloUbicacionSel.IDUbicacion;
                    modBase.CodBarras = viewModel.ntxtCantidadLote == 0 ? viewModel.CodigoBarras : viewModel.ntxtCantidadLote + " " + viewModel.CodigoBarras;

                    viewModel.AddLecturaPendiente(modBase, modBase.Cantidad);
                }
                if (viewModel.error)
                    return;
                viewModel.LineasLoteCollection.Add(viewModel.ModeloSelLote);
            }
            else
            {
                //Para materiales normales
                modelo.NSerie = viewModel.CapturaNSerieCodBAenor ? viewModel.ModeloSel.NSerieFabricante : null;
                modelo.TotalLinea = viewModel.ModeloSelLote.PendienteLinea;

                viewModel.NuevaLectura(modelo);

                if (viewModel.error)
                    return;

                viewModel.LineasLoteCollection.Add(viewModel.ModeloSelLote);
                if (viewModel.ModeloSelLote.PendienteLinea != viewModel.ntxtCantidadLote)   //cuando amplio la cantidad de lote aun falta cantidad por añadir
                {
                    viewModel.ntxtCantidad = viewModel.ModeloSelLote.PendienteLinea - viewModel.ntxtCantidadLote;
                    viewModel.ntxtCantidadLote = viewModel.ModeloSelLote.Cantidad;
                    viewModel.ModeloSelLote.Cantidad = viewModel.ModeloSelLote.Cantidad;
                    viewModel.ModeloSelLote.TotalLinea = viewModel.ModeloSelLote.TotalLinea;
                    viewModel.ModeloSelLote.PendienteLinea -= viewModel.ntxtCantidadLote;
                    viewModel.ModeloSelLote.NLinea += 1;
                    viewModel.NuevaLectura(viewModel.ModeloSelLote);
                }
                else
                {
                    if (viewModel.ntxtCantidad == viewModel.ntxtCantidadLote || viewModel.ntxtCantidadLote == viewModel.ModeloSelLote.Cantidad)       //CASO ERRONEO Pendiente y lo que aporta el lote coinciden
                    {
                        App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Error en cantidad", "ACEPTAR");
                        return;
                    }
                    viewModel.ntxtCantidadLote = viewModel.ModeloSelLote.PendienteLinea - viewModel.ntxtCantidadLote;
                }
            }


            //Paso 4: Actualizar valores pantalla
            viewModel.IDLote = viewModel.ModeloSelLote.IDLote;
            viewModel.SufijoLote = viewModel.ModeloSelLote.SufijoLote;
            viewModel.FechaCaducidad = viewModel.ModeloSelLote.FechaCaducidad == null ? DateTime.Now : viewModel.ModeloSelLote.FechaCaducidad.Value;

            if (!Global.PUsarCaducidad || viewModel.CapturaNSerie)
                datFechaCaducidad.IsEnabled = false;
            else
                datFechaCaducidad.IsEnabled = true;

            if (viewModel.CapturaNSerieAscii || viewModel.CapturaNSerieCodBAenor || viewModel.ModeloSelLote.IDMaterialEstado != "" || viewModel.ModeloSelLote.Posicion != "")
                zonaNSerie.IsVisible = true;
            else
            {
                zonaNSerie.IsVisible = false;
                zonaLotes.IsVisible = true;
                inptMatricula.IsVisible = false;
            }
            txtNSerie.Text = viewModel.StrNSerie;
            datFechaCaducidad.NullableDate = viewModel.FechaCaducidad.Date;
            Global.PUbicacionSel = viewModel.ModeloUbicacionSel.IDUbicacion;
            // Same rule as on reception: a lot quantity of 0 or less means there are no lots, so
            // the quantity is moved into the lot field.
            if (viewModel.ntxtCantidadLote <= 0)    //en caso no lote esta cantidad llega como 0
            {
                viewModel.ntxtCantidadLote = viewModel.ntxtCantidad;
                viewModel.ntxtCantidad = 0;
                viewModel.sfTxtCantidadAsignada = 0;
            }
            else if (viewModel.EsLote)
                viewModel.ntxtCantidadActual = viewModel.ModeloStock.Cantidad;

            CerrarCapturaModelo();
        }


        void CargarPendCollection()
        {
            // The collection is replaced right after being cleared, so bindings receive a new
            // instance.
            viewModel.ListaLeidosCollection.Clear();
            if (Global.PEstadoSel != 0)
                viewModel.ListaLeidosCollection = new ObservableCollection<ClModelo>(viewModel.pedidoInventario.GetListaLeidosConEstados(Global.PEmpresaSel, Global.PGR_RecepcionMaterial, Global.PGC_ArticuloEstado, Global.PEstadoSel));
            else
                viewModel.ListaLeidosCollection = new ObservableCollection<ClModelo>(viewModel.pedidoInventario.GetListaLeidos(Global.PEmpresaSel, viewModel.EditMode ? "'" + Global.PGR_AjusteStockConteo + "','" + Global.PGR_RecepcionMaterial + "'" : Global.PGR_RecepcionMaterial));
            
            viewModel.MensajeLbl = "Lecturas en curso: " + viewModel.ListaLeidosCollection.Count;
        }

        private async void txtMatricula_Completed(object sender, EventArgs e)
        {
            // Plate reads are only handled in access mode 0.
            if (String.IsNullOrWhiteSpace(txtMatricula.Text) || Global.PAccesoFormulario != 0)
                return;

            // The entry stays disabled while the plate read is recorded, so the read is not sent
            // twice.
            txtMatricula.IsEnabled = false;

            //Paso 1: Obtenemos el material
            viewModel.ModeloSel = viewModel.LineasAjusteLote.Where(x => x.IDMaterial == viewModel.ModeloSel.IDMaterial).FirstOrDefault();

            //Paso 2a: Actualizar linea
            ClModelo modelo = new ClModelo();
            modelo.IDEmpresa = viewModel.ModeloSel.IDEmpresa;
            modelo.IDPedidoInventarioDet = viewModel.ModeloSel.IDPedidoInventarioDet;
            modelo.IDPedidoInventario = viewModel.ModeloSel.IDPedidoInventario;
            modelo.NLinea = viewModel.ModeloSel.NLinea;
            modelo.CodBarras = txtMatricula.Text;
            modelo.TipoLectura = Global.PGR_MatriculaMercancia;

            viewModel.NuevaLectura(modelo, false);
            if (viewModel.error)
            {
                viewModel.MensajeError = "No se añadió la lectura local";
                ClGlobal.MensajeFalloEnvioRed(viewModel.MensajeError);
                // The error flag is reset after the message, so later steps are not blocked by
                // this read.
                viewModel.error = false;
            }

            string _matricula = txtMatricula.Text;

            txtMatricula.Text = null;
            txtMatricula.IsEnabled = true;
            ((AjustePage)this).FindByName<Entry>("txtMatricula").Focus();


            //Paso 4: Actualizar la lista de pendientes
            CargarPendCollection();
            CerrarCapturaModelo();

            // The page closes once the material no longer appears among the pending reads.
            if (viewModel.ListaLeidosCollection.Where(x => x.IDMaterial == viewModel.ModeloSel.IDMaterial).FirstOrDefault() == null)
                MainPage.NavPage.PopAsync();
        }

        void txtMatricula_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            ((Entry)sender).TextColor = Color.Black;
            if (!viewModel.hastSearchBusy)
                viewModel.SearchMatriculaDebounce();
        }

        bool NSerieByCodBarras()
        {
            if (!Global.PGestLotes)
                return false;
            // Serial numbers count as coming from barcodes when lot handling is on and any lot
            // line has a manufacturer serial.
            if (viewModel.LineasAjusteLote != null && viewModel.LineasAjusteLote.Count > 0 && viewModel.LineasAjusteLote.Where(x => x.NSerieFabricante != null).FirstOrDefault() != null)
                return true;

            return false;
        }

        //Leectura de matricula desde almacen unico en configuracion
        public void AutoMatLeido()
        {
            txtMatricula_Completed(this, null);
            viewModel.SearchLECollection.Clear();
        }

        void txtNSerie_Completed(System.Object sender, System.EventArgs e)
        {
            viewModel.StrNSerie = txtNSerie.Text;

            // With lot handling and a manufacturer serial, each serial is exactly one unit.
            if (NSerieByCodBarras()) //Caso gestion lotes y tenemos nserie, rellenamos de forma automatica
                viewModel.ntxtCantidadLote = 1;
        }

        void txtLote_Completed(System.Object sender, System.EventArgs e)
        {
        }

        void txtLote_TextChanged(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            viewModel.SearchLoteDebounce();
        }

        void ntxtCantidad_Completed(System.Object sender, System.EventArgs e)
        {
            // For lot-managed stock that is 0 or less, a positive quantity is reset to 0 when all
            // of these hold: the order is not a production order, a lot is selected, the lot type
            // is SL, and the adjustment state matches.
            if (viewModel.ModeloStock.Cantidad <= 0 && viewModel.ModeloStock.EsLote &&
                viewModel.ModeloSel.EsPedidoProduccion != true &&
                Global.ILoteSelSel != -1 && Global.PTipoLoteMaterial == Global.PGLP_SL &&
                Global.PAjuState == Global.GR_TarestArisa && viewModel.ntxtCantidad > 0)
            {
                ntxtCantidad.Value = 0;

                //si no estamos en modo inventario, controlamos el stock negativo
                if (Global.PInventarioActivo)
                {
                    //Si solo gestiona 1 almacen o estamos en modo
                    //inventario no dejamos leer el material si no controla lote o no tiene stock
                    if (ClGlobal.PermiteStockCero())
                    {
                        //Nos aseguramos que no se haya mostrado el mensaje de stock 0
                        if (Global.PStockCero == false)
                        {
                            // Re-entering the material code runs the search again when stock zero
                            // is allowed and its message has not been shown.
                            txtCodBarras.Text = viewModel.ModeloStock.IDMaterial;
                        }
                    }
                }
            }
            else if(viewModel.ModeloSelLote != null)
            { 
                // A quantity above the lot's pending quantity is reset, and the material code is
                // entered again.
                if (viewModel.ntxtCantidad > viewModel.ModeloSelLote.PendienteLinea)
                {
                    ntxtCantidad.Value = 0;
                  txtCodBarras.Text = viewModel.ModeloStock.IDMaterial;
                }
            }

            if (viewModel.EditMode)
            {
                if (txtMatricula.IsVisible == true)
                    ((AjustePage)this).FindByName<Entry>("txtMatricula").Focus();
            }
            else
                ((AjustePage)this).FindByName<Entry>("txtCodBarras").Focus();
        }

        async void ntxtCantidadLote_Completed(System.Object sender, System.EventArgs e)
        {
            //El campo cantidad no se puede rellenar si tiene información y esta a 0 y añadimos lote
            if (viewModel.ntxtCantidad == Convert.ToDecimal(((Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox)sender).Value) && viewModel.ntxtCantidad > 0 && viewModel.ntxtCantidadLote == 0)
                viewModel.ntxtCantidad = 0;
            
            // The lot quantity is rejected when any of these holds: it is negative, it exceeds the
            // pending quantity (except with serial codes), it exceeds a positive typed quantity,
            // or the current stock is above the maximum allowed for it.
            if ((viewModel.ntxtCantidadLote < 0) ||
                (viewModel.ModeloSelLote != null && !viewModel.CapturaNSerieCodBAenor && viewModel.ntxtCantidadLote > viewModel.ModeloSelLote.PendienteLinea) ||
                (viewModel.ntxtCantidad > 0 && viewModel.ntxtCantidadLote > viewModel.ntxtCantidad) ||
                (viewModel.ntxtCantidadActual > CantidadMaximoStock(viewModel.ntxtCantidadLote)))
            {
                App.Current.MainPage.DisplayAlert("ALERTA", "CANTIDAD SUPERIOR A LA PERMITIDA", "ACEPTAR");
                ntxtCantidadLote.Value = 0;
            }
            else if (viewModel.CapturaNSerieCodBAenor)
            {
                // With serial codes, the lot quantity is always reset to 0.
                viewModel.ntxtCantidadLote = 0;
            }
        }

        private decimal CantidadMaximoStock(decimal cantidad)
        {
            // This returns the quantity when the material has not been read yet or the activity is
            // a reception. It returns 0 when nothing has been read or the activity is an inventory
            // adjustment.
            if (viewModel.ListaLeidosCollection.LongCount() > 0)
            {
                var leido = viewModel.ListaLeidosCollection.Where(x => x.IDMaterial == viewModel.ModeloSel.IDMaterial).FirstOrDefault();
                if (leido == null)
                    return cantidad;
                else
                {
                    if (viewModel.ActividadSYDALOR == Global.GC_AjusteInventario)
                    {
                    }
                    else    //El caso de recepcion recepcion
                    {
                        // On reception, the stock model is cleared before returning.
                        viewModel.ModeloStock = null;
                        return cantidad;
                    }
                }

            }
            return 0;
        }

        void btnCancelarCB_Clicked(System.Object sender, System.EventArgs e)
        {
            if (String.IsNullOrWhiteSpace(viewModel.ModeloSel.IDMaterial))
                return;

            viewModel.Izquierda = false;
            viewModel.Derecha = false;

            if (Global.PAccesoFormulario != 0)
            {
                if (viewModel.ListaLeidosCollection.Where(x => x.IDMaterial == viewModel.ModeloSel.IDMaterial).FirstOrDefault() != null) //Eliminar si ya fue añadido
                {
                    viewModel.ListaLeidosCollection.Remove(viewModel.ListaLeidosCollection.Where(x => x.IDMaterial == viewModel.ModeloSel.IDMaterial).FirstOrDefault());
                    viewModel.EliminarLectura(viewModel.ModeloSel);
                }
            }
            CerrarCapturaModelo();
        }

        private async void btnAceptarLineaLote_Clicked(object sender, EventArgs e)
        {
            if (viewModel.TratarMaxiboxx)
            {
                // With MAXIBOXX handling on, the lot quantity may not exceed what is still
                // pending. If it does, the whole addition stops before any field is touched.
                if (viewModel.ntxtCantidadLote > viewModel.ModeloSelLote.PendienteLinea)
                {
                    viewModel.MensajeError = "Cantidad superior a lo pendiente, proceso anulado";
                    App.Current.MainPage.DisplayAlert("INFORMACIÓN", viewModel.MensajeError, "ACEPTAR");
                    return;
                }
                else
                {
                    // When there is no serial number, the text is "MAXIBOXX" + suffix + "-" +
                    // quantity, e.g. suffix "A" and 4 units give "MAXIBOXXA-4". With a serial
                    // number, a "/" and the serial come first: "MAXIBOXX/S1A-4".
                    if (viewModel.StrNSerie == "")       //cuando vacio de sufijo
                        txtNSerie.Text = "MAXIBOXX" + viewModel.SufijoLote + "-" + viewModel.ntxtCantidadLote;
                    else
                        txtNSerie.Text = "MAXIBOXX/" + viewModel.StrNSerie + viewModel.SufijoLote + "-" + viewModel.ntxtCantidadLote;
                    viewModel.EsMaxiboxx = true;
                }
            }
            viewModel.ModeloSelLote.NSerie = viewModel.StrNSerie;
            viewModel.ModeloSelLote.IDLote = viewModel.ModeloSelLote.IDLote == null ? "" : viewModel.ModeloSelLote.IDLote.Trim();
            viewModel.ModeloSelLote.SufijoLote = viewModel.ModeloSelLote.SufijoLote == null ? "" : viewModel.ModeloSelLote.SufijoLote.Trim();
            viewModel.ModeloSelLote.FechaCaducidad = viewModel.FechaCaducidad;


            //Obtenemos la ultima linea
            int _IDLineaLocal1;
            if (Global.PAccesoFormulario == 0)
            { 
                _IDLineaLocal1 = viewModel.ModeloSel.IDPedidoInventarioDet;
            }
            else
            {
                try
                {
                    // Max throws on an empty collection. The catch turns that into 0, so the first
                    // lot line falls back to the detail id of the selected model below.
                    _IDLineaLocal1 = viewModel.LineasLoteCollection.Max(x => x.IDPedidoInventarioDet);
                }
                catch(Exception ex)
                {
                    _IDLineaLocal1 = 0;
                }

                if(_IDLineaLocal1 == 0)
                    _IDLineaLocal1 = viewModel.ModeloSel.IDPedidoInventarioDet;
            }
            
            viewModel.ModeloSelLote.IDUbicacion = viewModel.ModeloUbicacionSel == null ? "" : viewModel.ModeloUbicacionSel.IDUbicacion;
            // The new detail id is one above the highest seen. For example, lot lines with detail
            // ids 7 and 9 give 10 here.
            viewModel.ModeloSelLote.IDPedidoInventarioDet = ++_IDLineaLocal1;

            if (Global.PInventarioForzado)
            {
                // In forced inventory mode the global counter wins over the computed id. It is
                // used first and then incremented, so the next lot line gets the following value.
                viewModel.ModeloSelLote.IDPedidoInventarioDet = Global.PIDInvDetTop;
                Global.PIDInvDetTop++;
            }

            viewModel.ilinea++;
            viewModel.ModeloSelLote.NLinea = viewModel.ilinea;
            viewModel.ModeloSelLote.CorrigeError = true;

            // The limit is the pending quantity, or the lot's own quantity when nothing is pending
            // (0). For example, pending 0 with lot quantity 6 rejects 7 but accepts 6.
            if (viewModel.ntxtCantidadLote > (viewModel.ModeloSelLote.PendienteLinea == 0 ? viewModel.ModeloSelLote.Cantidad : viewModel.ModeloSelLote.PendienteLinea))
            {
                App.Current.MainPage.DisplayAlert("INFORMACIÓN", "La cantidad lote supera lo pendiente", "ACEPTAR");
                return;
            }
            // This takes the smaller of the lot quantity and the pending quantity. For example,
            // Cantidad 3 and PendienteLinea 5 give a cap of 3, so a lot entry of 4 is rejected.
            decimal _cantLinea = viewModel.ModeloSelLote.PendienteLinea;
            if (viewModel.ModeloSelLote.Cantidad < viewModel.ModeloSelLote.PendienteLinea)
                _cantLinea = viewModel.ModeloSelLote.Cantidad;

            if (_cantLinea < viewModel.ntxtCantidadLote)
            {
                App.Current.MainPage.DisplayAlert("INFORMACIÓN", "Cantidad superior en Lote, a lo marcado por la linea", "ACEPTAR");
                return;
            }

            viewModel.ModeloSelLote.Cantidad = viewModel.ntxtCantidadLote;
            // MAXIBOXX lines close on their own quantity. Every other line keeps the pending
            // quantity as its total.
            viewModel.ModeloSelLote.TotalLinea = viewModel.ModeloSelLote.NSerie.Contains("MAXIBOXX") ? viewModel.ModeloSelLote.Cantidad : viewModel.ModeloSelLote.PendienteLinea;

            viewModel.AsignarMaterialLinea1();
            viewModel.LineasLoteCollection.Add(viewModel.ModeloSelLote);
            if (Global.PAccesoFormulario != 0)
            {
                //Actualizamos las lecturas pendientes
                viewModel.SearchLecturaCB();
                viewModel.RecalcularCantidades();
                viewModel.CodigoBarras = "";

                txtCodBarras.Focus();
            }
            ClModelo _modelo = new ClModelo();
            _modelo = (ClModelo)viewModel.ModeloSel.Clone();
            viewModel.ModeloSel.CorrigeError = true;
            // The read stored for this lot is prefixed with the lot quantity, e.g. 4 units give "4
            // " followed by the code.
            _modelo.CodBarrasLinea = viewModel.ntxtCantidadLote + " " + viewModel.ModeloSelLote.CodBarras;
            _modelo.CodBarras = viewModel.ntxtCantidadLote + " " + viewModel.ModeloSel.CodBarras;
            viewModel.NuevaLectura(_modelo);

            // After adding a lot, the lot field is preloaded with what is still pending on the
            // line.
            viewModel.ntxtCantidadLote = viewModel.ModeloSelLote.PendienteLinea;

            if (viewModel.ModeloSelLote.IDMaterialEstado != "" || viewModel.ModeloSelLote.Posicion != "")
                zonaNSerie.IsVisible = true;
            else
                zonaNSerie.IsVisible = false;

            viewModel.CodigoBarras = "";
            if (!viewModel.AutocargarLineasPendientes)
            {
                txtNSerie.Focus();
                return;
            }
            else
            {
                List<ClModelo> resumenCollection = viewModel.pedidoInventario.GetListaLeidos(Global.PEmpresaSel, Global.PGR_RecepcionMaterial);

                ClModelo item = resumenCollection.Where(x => x.IDMaterial == viewModel.ModeloSel.IDMaterial).FirstOrDefault();
                if (item != null)
                {
                    ClModelo _item = item.Clone() as ClModelo;
                    _item.NSerie = null;
                    _item.Cantidad = _item.Cantidad - _item.PendienteLinea;
                    // The text is cleared first so that setting the same code again still raises
                    // TextChanged and starts a new search.
                    txtCodBarras.Text = "";
                    txtCodBarras.Text = _item.CodBarras;
                }
                else
                {
                    cmbUbicacion.Focus();
                }
            }

            CapturarPerso(viewModel.ObtenerTipoCaptura);
        }

         private void btnCancelarLineaLote_Clicked(System.Object sender, System.EventArgs e)
        {   
            //Paso 3: Actualizar la lista de pendientes
            CargarPendCollection();

            //Paso 4: Cerrar formulario captura modelo
            CerrarCapturaModelo();

            CapturarPerso(viewModel.ObtenerTipoCaptura);
        }

        private void CapturarPerso(int tipoCaptura)
        {
            // Focus is only moved for capture type 1.
            if(tipoCaptura != 1)
                return;

            if (txtMatricula.IsVisible == true)
            {
                txtMatricula.Focus(); ;
                return;
            }

            // With no lot quantity the next scan goes to the barcode field; otherwise it goes to
            // the serial number.
            if (viewModel.ntxtCantidadLote == 0)
                txtCodBarras.Focus();
            else
                txtNSerie.Focus();
        }

        public void listView_SwipeEnded(System.Object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            vm = viewModel;
            // A swipe that ends with option 0 is treated like a fresh one (-1), so the swiped item
            // is still captured.
            if (vm.OpcionSelLote == 0)
                vm.OpcionSelLote = -1;

            switch (vm.OpcionSelLote)
            {
                case -1:
                    vm.OpcionSelLote = 0;
                    // The swiped row is kept as the helper model for the swipe actions. The option
                    // is reset to 0 afterwards.
                    viewModel.ModeloHelper = (ClModelo)e.ItemData;
                    break;
            }

            vm.OpcionSelLote = 0;
        }


        public void listView_Swiping(System.Object sender, Syncfusion.ListView.XForms.SwipingEventArgs e)
        {
            vm = viewModel;

            if (listView.SwipeOffset == 0)
                return;

            // Swiping is turned off while the right template is swapped in and turned back on
            // afterwards.
            listView.AllowSwiping = false;

            // The direction is compared by its enum name.
            if (e.Direction.ToString() == "Right")
            {
                vm.Izquierda = false;
                vm.Derecha = true;

                listView.RightSwipeTemplate = (Xamarin.Forms.DataTemplate)RightSwipeTemplate;
            }
            else
            {
                vm.Izquierda = true;
                vm.Derecha = false;
            }
            listView.AllowSwiping = true;
        }


        public void listView_SwipeStarted(System.Object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            vm = viewModel;
            // Each swipe starts with option -1, which SwipeEnded uses to capture the swiped row.
            vm.OpcionSelLote = -1;
        }

    }


    public partial class AjustePage : ContentPage  //Script simplificación Xaml
    {
        #region Instance Fields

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
        /// The page is built in code. Every named control is registered in a name scope so
        /// FindByName, as used by the focus calls, finds it.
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
            zonaLotes.Children.Add(zonaBotonesCB);

            var zonaBotonesLote = CrearZonaBotones();
            btnAceptarLineaLote = CrearBoton("Añadir Lote", 150, btnAceptarLineaLote_Clicked);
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
            RightSwipeTemplate = new DataTemplate(CargarPlantillaSwipe);
            listView.RightSwipeTemplate = RightSwipeTemplate;
            ItemTemplate = new DataTemplate(CargarPlantillaLinea);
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

            contenido.Children.Add(panel);

            var rejilla = new Grid();
            rejilla.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rejilla.Children.Add(contenido);

            Content = new ScrollView { Content = rejilla };

            var nombres = new Xamarin.Forms.Internals.NameScope();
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

        private static double AlturaPorPlataforma(double resto, double ios)
        {
            // iOS uses the second, smaller height. Every other platform uses the first.
            return Device.RuntimePlatform == Device.iOS ? ios : resto;
        }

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

        private static Syncfusion.SfNumericTextBox.XForms.SfNumericTextBox CrearNumerico(double tamanoFuente)
        {
            // Numeric boxes start at 0, parse decimals and select all on focus, so a scan or entry
            // overwrites the old value.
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
            // The button style is read from the merged theme dictionaries, which must be loaded
            // before any button is created.
            boton.Style = (Style)Resources["SfButtonStyle"];
            boton.Text = texto;
            boton.WidthRequest = ancho;
            boton.Clicked += pulsado;
            boton.CornerRadius = new Thickness(5);
            return boton;
        }

        private static Thickness MargenOrientacion(Syncfusion.XForms.Core.OnPlatformOrientationThickness margen, BindableObject destino)
        {
            // OnPlatformOrientationThickness is a markup extension, so it is resolved by hand
            // here. ProvideValue gets a service provider that names the target object and its
            // Margin property, which lets it pick the thickness for the current device and
            // orientation.
            return (Thickness)((Xamarin.Forms.Xaml.IMarkupExtension)margen).ProvideValue(new DestinoMargen(destino));
        }

        /// <summary>
        /// This is a minimal IServiceProvider that stands in for the XAML loader when a markup
        /// extension is evaluated from code. It serves itself as the provide-value target.
        /// </summary>
        private class DestinoMargen : IServiceProvider, Xamarin.Forms.Xaml.IProvideValueTarget
        {
            public DestinoMargen(object destino)
            {
                TargetObject = destino;
            }

            public object TargetObject { get; }

            public object TargetProperty => View.MarginProperty;

            public object GetService(Type serviceType)
            {
                // Only IProvideValueTarget is served. Every other service request gets null, so
                // the extension can only use the target object and property given here.
                return serviceType == typeof(Xamarin.Forms.Xaml.IProvideValueTarget) ? this : null;
            }
        }
    }
}
