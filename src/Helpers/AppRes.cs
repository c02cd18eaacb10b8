namespace TorvaRen.SYDALOR.Helpers
{
    /// <summary>
    /// Texts of the app, resource style.
    /// </summary>
    public static class AppRes
    {
        public static string Warning => "Aviso";

        public static string Dashboard => "Dashboard";
    }
}
