/*
 * Platform checks: whether the licence holds, and whether to show adverts.
 */
namespace PaintCraft.Services {
    public interface ILicenseService {
        bool Check();

        bool ShowAdvertisements();
    }
}
