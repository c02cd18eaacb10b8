/*
 * Resource dictionary created empty and then filled from its XAML.
 */
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Themes
{
    public partial class NavigationBar : ResourceDictionary
    {
        public NavigationBar()
        {
            InitializeComponent();
        }
    }
}
