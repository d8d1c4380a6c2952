/*
 * Always reports a valid license and never shows advertisements.
 */
namespace PaintCraft.Services {
    public class LicenseService : ILicenseService {
        public bool Check() => true;

        public bool ShowAdvertisements() => false;
    }
}
