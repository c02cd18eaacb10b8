// Stand-in for Syncfusion.SfBusyIndicator.XForms.SfBusyIndicator (Syncfusion.SfBusyIndicator.XForms):
// a view that holds IsBusy (bound to the view model) and the title shown while busy.
using Xamarin.Forms;

namespace Syncfusion.SfBusyIndicator.XForms
{
    public enum AnimationTypes
    {
        Ball,
        Box,
        DualRing,
        Globe,
        SingleCircle
    }

    /// <summary>
    /// This stub draws nothing and only stores IsBusy and Title, unlike Syncfusion's
    /// SfBusyIndicator, which shows an animation while busy.
    /// </summary>
    public class SfBusyIndicator : View
    {
        public static readonly BindableProperty IsBusyProperty =
            BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfBusyIndicator), false);

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(SfBusyIndicator), string.Empty);

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public AnimationTypes AnimationType { get; set; }

        public Color TextColor { get; set; } = Color.Default;

        public double ViewBoxHeight { get; set; }

        public double ViewBoxWidth { get; set; }
    }
}
