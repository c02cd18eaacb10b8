/*
 * Code-behind for a page listing sales orders. The constructor makes a new view model the binding
 * context and adds one toolbar item that reloads the items. Items also load on appearing when the
 * list is empty. Each search bar text change installs a predicate on the list's data source that
 * matches, ignoring case, the order number, customer description or customer order reference.
 * Tapping a record opens a detail page bound to a new view model built from that order, and
 * failures are shown in an alert and reported to App Center.
 */
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models.Ventas;
using TorvaRen.SYDALOR.ViewModels.Ventas;
using Microsoft.AppCenter.Crashes;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Views.Ventas
{
    public partial class PedidoVentaPage : ContentPage
    {
        /// <summary>
        /// Reread from BindingContext before each use in the handlers, so it follows a replaced
        /// binding context.
        /// </summary>
        PedidoVentaViewModel viewModel;
        /// <summary>
        /// Set by OnFilterTextChanged; FilterPedidosVenta reads its text, so it must be set before
        /// the filter runs.
        /// </summary>
        SearchBar searchBar;

        public PedidoVentaPage()
        {
            InitializeComponent();
            this.BindingContext = new PedidoVentaViewModel();
            this.viewModel = (PedidoVentaViewModel)BindingContext;

            SetToolBarItems();
        }

        void SetToolBarItems() {
            // Clearing first means repeated calls leave a single refresh item.
            ToolbarItems.Clear();

            // Adicionar ToolbarItem de Actualizar
            ToolbarItems.Add(GetRefreshToolBarItem());
        }

        ToolbarItem GetRefreshToolBarItem()
        {
            var refreshToolBarItem = new ToolbarItem();

            refreshToolBarItem.Text = "Actualizar";

            refreshToolBarItem.IconImageSource = new FontImageSource
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                Size = 30,
                Color = Color.White,
                Glyph = "\uF450"
            };

            refreshToolBarItem.Clicked += RefreshToolBarItem_Clicked;

            return refreshToolBarItem;
        }

        void RefreshToolBarItem_Clicked(object sender, System.EventArgs e)
        {
            viewModel = (PedidoVentaViewModel)BindingContext;
            viewModel.LoadItemsCommand.Execute(null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel = (PedidoVentaViewModel)BindingContext;

            // Loads only when the list is empty, so coming back from the detail page keeps the
            // current items.
            if (listView.DataSource.Items.Count == 0)
            {
                viewModel.LoadItemsCommand.Execute(null);
            }
        }

        void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            searchBar = sender as SearchBar;
            if (listView.DataSource != null)
            {
                listView.DataSource.Filter = FilterPedidosVenta;
                listView.DataSource.RefreshFilter();
            }
        }

        bool FilterPedidosVenta(object obj)
        {
            // With no search bar or null text, every item passes and the full list shows.
            if (searchBar == null || searchBar.Text == null)
                return true;

            PedidoVenta pedidoFiltrado = obj as PedidoVenta;

            // Writes an empty string into the item itself so the Contains call below does not fail
            // on a null.
            if (pedidoFiltrado.PedidoCliente == null)
                pedidoFiltrado.PedidoCliente = string.Empty;

            // Both sides are lowercased, so text "ab" matches an NPedido of "AB-12".
            if ((pedidoFiltrado.NPedido.ToLower().Contains(searchBar.Text.ToLower()))
                || (pedidoFiltrado.DescCliente.ToLower().Contains(searchBar.Text.ToLower()))
                || (pedidoFiltrado.PedidoCliente.ToLower().Contains(searchBar.Text.ToLower())))
                return true;
            else
                return false;
        }

        async void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            try
            {
                // Only data records open a detail page; other item types are ignored.
                if (e.ItemType == ItemType.Record)
                {
                    var itemSelected = (PedidoVenta)e.ItemData;

                    // The HUD stays up until the push finishes or throws, then is disposed.
                    using (new HUD("Cargando Pedido de Venta..."))
                    {
                        var detalleViewModel = new PedidoVentaViewModel(itemSelected)
                        {
                            Navigation = this.Navigation
                        };

                        PedidoVentaDetallePage appPage = new PedidoVentaDetallePage
                        {
                            BindingContext = detalleViewModel
                        };
                        await Navigation.PushAsync(appPage);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The message is shown first, then the exception is sent to crash tracking.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("ERROR", ex.Message, "OK");
                Crashes.TrackError(ex);
            }
        }
    }
}
