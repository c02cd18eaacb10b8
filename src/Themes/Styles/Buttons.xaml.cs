/*
 * Resource dictionary filled from its XAML when the constructor runs.
 */
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Themes
{
    public partial class Buttons : ResourceDictionary
    {
        public Buttons()
        {
            InitializeComponent();
        }
    }
}
