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
            Fusionar(new Colors());           // Themes/Colors.xaml
            Fusionar(new Theme());            // Themes/Theme.xaml
            Fusionar(new Buttons());          // Themes/Styles/Buttons.xaml
            Fusionar(new InputFields());      // Themes/Styles/InputFields.xaml
            Fusionar(new NavigationBar());    // Themes/Styles/NavigationBar.xaml
        }

        // The keys are copied into this dictionary itself, because the indexer used from code
        // (Application.Current.Resources["..."], Resources["..."]) only sees one merged level.
        void Fusionar(ResourceDictionary diccionario)
        {
            foreach (var recurso in diccionario)
                this[recurso.Key] = recurso.Value;
        }
    }
}
