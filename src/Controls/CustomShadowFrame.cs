using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Controls
{
    /// <summary>
    /// Frame of the cards; the platform renderer draws its shadow.
    /// </summary>
    public class CustomShadowFrame : Frame
    {
    }
}
