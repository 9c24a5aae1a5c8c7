/*
 * Builds the SSL certificate management page as a Blazor component by writing its render tree by
 * hand from a `CertificatesPageViewModel`. `BuildRenderTree` first runs a chain of gate checks:
 * menu visibility, remote desktop, login and SSL support. It renders only the first one that
 * applies and then returns. Otherwise it lays out two matching columns, self-signed certificates
 * and open requests. Each column has an editable list box wired to view model callbacks, summary
 * fields for the selected item and a collapsed advanced section. Three static helpers wrap their
 * output in regions, so each can number its frames from zero without clashing with the caller's
 * sequence numbers.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using NationalInstruments.WebConfiguration.View.Components;
using NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration;
using NationalInstruments.WebConfiguration.Model.WebServerConfiguration;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.View.WebServerConfiguration
{
    /// <summary>
    /// The component is reachable at the "manage-ssl" route.
    /// </summary>
    [Route("manage-ssl")]
    public class CertificatesPage : ViewBase<CertificatesPageViewModel>
    {
        /// <summary>
        /// These internal constants hold the localization keys that the matching label properties
        /// below pass to `Localize`; they are visible across the assembly.
        /// </summary>
        internal const string FilenameLabelString = "CertificatesPage_FilenameLabel";
        internal const string HandleNumberLabelString = "CertificatesPage_HandleNumberLabel";
        internal const string CommonNameLabelString = "CertificatesPage_CommonNameLabel";
        internal const string CountryLabelString = "CertificatesPage_CountryLabel";
        internal const string StateLabelString = "CertificatesPage_StateLabel";
        internal const string LocalityLabelString = "CertificatesPage_LocalityLabel";
        internal const string OrganizationLabelString = "CertificatesPage_OrganizationLabel";
        internal const string OrganizationalUnitLabelString = "CertificatesPage_OrganizationalUnitLabel";
        internal const string SubjectAltNameLabelString = "CertificatesPage_SubjectAltNameLabel";
        internal const string KeyUsageLabelString = "CertificatesPage_KeyUsageLabel";
        internal const string SerialNumberLabelString = "CertificatesPage_SerialNumberLabel";
        internal const string ValidFromLabelString = "CertificatesPage_ValidFromLabel";
        internal const string ValidUntilLabelString = "CertificatesPage_ValidUntilLabel";
        /// <summary>
        /// These constants hold the DOM ids given to the raw-text `pre` elements and the
        /// `ExpandableSectionID` values of the collapsible sections.
        /// </summary>
        internal const string CertificateRawTextId = "certificate-text-id";
        internal const string CertificateRequestRawTextId = "certificate-request-id";
        internal const string CertificatesAdvancedSectionId = "signed-certificates-expanded";
        internal const string CertificatesRawTextSectionId = "signed-certificates-raw-expander";
        internal const string RequestsAdvancedSectionId = "signed-certificate-requests-expanded";
        internal const string RequestsRawTextSectionId = "raw-certificate-requests-expander";
        /// <summary>
        /// Both extensions are handed to the upload button through
        /// `ValidCertificateFileExtensions`.
        /// </summary>
        internal const string CrtFileExtension = ".crt";
        internal const string CertificateFileExtension = ".cer";

        /// <summary>
        /// Each label property calls `Localize` on every read, so the text is looked up again on
        /// each render rather than stored.
        /// </summary>
        private string Title => Localize("CertificatesPage_Title");
        private string SelfSignedLabel => Localize("CertificatesPage_SelfSignedLabel");
        private string OpenRequestsLabel => Localize("CertificatesPage_OpenRequestsLabel");
        private string FileNameLabel => Localize(FilenameLabelString);
        private string HandleNumberLabel => Localize(HandleNumberLabelString);
        private string CommonNameLabel => Localize(CommonNameLabelString);
        private string CountryLabel => Localize(CountryLabelString);
        private string StateLabel => Localize(StateLabelString);
        private string LocalityLabel => Localize(LocalityLabelString);
        private string OrganizationLabel => Localize(OrganizationLabelString);
        private string OrganizationalUnitLabel => Localize(OrganizationalUnitLabelString);
        private string SubjectAltNameLabel => Localize(SubjectAltNameLabelString);
        private string KeyUsageLabel => Localize(KeyUsageLabelString);
        private string SerialNumberLabel => Localize(SerialNumberLabelString);
        private string ValidFromLabel => Localize(ValidFromLabelString);
        private string ValidUntilLabel => Localize(ValidUntilLabelString);
        private string AdvancedLabel => Localize("PageSectionLabel_Advanced");
        private string CertificateTextLabel => Localize("CertificatesPage_CertificateTextLabel");
        private string CertificateRequestTextLabel => Localize("CertificatesPage_RequestsTextLabel");
        private string SSLRequiredMessage => Localize("CertificatesPage_SSLRequiredMessage");
        private string SSLRequiredHeader => Localize("CertificatesPage_SSLRequiredHeader");
        /// <summary>
        /// A new array is built on each access, listing ".cer" before ".crt".
        /// </summary>
        private IReadOnlyList<string> ValidCertificateFileExtensions => new[] { CertificateFileExtension, CrtFileExtension };
        /// <summary>
        /// The localization key is the property's own name via `nameof`, so renaming this property
        /// changes the key it looks up.
        /// </summary>
        private string FailedToConnectHeader => Localize(nameof(FailedToConnectHeader));
        private string RemoteDesktopMessage => Localize("CertificatesPage_RemoteDesktopConnection_Message");

        /// <summary>
        /// Sequence numbers are fixed literals because Blazor's diffing matches frames across
        /// renders by them. Each block keeps its own range (0–3 for gates, 10–13 for the heading
        /// and grid, 20–38 and 40–59 for the columns, 70–71 for the dialog). A new frame needs an
        /// unused number in the right order.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The checks run in a fixed order and each returns early. For example, a remote
            // desktop session that also needs login shows only the remote desktop message.
            if (!ViewModel.ShowInNavigationMenu)
            {
                builder.OpenComponent<PageNotFound>(0);
                builder.CloseComponent();
                return;
            }

            if (ViewModel.IsRemoteDesktopConnection)
            {
                // The gate error messages use sequences 1, 2 and 3, so each region keeps a
                // distinct position even though only one is emitted per render.
                AddErrorMessage(builder, 1, FailedToConnectHeader, RemoteDesktopMessage);
                return;
            }

            if (ViewModel.LoginRequired)
            {
                AddErrorMessage(builder, 2, ViewModel.LoginRequiredHeader, ViewModel.LoginRequiredMessage);
                return;
            }

            if (!ViewModel.IsSslSupported)
            {
                AddErrorMessage(builder, 3, SSLRequiredHeader, SSLRequiredMessage);
                return;
            }

            builder.OpenElement(10, "h1");
            builder.AddContent(11, Title);
            builder.CloseElement();

            // This grid element holds both columns; it is closed after the requests column, just
            // before the dialog is added.
            builder.OpenElement(12, "div");
            builder.AddAttribute(13, "class", "certificates-page-grid");

            builder.OpenElement(20, "div");
            builder.OpenElement(21, "h2");
            builder.AddContent(22, SelfSignedLabel);
            builder.CloseElement();
            builder.OpenComponent<EditableListBox>(23);
            builder.AddAttribute(24, "Items", ViewModel.CertificateNames);
            builder.AddAttribute(25, "SelectedItem", ViewModel.SelectedCertificateName);
            // Wrapping the method in an explicit `Action<string>` picks the factory overload that
            // yields a callback taking the selected name as its argument.
            builder.AddAttribute(26, "SelectedItemChanged", EventCallback.Factory.Create(this, new Action<string>(ViewModel.SelectCertificateByName)));
            builder.AddAttribute(27, "CanRemove", ViewModel.CanRemoveSelectedCertificate);
            builder.AddAttribute(28, "CanAdd", ViewModel.CanAddCertificates);
            builder.AddAttribute(29, "OnClickRemove", EventCallback.Factory.Create(this, ViewModel.RemoveSelectedCertificateAsync));
            // The lambda fixes `CertificateType.SelfSigned`. The requests column calls the same
            // `AddNewCertificateAsync` with `CertificateType.SigningRequest` instead.
            builder.AddAttribute(30, "OnClickAdd", EventCallback.Factory.Create(this, () => ViewModel.AddNewCertificateAsync(CertificateType.SelfSigned)));
            builder.CloseComponent();
            // The third argument sets a CSS class on the value's paragraph; the handle number box
            // passes none, so its paragraph gets no class.
            AddLabeledBox(builder, 31, FileNameLabel, ViewModel.SelectedCertificate.FileName, "left-ellipsis");
            // `AddLabeledBox` takes its value as object, so fields that may not be strings, such
            // as the validity dates below, go through the same helper.
            AddLabeledBox(builder, 32, HandleNumberLabel, ViewModel.SelectedCertificate.HandleNumber);
            AddLabeledBox(builder, 33, CommonNameLabel, ViewModel.SelectedCertificate.CommonName, "right-ellipsis");
            builder.OpenComponent<ExpandableSection>(34);
            builder.AddAttribute(35, "ExpandableSectionID", CertificatesAdvancedSectionId);
            builder.AddAttribute(36, "Expanded", false);
            builder.AddAttribute(37, "Header", AdvancedLabel);
            // The child fragment gets its own builder, so numbering restarts at 0. The lambda
            // reads `ViewModel.SelectedCertificate` when the section renders its content, not when
            // this attribute is added.
            builder.AddAttribute(38, "ChildContent", (RenderFragment)(advanced =>
            {
                AddLabeledBox(advanced, 0, CountryLabel, ViewModel.SelectedCertificate.Country);
                AddLabeledBox(advanced, 1, StateLabel, ViewModel.SelectedCertificate.State);
                AddLabeledBox(advanced, 2, LocalityLabel, ViewModel.SelectedCertificate.Locality);
                AddLabeledBox(advanced, 3, OrganizationLabel, ViewModel.SelectedCertificate.Organization);
                AddLabeledBox(advanced, 4, OrganizationalUnitLabel, ViewModel.SelectedCertificate.OrganizationalUnit);
                AddLabeledBox(advanced, 5, SubjectAltNameLabel, ViewModel.SelectedCertificate.AlternateName);
                AddLabeledBox(advanced, 6, KeyUsageLabel, ViewModel.SelectedCertificate.KeyUsage);
                AddLabeledBox(advanced, 7, SerialNumberLabel, ViewModel.SelectedCertificate.SerialNumber);
                AddLabeledBox(advanced, 8, ValidFromLabel, ViewModel.SelectedCertificate.ValidFrom);
                AddLabeledBox(advanced, 9, ValidUntilLabel, ViewModel.SelectedCertificate.ValidUntil);
                // The raw certificate text is a second collapsible section nested inside the
                // advanced one, numbered 10 after the ten labeled boxes.
                AddRawTextSection(advanced, 10, CertificatesRawTextSectionId, CertificateTextLabel, CertificateRawTextId, ViewModel.SelectedCertificate.RawText);
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(40, "div");
            builder.OpenElement(41, "h2");
            builder.AddContent(42, OpenRequestsLabel);
            builder.CloseElement();
            builder.OpenComponent<EditableListBox>(43);
            builder.AddAttribute(44, "Items", ViewModel.CertificateRequestNames);
            builder.AddAttribute(45, "SelectedItem", ViewModel.SelectedCertificateRequestName);
            builder.AddAttribute(46, "SelectedItemChanged", EventCallback.Factory.Create(this, new Action<string>(ViewModel.SelectCertificateRequestByName)));
            builder.AddAttribute(47, "CanRemove", ViewModel.CanRemoveSelectedCertificateRequest);
            builder.AddAttribute(48, "CanAdd", ViewModel.CanAddCertificateRequests);
            builder.AddAttribute(49, "OnClickRemove", EventCallback.Factory.Create(this, ViewModel.RemoveSelectedCertificateRequestAsync));
            builder.AddAttribute(50, "OnClickAdd", EventCallback.Factory.Create(this, () => ViewModel.AddNewCertificateAsync(CertificateType.SigningRequest)));
            // Only the requests list gets custom header content: an upload button gated by
            // `CanInstallCertificate` and limited to the two certificate extensions.
            builder.AddAttribute(51, "CustomHeaderContent", (RenderFragment)(header =>
            {
                header.OpenComponent<UploadButton>(0);
                header.AddAttribute(1, "CanUpload", ViewModel.CanInstallCertificate);
                header.AddAttribute(2, "UploadFileExtensions", ValidCertificateFileExtensions);
                // The explicit `Func<string, Task>` selects the asynchronous overload, giving a
                // callback that takes a string and is awaited.
                header.AddAttribute(3, "OnClickUpload", EventCallback.Factory.Create(this, new Func<string, Task>(ViewModel.InstallCertificateAsync)));
                header.CloseComponent();
            }));
            builder.CloseComponent();
            AddLabeledBox(builder, 52, FileNameLabel, ViewModel.SelectedCertificateRequest.FileName, "left-ellipsis");
            AddLabeledBox(builder, 53, HandleNumberLabel, ViewModel.SelectedCertificateRequest.HandleNumber);
            AddLabeledBox(builder, 54, CommonNameLabel, ViewModel.SelectedCertificateRequest.CommonName, "right-ellipsis");
            // The same attributes as the certificates section are set in a different order; their
            // sequence numbers, not their order, identify them between renders.
            builder.OpenComponent<ExpandableSection>(55);
            builder.AddAttribute(56, "Header", AdvancedLabel);
            builder.AddAttribute(57, "Expanded", false);
            builder.AddAttribute(58, "ExpandableSectionID", RequestsAdvancedSectionId);
            // Requests show only the six subject fields plus raw text. Key usage, serial number
            // and validity dates appear only for installed certificates.
            builder.AddAttribute(59, "ChildContent", (RenderFragment)(advanced =>
            {
                AddLabeledBox(advanced, 0, CountryLabel, ViewModel.SelectedCertificateRequest.Country);
                AddLabeledBox(advanced, 1, StateLabel, ViewModel.SelectedCertificateRequest.State);
                AddLabeledBox(advanced, 2, LocalityLabel, ViewModel.SelectedCertificateRequest.Locality);
                AddLabeledBox(advanced, 3, OrganizationLabel, ViewModel.SelectedCertificateRequest.Organization);
                AddLabeledBox(advanced, 4, OrganizationalUnitLabel, ViewModel.SelectedCertificateRequest.OrganizationalUnit);
                AddLabeledBox(advanced, 5, SubjectAltNameLabel, ViewModel.SelectedCertificateRequest.AlternateName);
                AddRawTextSection(advanced, 6, RequestsRawTextSectionId, CertificateRequestTextLabel, CertificateRequestRawTextId, ViewModel.SelectedCertificateRequest.RawText);
            }));
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();

            // The add-certificate dialog is placed in the tree with no parameters whenever the
            // page passes all the gate checks.
            builder.OpenElement(70, "div");
            builder.OpenComponent<AddCertificateDialog>(71);
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// `OpenRegion` gives this helper its own numbering space, so its inner sequences 0–2 do
        /// not collide with the sequence the caller passes in.
        /// </summary>
        private static void AddErrorMessage(RenderTreeBuilder builder, int sequence, string header, string message)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<ErrorMessage>(0);
            builder.AddAttribute(1, "Header", header);
            builder.AddAttribute(2, "Message", message);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        /// <summary>
        /// Renders a div with the label and a paragraph holding the value. The region keeps inner
        /// sequences 0–6 separate from the caller's, which is why one helper can be called at
        /// sequences 31–33 and again at 0–9 inside fragments.
        /// </summary>
        private static void AddLabeledBox(RenderTreeBuilder builder, int sequence, string label, object value, string valueClass = null)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "labeled-box");
            builder.OpenElement(2, "label");
            builder.AddContent(3, label);
            builder.CloseElement();
            builder.OpenElement(4, "p");
            // When no class is given, sequence 5 is simply skipped. Diffing tolerates this because
            // the remaining frames keep their fixed numbers.
            if (valueClass != null)
            {
                builder.AddAttribute(5, "class", valueClass);
            }
            builder.AddContent(6, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Emits a collapsed `ExpandableSection` whose content is a `pre` element with the given id
        /// holding the raw text. It is called once inside each column's advanced section, with
        /// different section ids and text ids.
        /// </summary>
        private static void AddRawTextSection(RenderTreeBuilder builder, int sequence, string sectionId, string header, string textId, object rawText)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<ExpandableSection>(0);
            builder.AddAttribute(1, "ExpandableSectionID", sectionId);
            builder.AddAttribute(2, "Header", header);
            builder.AddAttribute(3, "Expanded", false);
            // This passes an extra class name through to the `ExpandableSection`'s content area.
            builder.AddAttribute(4, "CustomChildContentClass", "raw-text-child-content");
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(0, "div");
                content.AddAttribute(1, "class", "raw-text-container");
                content.OpenElement(2, "pre");
                // Each column passes its own text id ("certificate-text-id" or
                // "certificate-request-id"), so the two `pre` elements on the page never share an
                // id.
                content.AddAttribute(3, "id", textId);
                content.AddAttribute(4, "class", "raw-certificate-text");
                content.AddContent(5, rawText);
                content.CloseElement();
                content.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
