using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views.Compras
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerLineasRecepcionadasCompra : ContentPage
    {
        public VerLineasRecepcionadasCompra()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so this new view model replaces the Locator one the
            // XAML assigned.
            this.BindingContext = new ViewModels.Compras.VerLineasRecepcionadasCompraViewModel();
        }
    }
}
