using Microsoft.AspNetCore.Components.Rendering;
using NationalInstruments.WebConfiguration.View.Components;

namespace NationalInstruments.WebConfiguration.View.Dialogs
{
    /// <summary>
    /// Provides a base class for the dialogs.
    /// </summary>
    public class DialogBase : ViewBase
    {
        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
        }
    }
}
