/*
 * After each render, reads the routed page's type from the layout body and passes it to the
 * navigation menu.
 */
using Microsoft.AspNetCore.Components;

namespace NationalInstruments.WebConfiguration.View.Components
{
    /// <summary>
    /// Main page
    /// </summary>
    /// <inheritdoc/>
    public partial class MainLayout : LayoutComponentBase
    {
        private NavigationMenu _navigationMenu;

        /// <inheritdoc/>
        protected override void OnAfterRender(bool firstRender)
        {
            base.OnAfterRender(firstRender);

            // pageType is null when Body is null or its delegate target is not a RouteView, and
            // null is still passed on.
            var pageType = (Body?.Target as RouteView)?.RouteData?.PageType;
            _navigationMenu.SetPageType(pageType);
        }
    }
}
