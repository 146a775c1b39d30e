/*
 * Holds the fixed texts a splash screen shows: issuer, licensee, validity, version and a credit
 * line, all set once in the constructor with no change notification.
 */
namespace Ixremex.UI.Wpf.ViewModels
{
    public class SplashScreenViewModel
    {
        public string Issuer { get; }
        public string LicensedFor { get; }
        public string LicenseValidityDate { get; }
        public string Version { get; }
        public string AllRightsReserved { get; }
        
        public SplashScreenViewModel(bool hasLicense, bool isActive = false, string issuer = "", string licensedFor = "", string licenseValidityDate = "", string version = "ver. 2.3.0")
        {
            Issuer = issuer;
            LicensedFor = licensedFor;
            LicenseValidityDate = licenseValidityDate;
            Version = version;
            
            // Both flags are always evaluated by &. The issuer is credited only when both are
            // true; otherwise a fixed name is used.
            if (hasLicense & isActive)
            {
                AllRightsReserved = $"Created by {Issuer} | All rights reserved.";
            }
            else
            {
                AllRightsReserved = $"Created by IXREMEX SP. Z O. O. | All rights reserved.";
            }
        }
    }
}
