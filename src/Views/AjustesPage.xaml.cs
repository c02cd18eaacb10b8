/*
 * Code-behind for a Xamarin.Forms page whose layout comes wholly from its XAML, compiled at build
 * time.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AjustesPage : ContentPage
    {
        public AjustesPage()
        {
            // Builds the controls declared in the XAML; without this call the page would render
            // empty.
            InitializeComponent();
        }
    }
}
