// Stand-in for Syncfusion.XForms.Graphics.SfGradientView (Syncfusion.Core.XForms): the app uses it
// only as a background view styled by SfGradientViewStyle, so it is a plain view.
using Xamarin.Forms;

namespace Syncfusion.XForms.Graphics
{
    public class SfGradientView : View
    {
    }
}
