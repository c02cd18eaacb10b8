/*
 * Shows sales orders in a Syncfusion list whose items come from ExpedicionesVentaViewModel,
 * reloading them through LoadItemsCommand each time the page appears and when the toolbar refresh
 * button is pressed. Text typed in a search bar narrows the list through a filter predicate.
 * Tapping an order opens ExpedicionesVentaLineaPage with a new view model built from that order.
 */
using TorvaRen.SYDALOR.Controls;
using TorvaRen.SYDALOR.Interfaces;
using TorvaRen.SYDALOR.Models.Ventas;
using TorvaRen.SYDALOR.ViewModels.Ventas;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Syncfusion.ListView.XForms;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Ventas
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpedicionesVentaPage : ContentPage
    {
        /// <summary>
        /// Re-read from BindingContext before each load, so it always follows the current binding
        /// context.
        /// </summary>
        ExpedicionesVentaViewModel viewModel;
        /// <summary>
        /// The last SearchBar that raised a text change; FilterPedidosVenta reads its text on every
        /// filter pass.
        /// </summary>
        SearchBar searchBar;

        public ExpedicionesVentaPage()
        {
            InitializeComponent();

            BindingContext = new ExpedicionesVentaViewModel();
            viewModel = (ExpedicionesVentaViewModel)BindingContext;

            // Creamos los botones del ToolbarItems
            SetToolBarItems();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loading on every appearance also refreshes the list when the user comes back from
            // the line page.
            viewModel = (ExpedicionesVentaViewModel)BindingContext;
            viewModel.LoadItemsCommand.Execute(null);
        }

        #region Filtros
        private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            searchBar = sender as SearchBar;
            // Before the list has a data source there is nothing to filter, so the keystroke is
            // ignored.
            if (listView.DataSource != null)
            {
                // The predicate is reassigned on each keystroke, and RefreshFilter runs it again
                // against every item.
                listView.DataSource.Filter = FilterPedidosVenta;
                listView.DataSource.RefreshFilter();
            }
        }

        private bool FilterPedidosVenta(object obj)
        {
            // Null text lets every order through; empty text does too, because Contains("") is
            // true.
            if (searchBar == null || searchBar.Text == null)
            {
                return true;
            }
            else
            {
                var pedidoFiltrado = obj as PedidoVenta;

                // Writes an empty string into the order itself so the Contains call below has a
                // string to work on.
                if (pedidoFiltrado.PedidoCliente == null)
                {
                    pedidoFiltrado.PedidoCliente = string.Empty;
                }

                // Case-insensitive, because both sides are lowercased: the text "ab" matches an
                // NPedido of "PV-AB12".
                if (pedidoFiltrado.NPedido.ToLower().Contains(searchBar.Text.ToLower())
                    || pedidoFiltrado.DescCliente.ToLower().Contains(searchBar.Text.ToLower()) || pedidoFiltrado.PedidoCliente.ToLower().Contains(searchBar.Text.ToLower()))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion

        #region ToolBar
        private void SetToolBarItems()
        {
            // Clearing first stops repeated calls from adding the button twice.
            ToolbarItems.Clear();

            ToolbarItem refreshToolBarItem = GetRefreshToolBarItem();
            ToolbarItems.Add(refreshToolBarItem);

        }

        private ToolbarItem GetRefreshToolBarItem()
        {
            ToolbarItem toolbarItem = new ToolbarItem()
            {
                Text = "Actualizar",
                IconImageSource = new FontImageSource()
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Size = 30,
                    Color = Color.White,
                    Glyph = "\uF450"
                }
            };


            toolbarItem.Clicked += RefreshToolBarItem_Clicked;
            return toolbarItem;
        }

        void RefreshToolBarItem_Clicked(object sender, EventArgs e)
        {
            viewModel = (ExpedicionesVentaViewModel)BindingContext;
            viewModel.LoadItemsCommand.Execute(null);
        }
        #endregion

        private async void ListView_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            try
            {
                // Only data records open a page; any other item type does nothing.
                if (e.ItemType == Syncfusion.ListView.XForms.ItemType.Record)
                {
                    var Item = (PedidoVenta)e.ItemData;
                    // The HUD is disposed when the block ends, after the push has finished.
                    using (new HUD("Cargando Pedido de Venta..."))
                    {
                        var NextPage = new ExpedicionesVentaLineaPage()
                        {
                            BindingContext = new ExpedicionesVentaViewModel(Item) { Navigation = this.Navigation }
                        };
                        await Navigation.PushAsync(NextPage);
                    }
                }
            }
            catch (Exception ex)
            {
                // The user sees the message and the exception is sent to App Center Crashes.
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("ERROR", ex.Message, "OK");
                Crashes.TrackError(ex);
            }
        }
    }
}
