/*
 * Shows a page whose only added behaviour is a refresh toolbar button. When the button is tapped,
 * it runs the bound view model's RefreshItemsSelectedCommand. The view model is taken from
 * BindingContext by a cast, and that cast is repeated on construction, on appearing and on each
 * tap.
 */
using TorvaRen.SYDALOR.ViewModels.Fabricacion;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Fabricacion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdenFabricacionDetallePage : ContentPage
    {

        private OrdenFabricacionViewModel viewModel;

        public OrdenFabricacionDetallePage()
        {
            InitializeComponent();
            // BindingContext is expected to be set by InitializeComponent, so this cast must
            // follow it.
            viewModel = (OrdenFabricacionViewModel)BindingContext;
            SetToolBarItems();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            viewModel = (OrdenFabricacionViewModel)BindingContext;
        }

        private void SetToolBarItems()
        {
            // Clearing first keeps repeated calls from stacking duplicate refresh buttons.
            ToolbarItems.Clear();
            ToolbarItems.Add(GetRefreshToolBarItem());
        }

        private ToolbarItem GetRefreshToolBarItem()
        {
            ToolbarItem refreshToolBarItem = new ToolbarItem()
            {
                Text = "Actualizar",
                IconImageSource = new FontImageSource()
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Size = 30,
                    Color = Color.White,
                    Glyph = "\uF450",
                }
            };
            refreshToolBarItem.Clicked += RefreshToolBarItem_Clicked;
            return refreshToolBarItem;
        }

        private void RefreshToolBarItem_Clicked(object sender, EventArgs e)
        {
            // Re-reading at tap time runs the command on whichever view model is currently bound.
            viewModel = (OrdenFabricacionViewModel)BindingContext;
            viewModel.RefreshItemsSelectedCommand.Execute(null);
        }

    }
}
