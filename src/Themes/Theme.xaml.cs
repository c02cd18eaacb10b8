/*
 * Resource dictionary whose contents are all declared in its XAML.
 */
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Themes
{
    public partial class Theme : ResourceDictionary
    {
        public Theme()
        {
            InitializeComponent();
        }
    }
}
