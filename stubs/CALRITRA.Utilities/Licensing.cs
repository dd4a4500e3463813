// Stand-in for the CALRITRA.Utilities licensing library, which is not available here.
// It always refuses: VerifyLicense leaves Status at Error and grants no user.
namespace CALRITRA.Utilities
{
    public enum eLicenseFilePathStrategy { LicenceFileLocalPath, LicenceFileSharedPath }

    public enum eLicenseStatus { Error, Valid }

    public class ProductModules
    {
        public static eLicenseFilePathStrategy LicenceFilePathStrategy { get; set; }

        public static ProductModules Instance { get; } = new ProductModules();

        public ModuleLicense GetModuleByCode(string code)
        {
            return new ModuleLicense(code);
        }
    }

    public class ModuleLicense
    {
        public ModuleLicense(string code)
        {
            Code = code;
        }

        public string Code { get; private set; }

        public ApplicationLicensingClient ApplicationLicensingClient { get; } = new ApplicationLicensingClient();
    }

    public class ApplicationLicensingClient
    {
        public eLicenseStatus Status { get; private set; } = eLicenseStatus.Error;

        public int PermanentUsersCount { get; private set; }

        public void VerifyLicense()
        {
            Status = eLicenseStatus.Error;
            PermanentUsersCount = 0;
        }
    }
}
