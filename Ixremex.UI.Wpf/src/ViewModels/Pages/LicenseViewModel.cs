/*
 * Shows the state of the application's license on a WPF page. On construction it sets a default
 * "not found" state, then asks LicenseManager to load the current license, checked against the
 * public key from CertProvider. It maps the returned status to a status text and a visibility for
 * the details area. The ImportLicense command lets the user pick a file and runs the same mapping
 * on the result of loading that file. Both paths write into the one LicenseInfo object made in the
 * constructor, which is never replaced, so anything bound to it keeps pointing at current data.
 */
using LightInject;
using Ixremex.Application.License.IxremexLicenses.V1;
using Ixremex.UI.Wpf.Abstraction;
using LicenseManager = Ixremex.Application.License.LicenseManager;
using System;
using System.Linq;
using Ixremex.UI.Wpf.Helpers;
using System.Windows;
using System.Windows.Input;
using Ixremex.Application.Providers;
using System.ComponentModel;

namespace Ixremex.UI.Wpf.ViewModels.Pages
{
    public class LicenseViewModel
    {

        public ICommand ImportLicense { get; }
        /// <summary>
        /// Created once in the constructor and only mutated afterwards; the view model itself
        /// implements no change notification.
        /// </summary>
        public LicenseInfo LicenseInfo { get; }

        public LicenseViewModel(IServiceContainer services)
        {
            // These defaults are what the page holds until the load below finishes, and they
            // remain if an exception escapes from it.
            LicenseInfo = new LicenseInfo()
            {
                LicenseStatus = "License status: not found",
                LicenseDetailsVisibility = Visibility.Collapsed
            };
            // The command parameter is discarded; importing always opens a file dialog.
            ImportLicense = new RelayCommand(_ => LoadNewLicense(), null);

            var licenseInfo = LicenseManager.LoadLicense(CertProvider.GetPublicKey());

            // Only Active and Expired fill the detail fields, because only those cases read
            // licenseInfo.License; every other status sets a text and hides the details.
            switch (licenseInfo.Status)
            {
                case LicenseManager.LicenseStatus.Active: // Лицензия есть и всё хорошо
                    LicenseInfo.LicenseStatus = "License status: active";
                    LicenseInfo.LicenseDetailsVisibility = Visibility.Visible;
                    LicenseInfo.LicenseStatus = "License is active";

                    LicenseInfo.LicenseNumber = licenseInfo.License.Payload.LicenseNumber ?? "";
                    LicenseInfo.Issuer = licenseInfo.License.Payload.Issuer ?? "";
                    LicenseInfo.Distributor = licenseInfo.License.Payload.Distributor ?? "";
                    LicenseInfo.EndUser = licenseInfo.License.Payload.EndUser ?? "";
                    // IssuedAt is taken as a tick count and shown with the "d" short date pattern
                    // of the current culture; for example, a value of 0 gives 1 January 0001. The
                    // text always carries a leading space and a " UTC" suffix.
                    LicenseInfo.IssueDate = $" {new System.DateTime(licenseInfo.License.Payload.IssuedAt):d} UTC";
                    LicenseInfo.ExpirationDate = $"{new System.DateTime(licenseInfo.License.Payload.ExpiresAt):d} UTC";

                    // Only the first allowed country is shown, and an empty list yields an empty
                    // string.
                    LicenseInfo.Country = licenseInfo.License.Payload.AllowedCountries.FirstOrDefault()?.Name ?? "";
                    break;

                // An expired license still shows its details, so the user can see when it ran out.
                case LicenseManager.LicenseStatus.Expired:
                    LicenseInfo.LicenseStatus = "License status: expired";

                    LicenseInfo.LicenseDetailsVisibility = Visibility.Visible;

                    LicenseInfo.LicenseNumber = licenseInfo.License.Payload.LicenseNumber ?? "";
                    LicenseInfo.Issuer = licenseInfo.License.Payload.Issuer ?? "";
                    LicenseInfo.Distributor = licenseInfo.License.Payload.Distributor ?? "";
                    LicenseInfo.EndUser = licenseInfo.License.Payload.EndUser ?? "";
                    LicenseInfo.IssueDate = $" {new System.DateTime(licenseInfo.License.Payload.IssuedAt):d} UTC";
                    LicenseInfo.ExpirationDate = $"{new System.DateTime(licenseInfo.License.Payload.ExpiresAt):d} UTC";

                    LicenseInfo.Country = licenseInfo.License.Payload.AllowedCountries.FirstOrDefault()?.Name ?? "";
                    break;

                case LicenseManager.LicenseStatus.Invalid:
                    LicenseInfo.LicenseStatus = "Invalid license";
                    // Hidden keeps the details area's layout space, unlike the Collapsed value set
                    // as the default.
                    LicenseInfo.LicenseDetailsVisibility = Visibility.Hidden;
                    break;
                case LicenseManager.LicenseStatus.NotFound: // Нет лицензии или узнать не удалось 
                    LicenseInfo.LicenseStatus = "License not found";
                    LicenseInfo.LicenseDetailsVisibility = Visibility.Hidden;
                    break;
                case LicenseManager.LicenseStatus.ViolationDetected:
                    LicenseInfo.LicenseStatus = "Violation detected";
                    LicenseInfo.LicenseDetailsVisibility = Visibility.Hidden;
                    break;
                // Any status not listed above is reported as a load failure.
                default:
                    {
                        LicenseInfo.LicenseStatus = "Failed to load license";
                        LicenseInfo.LicenseDetailsVisibility = Visibility.Hidden;
                    }
                    break;
            }



        }

        /// <summary>
        /// Handles ImportLicense: asks for a file, loads it with the same public key as the
        /// constructor, and updates LicenseInfo in place.
        /// </summary>
        private void LoadNewLicense()
        {
            var ok = DialogHelpers.OpenFileDialog(out var filePath, DialogHelpers.BinExtensionFilter);
            // When the dialog returns false, only the status text changes, and the visibility and
            // details from the previous state stay as they were.
            if (!ok)
            {
                LicenseInfo.LicenseStatus = "Failed to load license";
                return;
            }

            // The chosen path goes to LicenseManager.LoadNewLicense, and its result is handled
            // below in the same way as the constructor handles LoadLicense.
            var licenseInfo = LicenseManager.LoadNewLicense(filePath, CertProvider.GetPublicKey());

            switch (licenseInfo.Status)
            {
                case LicenseManager.LicenseStatus.Active: // Лицензия есть и всё хорошо
                    LicenseInfo.LicenseStatus = "License status: active";
                    LicenseInfo.LicenseDetailsVisibility = Visibility.Visible;

                    LicenseInfo.LicenseNumber = licenseInfo.License.Payload.LicenseNumber ?? "";
                    LicenseInfo.Issuer = licenseInfo.License.Payload.Issuer ?? "";
                    LicenseInfo.Distributor = licenseInfo.License.Payload.Distributor ?? "";
                    LicenseInfo.EndUser = licenseInfo.License.Payload.EndUser ?? "";
                    LicenseInfo.IssueDate = $" {new System.DateTime(licenseInfo.License.Payload.IssuedAt):d} UTC";
                    LicenseInfo.ExpirationDate = $"{new System.DateTime(licenseInfo.License.Payload.ExpiresAt):d} UTC";

                    LicenseInfo.Country = licenseInfo.License.Payload.AllowedCountries.FirstOrDefault()?.Name ?? "";
                    break;

                case LicenseManager.LicenseStatus.Expired:
                    LicenseInfo.LicenseStatus = "License status: expired";
                    LicenseInfo.LicenseDetailsVisibility = Visibility.Visible;
                    LicenseInfo.LicenseNumber = licenseInfo.License.Payload.LicenseNumber ?? "";
                    LicenseInfo.Issuer = licenseInfo.License.Payload.Issuer ?? "";
                    LicenseInfo.Distributor = licenseInfo.License.Payload.Distributor ?? "";
                    LicenseInfo.EndUser = licenseInfo.License.Payload.EndUser ?? "";
                    LicenseInfo.IssueDate = $" {new System.DateTime(licenseInfo.License.Payload.IssuedAt):d} UTC";
                    LicenseInfo.ExpirationDate = $"{new System.DateTime(licenseInfo.License.Payload.ExpiresAt):d} UTC";

                    LicenseInfo.Country = licenseInfo.License.Payload.AllowedCountries.FirstOrDefault()?.Name ?? "";
                    break;
                
                // In the failure cases the detail fields are not cleared, so values from an
                // earlier successful load stay in LicenseInfo but are hidden.
                case LicenseManager.LicenseStatus.Invalid:
                    LicenseInfo.LicenseStatus = "Invalid license";
                    LicenseInfo.LicenseDetailsVisibility = Visibility.Hidden;
                    break;
                case LicenseManager.LicenseStatus.NotFound: // Нет лицензии или узнать не удалось 
                    LicenseInfo.LicenseStatus = "License not found";
                    LicenseInfo.LicenseDetailsVisibility = Visibility.Hidden;
                    break;
                case LicenseManager.LicenseStatus.ViolationDetected:
                    LicenseInfo.LicenseStatus = "Violation detected";
                    LicenseInfo.LicenseDetailsVisibility = Visibility.Hidden;
                    break;
                default:
                {
                    LicenseInfo.LicenseStatus = "Failed to load license";
                    LicenseInfo.LicenseDetailsVisibility = Visibility.Hidden;
                }
                    break;
            }


        }
    }
}
