using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Helpers
{
    /// <summary>
    /// Attached Margin written for a left-to-right layout: on a right-to-left device the left
    /// and right sides are swapped before it is applied to the view.
    /// </summary>
    public static class RTLHelper
    {
        public static readonly BindableProperty MarginProperty =
            BindableProperty.CreateAttached("Margin", typeof(Thickness), typeof(RTLHelper), default(Thickness),
                propertyChanged: OnMarginChanged);

        public static Thickness GetMargin(BindableObject view)
        {
            return (Thickness)view.GetValue(MarginProperty);
        }

        public static void SetMargin(BindableObject view, Thickness value)
        {
            view.SetValue(MarginProperty, value);
        }

        private static void OnMarginChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is View view)
            {
                var margen = (Thickness)newValue;
                view.Margin = Device.FlowDirection == FlowDirection.RightToLeft
                    ? new Thickness(margen.Right, margen.Top, margen.Left, margen.Bottom)
                    : margen;
            }
        }
    }
}
