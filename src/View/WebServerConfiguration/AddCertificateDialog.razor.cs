/*
 * Renders a Blazor dialog that collects a new certificate's subject fields and an optional expiry
 * date, and writes each edit straight into AddCertificateDialogViewModel. BuildRenderTree wraps
 * everything in a DialogWindow and hands it two render fragments. The first holds seven labeled
 * text boxes, plus a date input when ShowValidUntil is true. The second holds the OK and Cancel
 * buttons. OK and the Enter key both call OnClickYes, and the OK button is disabled while
 * CanSubmit is false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NationalInstruments.WebConfiguration.View.Components;
using NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration;
using CertificatesPageStrings = NationalInstruments.WebConfiguration.Resources.LocalizedStrings;
using System;
using System.Globalization;

namespace NationalInstruments.WebConfiguration.View.WebServerConfiguration
{
    /// <summary>
    /// Dialog component for Add Certificates page.
    /// </summary>
    public class AddCertificateDialog : DialogBase<AddCertificateDialogViewModel>
    {
        /// <summary>
        /// Element ids and CSS class names written into the markup exactly as given, so anything
        /// that locates these elements must use the same strings.
        /// </summary>
        internal static readonly string WindowId = "certificate-add-dialog-window-id";
        internal static readonly string OkId = "cerificate-dialog-ok";
        internal static readonly string CancelId = "certificate-dialog-cancel";
        internal static readonly string WindowClasses = "certificate-add-dialog-window";
        internal static readonly string DialogContentId = "certificate-add-content";
        internal static readonly string CommonNameId = "certificate-add-common-name";
        internal static readonly string CountryId = "certificate-add-country";
        internal static readonly string StateId = "certificate-add-state";
        internal static readonly string LocalityId = "certificate-add-locality";
        internal static readonly string OrganizationId = "certificate-add-organization";
        internal static readonly string OrganizationalUnitId = "certificate-add-organizational-unit";
        internal static readonly string SubjectAltNameId = "certificate-add-subject-alt-name";
        internal static readonly string ValidUntilId = "certificate-add-valid-until";

        /// <summary>
        /// Pattern used both to format ValidUntil and to parse it back, matching the yyyy-MM-dd
        /// form that HTML date inputs exchange; month 3, day 5 is written as 03-05.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd";

        /// <summary>
        /// Each label passes a resource key name, taken with nameof so a missing key fails to
        /// compile, to Localize, and the text is fetched again every time the property is read
        /// during a render.
        /// </summary>
        private string CommonNameLabel => Localize(nameof(CertificatesPageStrings.CertificatesPage_CommonNameLabel));
        private string CountryLabel => Localize(nameof(CertificatesPageStrings.CertificatesPage_CountryLabel));
        private string StateLabel => Localize(nameof(CertificatesPageStrings.CertificatesPage_StateLabel));
        private string LocalityLabel => Localize(nameof(CertificatesPageStrings.CertificatesPage_LocalityLabel));
        private string OrganizationLabel => Localize(nameof(CertificatesPageStrings.CertificatesPage_OrganizationLabel));
        private string OrganizationalUnitLabel => Localize(nameof(CertificatesPageStrings.CertificatesPage_OrganizationalUnitLabel));
        private string SubjectAltNameLabel => Localize(nameof(CertificatesPageStrings.CertificatesPage_SubjectAltNameLabel));
        private string ValidUntilLabel => Localize(nameof(CertificatesPageStrings.CertificatesPage_ValidUntilLabel));

        private string OkButtonText => Localize(nameof(CertificatesPageStrings.Dialog_OK));
        private string CancelButtonText => Localize(nameof(CertificatesPageStrings.Dialog_Cancel));

        /// <summary>
        /// Registered as the DialogWindow's OnKeyPress callback; every key other than Enter is
        /// ignored.
        /// </summary>
        private void OnKeyPress(KeyboardEventArgs args)
        {
            // Enter calls OnClickYes directly; the view model checks CanSubmit, as the disabled OK
            // button does.
            if (args.Key == EnterKey)
            {
                ViewModel.OnClickYes();
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The literal sequence numbers 0 to 8 stay fixed, so Blazor's diff matches each
            // attribute with its counterpart from the previous render.
            builder.OpenComponent<DialogWindow>(0);
            builder.AddAttribute(1, "WindowId", WindowId);
            builder.AddAttribute(2, "Title", ViewModel.Title);
            builder.AddAttribute(3, "OnKeyPress", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyPress));
            builder.AddAttribute(4, "WindowClasses", WindowClasses);
            builder.AddAttribute(5, "DialogContentId", DialogContentId);
            // The method groups are cast to RenderFragment so DialogWindow invokes them inside its
            // own tree, where they read the view model's current values.
            builder.AddAttribute(6, "DialogContent", (RenderFragment)BuildDialogContent);
            builder.AddAttribute(7, "FooterContent", (RenderFragment)BuildFooterContent);
            // Stores the rendered DialogWindow instance in the inherited DialogWindow property,
            // which is set only once this component has rendered.
            builder.AddComponentReferenceCapture(8, component => DialogWindow = (DialogWindow)component);
            builder.CloseComponent();
        }

        private void BuildDialogContent(RenderTreeBuilder builder)
        {
            // Numbers 0 to 6 serve as region sequence numbers, and each lambda writes the edited
            // text back to the matching view model property.
            BuildLabeledTextBox(builder, 0, CommonNameId, CommonNameLabel, ViewModel.CommonName, value => ViewModel.CommonName = value);
            BuildLabeledTextBox(builder, 1, CountryId, CountryLabel, ViewModel.Country, value => ViewModel.Country = value);
            BuildLabeledTextBox(builder, 2, StateId, StateLabel, ViewModel.State, value => ViewModel.State = value);
            BuildLabeledTextBox(builder, 3, LocalityId, LocalityLabel, ViewModel.Locality, value => ViewModel.Locality = value);
            BuildLabeledTextBox(builder, 4, OrganizationId, OrganizationLabel, ViewModel.Organization, value => ViewModel.Organization = value);
            BuildLabeledTextBox(builder, 5, OrganizationalUnitId, OrganizationalUnitLabel, ViewModel.OrganizationalUnit, value => ViewModel.OrganizationalUnit = value);
            BuildLabeledTextBox(builder, 6, SubjectAltNameId, SubjectAltNameLabel, ViewModel.SubjectAltName, value => ViewModel.SubjectAltName = value);

            // The date row continues at sequence 7, after the text boxes; when ShowValidUntil is
            // false its frames are simply absent from the tree.
            if (ViewModel.ShowValidUntil)
            {
                builder.OpenElement(7, "div");
                builder.AddAttribute(8, "class", "labeled-box");
                builder.OpenElement(9, "label");
                builder.AddAttribute(10, "for", ValidUntilId);
                builder.AddContent(11, ValidUntilLabel);
                builder.CloseElement();
                builder.OpenElement(12, "input");
                builder.AddAttribute(13, "id", ValidUntilId);
                builder.AddAttribute(14, "type", "date");
                // Invariant culture keeps the yyyy-MM-dd form whatever the user's culture is,
                // because a date input rejects values in other forms.
                builder.AddAttribute(15, "value", BindConverter.FormatValue(ViewModel.ValidUntil, DateFormat, CultureInfo.InvariantCulture));
                // The binder parses the posted string with the same format and culture back into a
                // DateTime before the setter assigns it.
                builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => ViewModel.ValidUntil = value, ViewModel.ValidUntil, DateFormat, CultureInfo.InvariantCulture));
                // Marks onchange as updating the value attribute, so the renderer records the
                // browser's new value and its next diff does not treat that value as a change.
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        /// <summary>
        /// The sequence argument is the caller's number for the whole region. The label's for
        /// attribute and InputId share inputId, which ties each label to its box.
        /// </summary>
        private void BuildLabeledTextBox(RenderTreeBuilder builder, int sequence, string inputId, string label, string value, Action<string> valueChanged)
        {
            // A region gives each call its own sequence space. The same literal numbers 0 to 9 can
            // repeat in every call without clashing with the caller's numbers or with each other.
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "labeled-box");
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "for", inputId);
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenComponent<InputTextBox>(5);
            builder.AddAttribute(6, "InputId", inputId);
            builder.AddAttribute(7, "Value", value);
            // ValueChanged updates the view model when the input raises its change event.
            builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, valueChanged));
            // Each keystroke reaches the view model too, so Enter, which comes before the input's
            // change event, submits the text just typed.
            builder.AddAttribute(9, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => valueChanged((string)e.Value)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseRegion();
        }

        private void BuildFooterContent(RenderTreeBuilder builder)
        {
            // The two buttons use sequences 0 to 4 and 5 to 8; each ChildContent fragment gets its
            // own builder, so it starts again at 0.
            builder.OpenComponent<Smart.Blazor.Button>(0);
            builder.AddAttribute(1, "id", OkId);
            builder.AddAttribute(2, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.OnClickYes));
            // Recomputed on every render from CanSubmit, so the button is enabled only after a
            // rerender sees the view model ready.
            builder.AddAttribute(3, "Disabled", !ViewModel.CanSubmit);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(content => content.AddContent(0, OkButtonText)));
            builder.CloseComponent();

            builder.OpenComponent<Smart.Blazor.Button>(5);
            builder.AddAttribute(6, "id", CancelId);
            // Cancel has no Disabled attribute, so it stays clickable whatever the field values
            // are.
            builder.AddAttribute(7, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.OnClickNo));
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(content => content.AddContent(0, CancelButtonText)));
            builder.CloseComponent();
        }
    }
}
