/*
 * Each property returns a fixed image file name: the property's own name with ".png" added. A
 * caller can pass one to GetRutaIconPlataforma, which adds the Assets folder on UWP.
 */
namespace TorvaRen.SYDALOR.Helpers
{
    /// <summary>
    /// Image file names of the shell and its menu pages, resource style.
    /// </summary>
    public static class AppResOld
    {
        public static string logo_sgadrawer__36px => "logo_sgadrawer__36px.png";

        public static string ic_dashboard => "ic_dashboard.png";

        public static string ic_inventory_2 => "ic_inventory_2.png";

        public static string ic_local_mall => "ic_local_mall.png";

        public static string ic_monetization_on => "ic_monetization_on.png";

        /// <summary>
        /// The name starts with "ig", unlike the "ic" names around it, and the file name matches
        /// it.
        /// </summary>
        public static string ig_factory => "ig_factory.png";

        public static string ic_local_atm => "ic_local_atm.png";

        public static string ic_settings => "ic_settings.png";

        public static string ic_sincro => "ic_sincro.png";
    }
}
