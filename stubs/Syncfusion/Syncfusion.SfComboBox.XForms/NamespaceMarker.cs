// Stand-in for the namespace Syncfusion.SfComboBox.XForms. The app only imports it
// (InventarioDetallePage.xaml.cs) and uses nothing in it; a namespace exists only through a type,
// hence this internal marker.
namespace Syncfusion.SfComboBox.XForms
{
    internal static class NamespaceMarker
    {
    }
}
