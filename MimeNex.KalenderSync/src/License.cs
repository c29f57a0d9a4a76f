/*
 * Binds this product's license context to the shared license base and appends status lines to the
 * inherited feature list.
 */
namespace MimeNex.KalenderSync {

    class LicenseContext : Licensing.DefaultLicenseContext
    {
        public override int ProductId { get { return 103; } }
    }

    class License : MimeNex.Licensing.LicenseBase<License, LicenseContext>
    {
        public override System.Collections.Generic.List<string> GetFeatures()
        {
            System.Collections.Generic.List<string> features = base.GetFeatures();
            // Base features stay first; a valid license adds one full-version line, otherwise two
            // trial lines, including the seven-day sync limit.
            if (IsValid())
            {
                features.Add("+ Die Vollversion ist freigeschaltet.");
            }
            else
            {
                features.Add("i Die Testversion ist freigeschaltet.");
                features.Add("- Nur die letzten 7 Tage werden synchronisiert.");
            }
            return features;
        }
    }
}
