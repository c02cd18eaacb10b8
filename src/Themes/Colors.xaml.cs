/*
 * Resource dictionary whose entries come from its XAML, loaded by InitializeComponent.
 */
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Themes
{
    public partial class Colors : ResourceDictionary
    {
        public Colors()
        {
            InitializeComponent();
        }
    }
}
