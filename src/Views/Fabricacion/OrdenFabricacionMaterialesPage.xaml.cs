/*
 * Shows a manufacturing order's materials in a Syncfusion list, with the view model taken from the
 * XAML-set BindingContext. The list is refreshed through the view model's refresh command each
 * time the page appears and whenever the single toolbar button is clicked. Search bar text filters
 * the list case-insensitively on description or component id. Tapping a record opens a preparation
 * detail page only when a global parameter allows it and quantity is still pending.
 */
using System;
using System.Linq;
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models.Fabricacion;
using TorvaRen.SYDALOR.ViewModels.Fabricacion;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Fabricacion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdenFabricacionMaterialesPage : ContentPage
    {
        OrdenFabricacionMaterialesViewModel viewModel;
        SearchBar searchBar;

        public OrdenFabricacionMaterialesPage()
        {
            InitializeComponent();

            // The XAML assigns the BindingContext during InitializeComponent, so the cast must
            // come after it; a context of any other type throws here.
            viewModel = (OrdenFabricacionMaterialesViewModel)BindingContext;

            SetToolBarItems();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Read again on every appearance, so a BindingContext replaced after construction is
            // still the one refreshed.
            viewModel = (OrdenFabricacionMaterialesViewModel)BindingContext;

            viewModel.RefreshItemsSelectedCommand.Execute(null);
        }

        private void SetToolBarItems()
        {
            // Clearing first leaves exactly one toolbar item, even if this runs again.
            ToolbarItems.Clear();
            ToolbarItems.Add(GetRefreshToolBarItem());
        }

        private ToolbarItem GetRefreshToolBarItem()
        {
            var refreshToolBarItem = new ToolbarItem
            {
                Text = "Actualizar",
                IconImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Size = 30,
                    Color = Color.White,
                    Glyph = "\uF450"
                }
            };

            refreshToolBarItem.Clicked += RefreshToolBarItem_Clicked;

            return refreshToolBarItem;
        }

        private void RefreshToolBarItem_Clicked(object sender, EventArgs e)
        {
            viewModel.RefreshItemsSelectedCommand.Execute(null);
        }

        void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            // Kept in a field because the filter predicate receives only the item and must still
            // read the current text.
            searchBar = sender as SearchBar;

            // Before the list has a data source, typing filters nothing.
            if (listViewMateriales.DataSource != null)
            {
                listViewMateriales.DataSource.Filter = FilterOrdenesMateriales;
                listViewMateriales.DataSource.RefreshFilter();
            }

        }

        private bool FilterOrdenesMateriales(object obj)
        {

            // Null text shows every item; empty text also does, because Contains("") is true.
            if (searchBar == null || searchBar.Text == null)
            {
                return true;
            }

            OrdenFabricacionMateriales item = obj as OrdenFabricacionMateriales;

            // For example, typing "tor" matches a description "TORNILLO" after both sides are
            // lowered.
            if ((item.DescArticulo.ToLower().Contains(searchBar.Text.ToLower()))
                || item.IDComponente.ToLower().Contains(searchBar.Text.ToLower()))
            {

                return true;
            }

            return false;

        }

        async void listViewMateriales_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Taps are ignored unless the parameter's value is exactly the string "1".
            if (Utils.GetValorParametroGlobal("IBOFPREMAT") != "1")
            {
                return;
            }
            
            if (e.ItemType == Syncfusion.ListView.XForms.ItemType.Record)
            {
                var item = e.ItemData as OrdenFabricacionMateriales;

                if (item != null)
                {
                    // Zero or negative pending quantity shows an alert instead of navigating.
                    if (item.QPendientePreparar > 0)
                    {
                        var viewModel = new OrdenFabricacionMaterialesEnvioViewModel(item);
                        var page = new OrdenFabricacionMaterialesEnvPage
                        {
                            BindingContext = viewModel,
                            Title = "Detalles Movimiento"
                        };

                        // The new view model gets this page's navigation stack so it can push or
                        // pop pages itself.
                        viewModel.Navigation = Navigation;

                        await Navigation.PushAsync(page);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Informacion", $"No tiene cantidad pendiente de preparar.", "OK");
                    }

                }

            }
        }
    }
}
