using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TorvaRen.SYDALOR.Views
{
    /// <summary>
    /// Shown when a submenu entry names a page the app does not have; NoItemPageViewModel gives
    /// its picture and texts.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoEncontradaPage : ContentPage
    {
        public NoEncontradaPage()
        {
            InitializeComponent();
        }
    }
}
