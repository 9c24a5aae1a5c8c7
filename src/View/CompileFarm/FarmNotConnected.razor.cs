/*
 * Code-behind for the view shown when the compile farm cannot be reached, reading state from the
 * injected farm client and device information service. Its boolean properties choose which message
 * the markup shows, and its labels are localized strings, one of which carries the device
 * hostname.
 */
using NationalInstruments.WebConfiguration.Model.Core;
using Microsoft.AspNetCore.Components;
using NationalInstruments.WebConfiguration.ViewModel.CompileFarm;
using NationalInstruments.WebConfiguration.Model.CompileFarm;
using System.Net.Http;

namespace NationalInstruments.WebConfiguration.View.CompileFarm
{
  public sealed partial class FarmNotConnected : ViewBase<CompileFarmConsoleViewModel>
  {
    internal static readonly string FarmNotConnectedId = "farm-not-connected";

    private string FarmNotInstalledHeader => Localize("CompileFarm_NotInstalledHeader");
    private string FarmNotInstalledMessage => Localize("CompileFarm_NotInstalledBody");
    private string InstallInstructions => Localize("CompileFarm_InstallInstructions");
    private string InstallLinkName => Localize("CompileFarm_InstallInstructionsLinkName");
    private string ErrorHeader => Localize("CompileFarm_ErrorHeader");
    private string VerifyExternalAccess => Localize("CompileFarm_VerifyExternalAccess", DeviceInformationService.Hostname);
    private string ReloadPage => Localize("CompileFarm_ReloadPage");
    private string LoginRequiredMessage => Localize("CompileFarm_LoginRequired_Details");

    [Inject]
    public ICompileFarmClientService CompileFarmClient { get; private set; }

    [Inject]
    public IDeviceInformationService DeviceInformationService { get; private set; }

    /// <summary>
    /// True only if no status reports the farm as installed, with a null status counting as not
    /// installed, and the client also reports the service unavailable. For example, a null status
    /// with the service unavailable gives true.
    /// </summary>
    public bool ShowFarmNotInstalledContent => ((DeviceInformationService.CompileFarmInstallationStatus?.IsInstalled != true) &&
                                                 !CompileFarmClient.IsServiceAvailable);

    /// <summary>
    /// Windows always qualifies, while on other systems a null status gives false.
    /// </summary>
    public bool OperatingSystemSupportsCompileFarm => DeviceInformationService.IsOperatingSystemWindows ||
                                                      (DeviceInformationService.CompileFarmInstallationStatus?.SupportsInstallation ?? false);

    #region helpers

    /// <summary>
    /// False when the client is on localhost, or when the stored exception is null or of any type
    /// other than HttpRequestException.
    /// </summary>
    public bool ShowVerifyExternalAccess => (!CompileFarmClient.IsLocalHost &&
                                              CompileFarmClient.ResponseException is HttpRequestException);

    #endregion
  }
}
