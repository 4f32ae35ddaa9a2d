// Stand-in for the licence members of later EPPlus versions, which EPPlus 4.5.3.3 (the version
// NuGet serves) lacks: ExcelPackage.License.SetNonCommercialPersonal and ExcelPackage.LicenseContext.
// They record what they are given, nothing more.
namespace OfficeOpenXml
{
    public enum LicenseContext { NonCommercial, Commercial }

    public class ExcelPackageLicense
    {
        public string NonCommercialPersonalName { get; private set; }

        public void SetNonCommercialPersonal(string name) => NonCommercialPersonalName = name;
    }

    public static class ExcelPackageLicenseExtensions
    {
        static readonly ExcelPackageLicense license = new ExcelPackageLicense();
        static LicenseContext? licenseContext;

        extension(ExcelPackage)
        {
            public static ExcelPackageLicense License => license;

            public static LicenseContext? LicenseContext
            {
                get => licenseContext;
                set => licenseContext = value;
            }
        }
    }
}
