/*
 * Code-behind for the farm settings control, whose two check boxes forward their changes to the
 * view model. Handlers are attached once, after the first render when the check box references
 * exist, and are detached on dispose. Turning auto refresh on also starts a refresh, and a change
 * to external connections is pushed through an asynchronous view model call.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using NationalInstruments.WebConfiguration.ViewModel.CompileFarm;
using Smart.Blazor;
using System;
using NationalInstruments.WebConfiguration.View.Components;

namespace NationalInstruments.WebConfiguration.View.CompileFarm
{
  public partial class FarmConfigurationControl
  {
    private string AllowExternalConnectionsCheckBoxLabel => Localize("PendingJobs_AllowExternalConnections");
    private string AutoRefreshCheckBoxLabel => Localize("PendingJobs_AutoRefresh");
    private string RefreshButtonLabel => Localize("PendingJobs_Refresh");

    /// <summary>
    /// The null-forgiving initializer only quiets nullable warnings, and the handler wiring in
    /// OnAfterRender assumes both references are set by the first render.
    /// </summary>
    internal CheckBox AutoRefreshCheckBox { set; get; } = null!;
    internal CheckBox AllowExternalConnectionsCheckBox { set; get; } = null!;

    protected override void OnAfterRender(bool firstRender)
    {
      if (firstRender)
      {
        AutoRefreshCheckBox.Changed += AutoRefreshCheckBox_Changed;
        AllowExternalConnectionsCheckBox.Changed += AllowExternalConnections_Changed;
      }
    }

    protected override void Dispose(bool disposing)
    {
      // Before the first render the CheckBox references are still null and no handler is attached.
      AutoRefreshCheckBox?.Changed -= AutoRefreshCheckBox_Changed;
      AllowExternalConnectionsCheckBox?.Changed -= AllowExternalConnections_Changed;

      base.Dispose(disposing);
    }
    
    private void AutoRefreshCheckBox_Changed(object sender, CheckBoxChangedEventArgs e)
    {
      ViewModel.AutoRefresh = (bool)e.Value;

      // Only switching auto refresh on starts a refresh; switching it off just stores the flag.
      if(ViewModel.AutoRefresh)
      {
        ViewModel.BeginRefresh();
      }
    }

    private async void AllowExternalConnections_Changed(object sender, CheckBoxChangedEventArgs e)
    {
      // The value is stored before the call because the call takes no argument.
      ViewModel.AllowExternalConnections = (bool)e.Value;
      await ViewModel.SetAllowExternalConnectionsAsync();
    }
  }
}
