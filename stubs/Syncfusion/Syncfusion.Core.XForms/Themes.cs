// Stand-in for the namespace Syncfusion.XForms.Themes (Syncfusion.Core.XForms). The app only imports
// it (AppNavigationPage.cs) and uses nothing in it; a namespace exists only through a type, hence this
// internal marker.
namespace Syncfusion.XForms.Themes
{
    internal static class NamespaceMarker
    {
    }
}
