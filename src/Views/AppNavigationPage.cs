/*
 * Builds a navigation page whose bar gets a fixed hex background colour and white text, applied
 * the same way by both constructors.
 */
using Syncfusion.XForms.Themes;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Views
{
    public class AppNavigationPage : NavigationPage
    {
        public AppNavigationPage(Page root) : base(root)
        {
            EstablecerColores();
        }


        public AppNavigationPage()
        {
            EstablecerColores();
        }

        void EstablecerColores()
        {

            BarBackgroundColor = Color.FromHex("547799");
            BarTextColor = Color.White;
        }
    }
}
