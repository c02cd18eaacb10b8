using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Controls
{
    /// <summary>
    /// Picture drawn from an SVG file of the app; Source is the file name (e.g. "NoItem.svg").
    /// </summary>
    public class SVGImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(string), typeof(SVGImage), default(string));

        public string Source
        {
            get { return (string)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }
    }
}
