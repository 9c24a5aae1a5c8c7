using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using NationalInstruments.WebConfiguration.Model.Core;

namespace NationalInstruments.WebConfiguration.View.Components
{
    /// <summary>
    /// Defines a base class for the UploadButton component used by the Certificate and License pages.
    /// </summary>
    public class UploadButton : LocalizedComponentBase
    {
        internal const string FileInputId = "uploadbutton-file-input";
        internal const string EnabledButtonId = "uploadbutton-enabled-button";
        internal const string DisabledButtonId = "uploadbutton-disabled-button";

        /// <summary>
        /// Set only while CanUpload is true, because the input element exists only in that branch.
        /// </summary>
        private ElementReference _fileInputReference;

        /// <summary>
        /// Gets a text of a tooltip that pops up once cursor hovers over a button.
        /// </summary>
        public string ToolTipText => Localize("CertificatesPage_InstallCertificate");

        [Inject]
        private IFileInputService FileInputService { get; set; }

        /// <summary>
        /// Produces an "accept" value such as ".pem, .cer"; if the list is empty, the value is an
        /// empty string and the browser accepts any file.
        /// </summary>
        private string AcceptedFileExtensions => string.Join(", ", UploadFileExtensions);

        /// <summary>
        /// Gets or sets a value indicating whether upload button is enabled.
        /// </summary>
        [Parameter]
        public bool CanUpload { get; set; }

        /// <summary>
        /// Gets or sets the callback that is invoked after successful selection of a file to be uploaded.
        /// Handler is expected to return a file content as a string.
        /// </summary>
        [Parameter]
        public EventCallback<string> OnClickUpload { get; set; }

        /// <summary>
        /// Gets or sets the selected extensions of the file to be uploaded by the file selector.
        /// Defaults to a collection of zero length.
        /// </summary>
        [Parameter]
        public IReadOnlyList<string> UploadFileExtensions { get; set; } = System.Array.Empty<string>();

        private async Task OnChangeAsync()
        {
            // Reads the contents of the file picked in the input after the change event, then
            // passes them to the parent callback.
            var fileContent = await FileInputService.GetFileContentsAsync(_fileInputReference);
            await OnClickUpload.InvokeAsync(fileContent);
        }

        /// <inheritdoc />
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<ContainerWithToolTip>(0);
            builder.AddAttribute(1, "ToolTipText", ToolTipText);
            builder.AddAttribute(2, "Content", (RenderFragment)BuildButtonContent);
            builder.CloseComponent();
        }

        private void BuildButtonContent(RenderTreeBuilder builder)
        {
            // When upload is disabled, no file input is rendered at all, only an icon styled as
            // disabled.
            if (CanUpload)
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "install-button");
                builder.OpenElement(2, "input");
                builder.AddAttribute(3, "type", "file");
                builder.AddAttribute(4, "accept", AcceptedFileExtensions);
                builder.AddAttribute(5, "id", FileInputId);
                builder.AddAttribute(6, "class", "install-input");
                // Fires each time a different file is chosen; picking the same file again may not
                // raise a change event.
                builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnChangeAsync));
                builder.AddElementReferenceCapture(8, value => _fileInputReference = value);
                builder.CloseElement();
                builder.OpenElement(9, "label");
                // Clicking the label opens the file picker of the input, whose id it targets,
                // which lets the icon act as the button.
                builder.AddAttribute(10, "for", FileInputId);
                builder.OpenElement(11, "span");
                builder.AddAttribute(12, "id", EnabledButtonId);
                builder.AddAttribute(13, "class", "install-icon");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "id", DisabledButtonId);
                builder.AddAttribute(16, "class", "disabled-icon");
                builder.AddMarkupContent(17, "<span class=\"install-icon\"></span>");
                builder.CloseElement();
            }
        }
    }
}
