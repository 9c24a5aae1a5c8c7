/*
 * Returns false for a null service, so callers can ask whether to show incomplete features without
 * their own null check.
 */
namespace NationalInstruments.WebConfiguration.Model.Core
{
    public static class IDeviceInformationServiceExtensions
    {
        public static bool ShowIncompleteFeatures(this IDeviceInformationService deviceInformationService)
        {
            if (deviceInformationService == null)
                return false;

            return deviceInformationService.ShowIncompleteFeatures;
        }
    }
}
