// Stand-in for Syncfusion.Licensing.SyncfusionLicenseProvider: RegisterLicense only records the key
// it is given. It validates nothing and unlocks nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        internal static string RegisteredKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            RegisteredKey = licenseKey;
        }
    }
}
