using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// A ViewModel for a group of navigation items.
    /// </summary>
    public class NavigationItemGroupViewModel : NavigationItemViewModel
    {
        /// <summary>
        /// Identifier for the security configuration navigation group
        /// </summary>
        public const string SecurityConfigurationIdentifier = "SecurityConfiguration";

        /// <summary>
        /// Identifier for the web server configuration navigation group
        /// </summary>
        public const string WebServerConfigurationIdentifier = "WebServerConfiguration";

        /// <summary>
        /// Identifier for the web services management navigation group
        /// </summary>
        public const string WebServicesManagementIdentifier = "WebServicesManagement";

        /// <summary>
        /// Identifier for the compile farm console navigation group
        /// </summary>
        public const string CompileFarmConsoleIdentifier = "CompileFarmConsole";

        /// <summary>
        /// Contains its own identifier to help NavigationMenuViewModel determine view, as well as
        /// a list of navigation items.
        /// </summary>
        public NavigationItemGroupViewModel(string displayName, string identifier, IReadOnlyList<NavigationItemViewModel> items)
            : base(displayName)
        {
            Identifier = identifier;
            // Null children are removed, so Items contains only non-null entries.
            Items = items.Where(x => x != null).ToArray();
        }

        /// <summary>
        /// Gets the child navigation items.
        /// </summary>
        public IReadOnlyList<NavigationItemViewModel> Items { get; }
    }
}
