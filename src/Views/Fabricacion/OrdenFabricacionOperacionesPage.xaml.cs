/*
 * Gives the page a toolbar with a single refresh button, and runs the view model's
 * RefreshItemsSelectedCommand both each time the page appears and whenever that button is clicked.
 * The view model is always taken from BindingContext just before the command runs.
 */
using TorvaRen.SYDALOR.ViewModels.Fabricacion;
using System;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace TorvaRen.SYDALOR.Views.Fabricacion
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdenFabricacionOperacionesPage : ContentPage
    {
        OrdenFabricacionOperacionesViewModel viewModel;
        public OrdenFabricacionOperacionesPage()
        {
            InitializeComponent();
            viewModel = (OrdenFabricacionOperacionesViewModel)BindingContext;
            SetToolBarItems();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reading BindingContext again means the command runs against whatever context is set
            // now, not the one captured in the constructor.
            viewModel = (OrdenFabricacionOperacionesViewModel)BindingContext;
            viewModel.RefreshItemsSelectedCommand.Execute(null);
        }

        void SetToolBarItems()
        {
            // Clearing first means a second call does not add a duplicate button.
            ToolbarItems.Clear();

          
            ToolbarItems.Add(GetRefreshToolBarItem());

        }

        ToolbarItem GetRefreshToolBarItem()
        {

            // The font family cast fails at runtime if the resource is missing or is not an
            // OnPlatform<string>.
            var buttonToolBarItem = new ToolbarItem()
            {
                Text = "Actualizar",
                IconImageSource = new FontImageSource
                {
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["MaterialFontFamily"],
                    Size = 30,
                    Color = Color.White,
                    Glyph = "\uf450",
                }
            };
            buttonToolBarItem.Clicked += RefreshToolBarItem_Clicked;

            return buttonToolBarItem;

        }

        private void RefreshToolBarItem_Clicked(object sender, EventArgs e)
        {
            // Follows the same path as OnAppearing, with a null command parameter.
            viewModel = (OrdenFabricacionOperacionesViewModel)BindingContext;
            viewModel.RefreshItemsSelectedCommand.Execute(null);

        }
    }
}
