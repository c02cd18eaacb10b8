// Stand-in for Syncfusion.Licensing.SyncfusionLicenseProvider: RegisterLicense does nothing with the
// key it is given. It validates nothing and unlocks nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
