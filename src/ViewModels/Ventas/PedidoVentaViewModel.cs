/*
 * Loads PedidoVenta records and their PedidoVentaLinea lines for binding, and opens the available
 * ArticuloStock locations of a chosen line. LoadItemsCommand fills PedidosCollection from
 * VentasService.GetPedidos. LoadLineasItemsCommand fills LineasPedidosCollection with the lines of
 * the order given to the constructor. LoadUbicacionesDisponiblesLineasItemsCommand copies a line's
 * UbicacionesDisponibles into a collection handed to a modal UbicacionesDisponiblesPage. Both
 * loads share the IsBusy flag, so only one runs at a time and a second call made meanwhile returns
 * without loading.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models.Stocks;
using TorvaRen.SYDALOR.Models.Ventas;
using TorvaRen.SYDALOR.Services;
using TorvaRen.SYDALOR.Views.Ventas;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Syncfusion.DataSource.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TorvaRen.SYDALOR.ViewModels.Ventas
{
    public class PedidoVentaViewModel : BaseViewModel
    {
        ObservableCollection<PedidoVenta> pedidosCollection;
        public Command LoadItemsCommand { get; set; }

        ObservableCollection<PedidoVentaLinea> lineasPedidosCollection;
        public Command LoadLineasItemsCommand { get; set; }


        /// <summary>
        /// Set only by the second constructor and exposed read-only, so the order whose lines are
        /// loaded can't change during the view model's life.
        /// </summary>
        PedidoVenta _pedidoSeleccionado;

        //ubicaciones Disponibles de la linea seleccionada
        public ObservableCollection<ArticuloStock> _ubicacionesDisponiblesLinea;
        /// <summary>
        /// Takes the chosen item as its command parameter.
        /// </summary>
        public Command LoadUbicacionesDisponiblesLineasItemsCommand { get; set; }



        public ObservableCollection<PedidoVenta> PedidosCollection
        {
            get
            {
                return pedidosCollection;
            }

            set
            {
                pedidosCollection = value;
                OnPropertyChanged("PedidosCollection");
            }
        }

        public ObservableCollection<PedidoVentaLinea> LineasPedidosCollection
        {
            get
            {
                return lineasPedidosCollection;
            }

            set
            {
                lineasPedidosCollection = value;
                OnPropertyChanged("LineasPedidosCollection");
            }
        }


        public PedidoVenta PedidoSeleccionado
        {
            get { return _pedidoSeleccionado; }
        }

        public ObservableCollection<ArticuloStock> UbicacionesDisponiblesLinea
        {
            get { return _ubicacionesDisponiblesLinea; }
            set
            {
                _ubicacionesDisponiblesLinea = value;
                OnPropertyChanged("UbicacionesDisponiblesLinea");
            }
        }


        /// <summary>
        /// Used for the order list: wires all three commands and starts both collections empty,
        /// leaving PedidoSeleccionado null.
        /// </summary>
        public PedidoVentaViewModel()
        {
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            LoadLineasItemsCommand = new Command(async () => await ExecuteLineasLoadItemsCommand());
            LoadUbicacionesDisponiblesLineasItemsCommand = new Command(UbicacionesDisponiblesLineasLoadItemsCommand);

            PedidosCollection = new ObservableCollection<PedidoVenta>();
            LineasPedidosCollection = new ObservableCollection<PedidoVentaLinea>();
        }

        /// <summary>
        /// Used for one order's lines: LoadItemsCommand and PedidosCollection stay null here. A
        /// null order is replaced by an empty PedidoVenta so the line load can always read
        /// IDPedido.
        /// </summary>
        public PedidoVentaViewModel(PedidoVenta pedidoSeleccionado)
        {
            LoadLineasItemsCommand = new Command(async () => await ExecuteLineasLoadItemsCommand());
            LoadUbicacionesDisponiblesLineasItemsCommand = new Command(UbicacionesDisponiblesLineasLoadItemsCommand);
            LineasPedidosCollection = new ObservableCollection<PedidoVentaLinea>();

            if (pedidoSeleccionado != null)
            {
                _pedidoSeleccionado = pedidoSeleccionado;
            }
            else
            {
                _pedidoSeleccionado = new PedidoVenta();
            }
        }

        async Task ExecuteLoadItemsCommand()
        {
            // Re-entry guard: a call while a load of either kind is running does nothing.
            if (IsBusy)
                return;

            IsBusy = true;

            // IsVisible follows IsBusy only on UWP; on other platforms it is always false.
            IsVisible = Device.RuntimePlatform == Device.UWP ? IsBusy : false;

            try
            {
                // Emptied first so old rows disappear while the request runs; on success the
                // collection is then replaced, not refilled.
                PedidosCollection.Clear();

                var ventasService = new VentasService();

                var response = await ventasService.GetPedidos(false);
                if (response.IsSuccess)
                {
                    // Sorted ascending by NPedido; replacing through the setter raises the change
                    // notice the list needs to rebind.
                    PedidosCollection = response.Pedidos.OrderBy(x => x.NPedido).ToObservableCollection();
                    if (PedidosCollection.Count > 0)
                        SinRegistros = false;
                    else
                        SinRegistros = true;
                }
                else
                {
                    // Sets SinRegistros as if nothing came back, besides showing the service
                    // message.
                    SinRegistros = true;
                    await Application.Current.MainPage.DisplayAlert("Se ha producido algun error, revise la información",
                        response.Message, "OK");
                }
            }
            catch (System.Exception ex)
            {
                // On an exception SinRegistros keeps its previous value; the error is reported to
                // App Center Crashes and shown.
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Se ha producido algun error.", ex.Message, "OK");
            }

            // Reached after both success and a caught exception, releasing the guard for the next
            // load.
            IsBusy = false;

            IsVisible = Device.RuntimePlatform == Device.UWP ? IsBusy : false;
        }

        async Task ExecuteLineasLoadItemsCommand()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            IsVisible = Device.RuntimePlatform == Device.UWP ? IsBusy : false;

            try
            {
                LineasPedidosCollection.Clear();

                var ventasService = new VentasService();

                var response = await ventasService.GetLineasPedido(_pedidoSeleccionado.IDPedido, true);
                if (response.IsSuccess)
                {
                    // Highest QPendiente first, e.g. 0, 5, 2 gives 5, 2, 0; equal values keep the
                    // service order since LINQ sorting is stable.
                    LineasPedidosCollection = response.Lineas.OrderByDescending(x => x.QPendiente).ToObservableCollection();

                    if (LineasPedidosCollection.Count > 0)
                        SinRegistros = false;
                    else
                        SinRegistros = true;
                }
                else
                {
                    SinRegistros = true;
                    await Application.Current.MainPage.DisplayAlert("Se ha producido algun error, revise la información",
                        response.Message, "OK");
                }
            }
            catch (System.Exception ex)
            {
                Crashes.TrackError(ex);
                await Application.Current.MainPage.DisplayAlert("Se ha producido algun error.", ex.Message, "OK");
            }

            IsBusy = false;

            IsVisible = Device.RuntimePlatform == Device.UWP ? IsBusy : false;
        }

        /// <summary>
        /// Runs as async void from the command, so exceptions here reach no caller. The collection
        /// is replaced before the type check, so even an item of another type clears the previous
        /// line's locations.
        /// </summary>
        async void UbicacionesDisponiblesLineasLoadItemsCommand(object selectedItem)
        {
            UbicacionesDisponiblesLinea = new ObservableCollection<ArticuloStock>();

            // Exact type match: an instance of a subclass of PedidoVentaLinea is ignored as well.
            if (selectedItem.GetType() == typeof(PedidoVentaLinea))
            {
                PedidoVentaLinea line = (PedidoVentaLinea)selectedItem;

                if (line.UbicacionesDisponibles.Count > 0)
                {
                    foreach (var item in line.UbicacionesDisponibles)
                    {
                        // Added through the field: the setter already announced this collection,
                        // and each Add raises the collection's own notice.
                        _ubicacionesDisponiblesLinea.Add(item);
                    }

                    UbicacionesDisponiblesPage page = new UbicacionesDisponiblesPage();
                    // Hands the page the collection together with the line's IDArticulo and
                    // DescArticulo.
                    page.UbicacionesLibres = _ubicacionesDisponiblesLinea;
                    page.IDArticulo = line.IDArticulo;
                    page.DescArticulo = line.DescArticulo;

                    await Navigation.PushModalAsync(page);
                }
                else
                {
                    // With no locations listed, QPendiente tells the two cases apart: zero means
                    // nothing is left to serve, otherwise the article has no stock.
                    if (line.QPendiente == 0)
                    {
                        await Application.Current.MainPage.DisplayAlert("Mensaje", "No tiene pendiente servir mas unidades.",
                           "OK");
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Mensaje", "No hay stock disponible del articulo.",
                        "OK");
                    }
                }
            }
        }
    }
}
