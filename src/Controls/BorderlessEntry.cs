using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Controls
{
    /// <summary>
    /// Entry without its own underline or border; the surrounding SfBorder draws the frame.
    /// </summary>
    public class BorderlessEntry : Entry
    {
    }
}
