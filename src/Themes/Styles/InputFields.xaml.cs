/*
 * Resource dictionary whose entries InitializeComponent loads from the XAML part.
 */
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Themes
{
    public partial class InputFields : ResourceDictionary
    {
        public InputFields()
        {
            InitializeComponent();
        }
    }
}
