/*
 * Shows the materials of a group of manufacturing orders, with a text filter and a tap action that
 * opens a detail page. Each time the page appears, it takes the view model from BindingContext and
 * runs the view model's refresh command. The toolbar refresh button runs the same command and
 * relies on OnAppearing having set viewModel first. Typing installs a filter that matches on
 * description or component ID, ignoring case.
 */
using TorvaRen.SYDALOR.Models.Fabricacion;
using TorvaRen.SYDALOR.ViewModels.Fabricacion;
using Syncfusion.ListView.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Fabricacion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdenFabricacionMaterialesMultiplesPage : ContentPage
    {
        OrdenFabricacionMaterialesMultipleViewModel viewModel;
        /// <summary>
        /// Set by the text-changed handler so the filter can read the current text; until then it
        /// is null and every item passes.
        /// </summary>
        SearchBar searchBar;

        public OrdenFabricacionMaterialesMultiplesPage()
        {
            InitializeComponent();
            // The toolbar is cleared first, so the refresh item is its only entry.
            SetToolBarItems();
        }

        private void SetToolBarItems()
        {
            // clear toolbar 
            ToolbarItems.Clear();

            // add toolbar items
            ToolbarItems.Add(GetRefreshToolBarItem());
        }

        private ToolbarItem GetRefreshToolBarItem()
        {
            var item = new ToolbarItem();

            item.Text = "Actualizar";
            item.IconImageSource = new FontImageSource
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                Size = 30,
                Color = Color.White,
                Glyph = "\uF450"
            };

            item.Clicked += RefreshToolBarItem_Clicked;

            return item;
        }

        private void RefreshToolBarItem_Clicked(object sender, EventArgs e)
        {
            viewModel.RefreshItemsSelectedCommand.Execute(null);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // BindingContext must already hold this view model type when the page appears, or the
            // cast throws.
            viewModel = (OrdenFabricacionMaterialesMultipleViewModel)BindingContext;

            viewModel.RefreshItemsSelectedCommand.Execute(null);
        }

        void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            searchBar = sender as SearchBar;
            // Before the list has a data source there is nothing to filter, so the keystroke is
            // ignored.
            if (listViewMateriales.DataSource != null)
            {
                listViewMateriales.DataSource.Filter = FilterOrdenesMateriales;
                // Reapplies the filter to the current items on each text change.
                listViewMateriales.DataSource.RefreshFilter();
            }
        }

        private bool FilterOrdenesMateriales(object obj)
        {
            // A null bar or null text shows every item; empty text also matches all, because
            // Contains("") is true.
            if (searchBar == null || searchBar.Text == null)
            {
                return true;
            }

            var item = obj as OrdenFabricacionMateriales;
            // For example, the text "TOR" matches the description "Tornillo M6", since both sides
            // are lowercased to "tor".
            if (item.DescArticulo.ToLower().Contains(searchBar.Text.ToLower()) ||
                item.IDComponente.ToLower().Contains(searchBar.Text.ToLower()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        async void listViewMateriales_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // The whole tap action runs only when the global parameter's value is "1"; otherwise a
            // tap does nothing.
            if (Helpers.Utils.GetValorParametroGlobal("IBOFPREMAT") == "1")
            {
                // Taps on non-record rows are ignored.
                if (e.ItemType == ItemType.Record)
                {
                    var selectedMaterial = (OrdenFabricacionMateriales)e.ItemData;
                    if (selectedMaterial != null)
                    {
                        if (selectedMaterial.QPendientePreparar > 0)
                        {

                            // The new view model gets the tapped material and the grouped order
                            // IDs, and it shares this page's Navigation.
                            var ordenFabricacionMaterialesEnvPage = new OrdenFabricacionMaterialesEnvPage
                            {
                                BindingContext = new OrdenFabricacionMaterialesEnvioViewModel(selectedMaterial, true, viewModel.IDsOrdenesAgrupadas)
                                {
                                    Navigation = Navigation
                                },
                                Title = "Detalles Movimiento"
                            };

                            await Navigation.PushAsync(ordenFabricacionMaterialesEnvPage);
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Informacion", "No tiene cantidad pendiente de preparar.", "OK");
                        }
                    }
                }
            }
        }
    }
}
