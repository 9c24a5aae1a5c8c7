/*
 * Code-behind for a component showing a localized warning about unsaved security changes.
 */
using Microsoft.AspNetCore.Components;

namespace NationalInstruments.WebConfiguration.View.SecurityConfiguration
{
    public partial class UnsavedChangesWarning : LocalizedComponentBase
    {
        private string UnsavedChangesLabel => Localize("Security_UnsavedChangesWarning");
    }
}
