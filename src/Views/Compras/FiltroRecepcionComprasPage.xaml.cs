/*
 * Backs a Xamarin.Forms page whose layout comes from compiled XAML and holds no logic of its own.
 */
using Syncfusion.SfAutoComplete.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = System.Drawing.Color;

namespace TorvaRen.SYDALOR.Views.Compras
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FiltroRecepcionComprasPage : ContentPage
    {

        public FiltroRecepcionComprasPage()
        {
            // Builds the controls declared in XAML; without this call the page renders empty.
            InitializeComponent();
        }
    }
}
