using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>
    /// A ViewModel for a help topic.
    /// </summary>
    /// <remarks>
    /// A help topic consists of its display name, the file name of its content, an
    /// assets folder for the help, the help site's current version, and an identifier.
    /// The class itself then exposes information of how to access the help topic.
    /// </remarks>
    public class HelpTopicViewModel : LocalizedViewModelBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HelpTopicViewModel"/> class.
        /// </summary>
        /// <param name="displayName">The name of the help topic itself.</param>
        /// <param name="identifier">A unique identifier for the help topic that can be used to uniquely locate the help.</param>
        /// <param name="fileName">The file name of the topic's HTML content in the help site.</param>
        /// <param name="localizer">The localizer.</param>
        /// <param name="isLandingPageTopic">
        /// Is this a topic for the help landing page? If true, this topic's URL has different 
        /// behavior.
        /// </param>
        public HelpTopicViewModel(
            string displayName,
            string identifier,
            string fileName,
            IStringLocalizer<LocalizedStrings> localizer,
            bool isLandingPageTopic = false)
            : base(localizer)
        {
            DisplayName = displayName;
            Identifier = identifier;
            // Landing-page topics get the "../assets/" prefix. For example, base "help/" and file
            // "a.html" give "../assets/help/a.html", otherwise "help/a.html".
            Address = (isLandingPageTopic ? "../assets/" : string.Empty) + Localize("HelpUrl_Base") + fileName;
        }

        /// <summary>
        /// Gets a string indicating the name of the help topic itself.
        /// </summary>
        public string DisplayName { get; protected set; }

        /// <summary>
        /// Gets a string indicating the unique identifier of the help topic.
        /// </summary>
        public string Identifier { get; protected set; }

        /// <summary>
        /// Gets a string indicating the full URL path to the help topic.
        /// </summary>
        public string Address { get; protected set; }
    }
}
