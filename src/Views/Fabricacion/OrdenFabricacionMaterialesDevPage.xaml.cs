/*
 * Shows the materials of a manufacturing order for return, working on a view model cast from the
 * BindingContext set in XAML. Construction, each appearance and the toolbar refresh button all
 * re-read BindingContext before running RefreshItemsSelectedCommand. Typing in the search bar sets
 * a filter on the list's data source that matches the typed text against the material's
 * description or component ID.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models.Fabricacion;
using TorvaRen.SYDALOR.ViewModels.Fabricacion;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Fabricacion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdenFabricacionMaterialesDevPage : ContentPage
    {
        OrdenFabricacionDevolucionMatViewModel viewModel;
        SearchBar searchBar;



        public OrdenFabricacionMaterialesDevPage()
        {
            InitializeComponent();

            // The cast expects XAML to set BindingContext to this view model type: any other type
            // throws InvalidCastException, and null leaves viewModel null.
            viewModel = (OrdenFabricacionDevolucionMatViewModel)BindingContext;

            SetToolBarItems();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Re-reading here means a BindingContext replaced after construction is the one that
            // gets refreshed.
            viewModel = (OrdenFabricacionDevolucionMatViewModel)BindingContext;

            viewModel.RefreshItemsSelectedCommand.Execute(null);

        }

        private void SetToolBarItems()
        {
            // Clearing first stops repeated calls from adding duplicate refresh buttons.
            ToolbarItems.Clear();
            ToolbarItems.Add(GetRefreshToolBarItem());
        }

        private ToolbarItem GetRefreshToolBarItem()
        {
            ToolbarItem refreshToolBarItem = new ToolbarItem()
            {
                Text = "Actualizar",
                IconImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Size = 30,
                    Color = Color.White,
                    Glyph = "\uF450"
                },
            };
            refreshToolBarItem.Clicked += RefreshToolBarItem_Clicked;
            return refreshToolBarItem;
        }

        private void RefreshToolBarItem_Clicked(object sender, EventArgs e)
        {
            viewModel = (OrdenFabricacionDevolucionMatViewModel)BindingContext;

            viewModel.RefreshItemsSelectedCommand.Execute(null);
        }

        private void OnFilterTextChanged(object sender, TextChangedEventArgs e)
        {
            // Kept in a field because the filter delegate receives only the list item, not the
            // search bar.
            searchBar = sender as SearchBar;

            // Before the list has a DataSource, typing changes nothing.
            if (this.listViewMateriales.DataSource != null)
            {
                this.listViewMateriales.DataSource.Filter = FilterOrdenesMateriales;
                this.listViewMateriales.DataSource.RefreshFilter();
            }
        }

        private bool FilterOrdenesMateriales(object obj)
        {


            // With no search bar or text, every item is kept; empty text also keeps all items,
            // since Contains("") is true.
            if (searchBar == null || searchBar.Text == null)
                return true;

            OrdenFabricacionMateriales item = obj as OrdenFabricacionMateriales;

            // Both sides are lowercased, so typing "TORN" matches the description "Tornillo M8".
            if (item.DescArticulo.ToLower().Contains(searchBar.Text.ToLower())
                || item.IDComponente.ToLower().Contains(searchBar.Text.ToLower()))
                return true;


            return false;
        }

        private async void listViewMateriales_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (Utils.GetValorParametroGlobal("IBOFPREMAT") != "1")
                return;
            else
            {
                // Taps on group headers and other rows that are not records are ignored.
                if (e.ItemType != Syncfusion.ListView.XForms.ItemType.Record)
                    return;
                else
                {
                    OrdenFabricacionMateriales oOrdenFabricacionMaterial = (OrdenFabricacionMateriales)e.ItemData;
                }
            }
        }


    }
}
