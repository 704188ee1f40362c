/*
 * Two license kinds with fixed values: MBAMLicense is 0 and MBAELicense is 1.
 */
namespace SC.Common.SCHelper
{
    public enum LicenseTypeEnum
    {
        MBAMLicense = 0,
        MBAELicense = 1
    }
}
