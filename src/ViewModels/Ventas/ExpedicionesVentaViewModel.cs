/*
 * Loads PedidoVenta records through VentasService and shows the stock locations available for a
 * chosen PedidoVentaLinea. The parameterless constructor wires LoadItemsCommand, which fetches the
 * records, sorts them by NPedido and publishes them through PedidosCollection. The other
 * constructors keep a given PedidoVenta or line for views built around it.
 * LoadUbicacionesDisponiblesLineasItemsCommand takes a tapped line and copies its
 * UbicacionesDisponibles into UbicacionesDisponiblesLinea. It then opens
 * UbicacionesDisponiblesPage modally, or shows a message when the line has none.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models.Ventas;
using TorvaRen.SYDALOR.Views.Ventas;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.Services;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using System.Linq;

namespace TorvaRen.SYDALOR.ViewModels.Ventas
{
    public class ExpedicionesVentaViewModel : BaseViewModel
    {
        #region Campos
        public PedidoVentaLinea pedidoLineaSeleccionado;
        private ObservableCollection<PedidoVenta> pedidosCollection;
        private ObservableCollection<PedidoVentaLinea> lineasPedidosCollection;
        public ObservableCollection<ArticuloStock> _ubicacionesDisponiblesLinea;
        private ObservableCollection<Ubicacion> ubicacionesCollection;
        private PedidoVenta _pedidoSeleccionado;
        #endregion

        #region Propiedades
        public Command LoadItemsCommand { get; set; }

        public ObservableCollection<PedidoVenta> PedidosCollection
        {
            get { return pedidosCollection; }
            set
            {
                pedidosCollection = value;
                OnPropertyChanged("PedidosCollection");
            }
        }

        public ObservableCollection<PedidoVentaLinea> LineasPedidosCollection
        {
            get { return lineasPedidosCollection; }
            set
            {
                lineasPedidosCollection = value;
                OnPropertyChanged("LineasPedidosCollection");
            }
        }

        public Command LoadUbicacionesDisponiblesLineasItemsCommand { get; set; }

        public ObservableCollection<ArticuloStock> UbicacionesDisponiblesLinea
        {
            get { return _ubicacionesDisponiblesLinea; }
            set
            {
                _ubicacionesDisponiblesLinea = value;
                OnPropertyChanged("UbicacionesDisponiblesLinea");
            }
        }

        public ObservableCollection<Ubicacion> UbicacionesCollection
        {
            get { return ubicacionesCollection; }
            set
            {
                ubicacionesCollection = value;
                OnPropertyChanged("UbicacionesCollection");
            }
        }

        /// <summary>
        /// Set only by the PedidoVenta constructor, which replaces a null argument with a new
        /// PedidoVenta, so instances built that way never return null here.
        /// </summary>
        public PedidoVenta PedidoSeleccionado => _pedidoSeleccionado;
        #endregion

        #region Constructor - Pedido
        /// <summary>
        /// Only this constructor creates LoadItemsCommand and PedidosCollection, so loading the
        /// list works on instances built this way.
        /// </summary>
        public ExpedicionesVentaViewModel() : base()
        {
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());

            PedidosCollection = new ObservableCollection<PedidoVenta>();
            LineasPedidosCollection = new ObservableCollection<PedidoVentaLinea>();

            LoadUbicacionesDisponiblesLineasItemsCommand = new Command<object>(UbicacionesDisponiblesLineasLoadItemsCommand);
        }
        public ExpedicionesVentaViewModel(PedidoVenta pedidoSeleccionado) : base()
        {
            LineasPedidosCollection = new ObservableCollection<PedidoVentaLinea>();

            LoadUbicacionesDisponiblesLineasItemsCommand = new Command<object>(UbicacionesDisponiblesLineasLoadItemsCommand);

            if (pedidoSeleccionado != null)
            {
                _pedidoSeleccionado = pedidoSeleccionado;
            }
            else
            {
                _pedidoSeleccionado = new PedidoVenta();
            }

        }
        #endregion

        #region Constructor - Linea Pedido
        /// <summary>
        /// Sets only the selected line field; no command or collection is created here.
        /// </summary>
        public ExpedicionesVentaViewModel(PedidoVentaLinea lineaPedidoSeleccionado) : base()
        {
            pedidoLineaSeleccionado = lineaPedidoSeleccionado;
        }
        #endregion

        #region Métodos
        /// <summary>
        /// The IsBusy guard makes a call that comes in while a load is running return at once.
        /// IsVisible follows IsBusy on UWP and is false on every other platform.
        /// </summary>
        async Task ExecuteLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;
            IsVisible = Device.RuntimePlatform == Device.UWP ? IsBusy : false;

            try
            {
                // Clearing first empties the bound list while the service call is awaited. The
                // sorted result then replaces the instance through the setter, which raises
                // PropertyChanged.
                PedidosCollection.Clear();
                VentasService service = new VentasService();


                ResponsePedidoVenta pedidos = await service.GetPedidos(true);

                if (pedidos.IsSuccess)
                {
                    PedidosCollection = pedidos.Pedidos.OrderBy(x => x.NPedido).ToObservableCollection();

                    // An empty result sets SinRegistros, so the empty state shows.
                    SinRegistros = PedidosCollection.Count > 0 ? false : true;
                }
                else
                {
                    SinRegistros = true;
                    // Concatenating with an empty string turns a null service message into empty
                    // text for the alert.
                    await Application.Current.MainPage.DisplayAlert($"Se ha producido algun error, revise la información", "" + pedidos.Message, "OK");
                }
            }
            catch (Exception ex)
            {
                // Errors are reported to App Center Crashes and shown to the user; SinRegistros
                // keeps its previous value on this path.
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Se ha producido algun error.", "" + ex.Message, "OK");
            }
            // Runs after the try/catch, so the busy guard is released after a success, a failed
            // response or a caught exception.
            IsBusy = false;
            IsVisible = Device.RuntimePlatform == Device.UWP ? IsBusy : false;
        }

        /// <summary>
        /// Declared async void because Command&lt;object&gt; takes an Action, so exceptions here
        /// reach no caller. Only an argument whose runtime type is exactly PedidoVentaLinea is
        /// handled; a subclass or any other type only resets the location list.
        /// </summary>
        async void UbicacionesDisponiblesLineasLoadItemsCommand(object selectedItem)
        {
            // Assigning through the property raises PropertyChanged for a fresh, empty list before
            // items are added through the backing field.
            UbicacionesDisponiblesLinea = new ObservableCollection<ArticuloStock>();

            if (selectedItem.GetType() == typeof(PedidoVentaLinea))
            {
                PedidoVentaLinea selectLineaPedido = (PedidoVentaLinea)selectedItem;
                if (selectLineaPedido.UbicacionesDisponibles.Count > 0)
                {
                    foreach (var ubicacion in selectLineaPedido.UbicacionesDisponibles)
                    {
                        _ubicacionesDisponiblesLinea.Add(ubicacion);
                    }

                    UbicacionesDisponiblesPage contenidoLineasPage = new UbicacionesDisponiblesPage();
                    contenidoLineasPage.UbicacionesLibres = _ubicacionesDisponiblesLinea;
                    contenidoLineasPage.IDArticulo = selectLineaPedido.IDArticulo;
                    contenidoLineasPage.DescArticulo = selectLineaPedido.DescArticulo;
                    await Navigation.PushModalAsync(contenidoLineasPage);
                }
                else
                {
                    // Reached when the line has no locations. QPendiente of 0 gives the
                    // nothing-pending message, and any other value, such as 3, gives the no-stock
                    // message.
                    if(selectLineaPedido.QPendiente == 0)
                    {
                        await Application.Current.MainPage.DisplayAlert($"Mensaje", "No tiene pendiente servir mas unidades.", "OK");
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert($"Mensaje", "No hay stock disponible del articulo.", "OK");
                    }
                    
                }
            }
        }
        #endregion
    }
}
