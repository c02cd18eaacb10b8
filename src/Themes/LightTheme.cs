using System;
using Xamarin.Forms;

namespace TorvaRen.SYDALOR.Themes
{
    public class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            // On duplicate keys the dictionary merged last wins, so this order decides which
            // definition applies.
            MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("Themes/Colors.xaml", UriKind.Relative) });
            MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("Themes/Theme.xaml", UriKind.Relative) });
            MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("Themes/Styles/Buttons.xaml", UriKind.Relative) });
            MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("Themes/Styles/InputFields.xaml", UriKind.Relative) });
            MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("Themes/Styles/NavigationBar.xaml", UriKind.Relative) });
        }
    }
}
