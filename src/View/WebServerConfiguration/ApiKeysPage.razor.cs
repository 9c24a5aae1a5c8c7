/*
 * Renders a Blazor page for viewing and editing an API access ID, secret ID and valid timestamp
 * window, and hands all editing, saving, reverting, key generation and reset to
 * ApiKeysPageViewModel. BuildRenderTree builds the markup by hand and binds each input and button
 * to view model members, so typing writes values and marks the model dirty. HandlePaste serves as
 * the paste hook of both ID boxes: it recognizes a combined key string and fills both fields at
 * once. The copy buttons call a named JavaScript function. On success they briefly show a
 * per-field message, driven by two bool flags that ShowSuccessTextAsync sets and BuildRenderTree
 * reads; on failure they open the injected error dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NationalInstruments.WebConfiguration.View.Components;
using NationalInstruments.WebConfiguration.ViewModel;
using NationalInstruments.WebConfiguration.ViewModel.WebServerConfiguration;

namespace NationalInstruments.WebConfiguration.View.WebServerConfiguration
{
    [Route("api-key")]
    public class ApiKeysPage : ViewBase<ApiKeysPageViewModel>
    {
        /// <summary>
        /// Element ids for the page's markup. AccessId and SecretId also act as keys: CopyIdAsync
        /// sends them to JavaScript, and ShowSuccessTextAsync compares against AccessId to decide
        /// which success flag to toggle.
        /// </summary>
        internal const string HeaderId = "api-keys-page-header";
        internal const string RevertButtonId = "api-keys-page-revert-button";
        internal const string SaveButtonId = "api-keys-page-save-button";
        internal const string GenerateKeyButtonId = "api-keys-page-generate-key-button";
        internal const string ResetButtonId = "api-keys-page-reset-button";
        internal const string AccessId = "api-keys-page-access-id-textbox";
        internal const string SecretId = "api-keys-page-secret-id-textbox";
        internal const string TimestampId = "api-keys-page-timestamp-textbox";
        internal const string CopyAccessToClipboardId = "api-keys-page-copy-access-to-clip-id";
        internal const string CopySecretToClipboardId = "api-keys-page-copy-secret-to-clip-id";
        internal const string CopyAccessSuccessTextId = "api-keys-page-copy-access-success-id";
        internal const string CopySecretSuccessTextId = "api-keys-page-copy-secret-success-id";
        /// <summary>
        /// The JavaScript function must be defined on the hosting page. It receives the text box id
        /// and the copy button id and must return a bool that reports whether the copy worked.
        /// </summary>
        internal const string JavaScriptCopyToClipboardMethodName = "copyToClipboard";

        /// <summary>
        /// The pattern is anchored only at the start, so trailing text after the closing bracket of
        /// the secret still matches. Each captured ID must be exactly 44 characters from the Base64
        /// alphabet. The regex lets '=' appear anywhere, so HandlePaste decodes both values as a
        /// real format check. For example, a 44-character value ending in one '=' decodes to
        /// 44/4*3-1 = 32 bytes.
        /// </summary>
        public const string WIFPasteFormatRegex = "^WebServicesSecurityKey:AccessID\\<([A-Za-z0-9/\\+=]{44})\\>SecretID\\<([A-Za-z0-9/\\+=]{44})\\>";
        /// <summary>
        /// These captions are looked up through Localize on every access, so each render uses the
        /// current localized strings.
        /// </summary>
        private string Title => Localize("ApiKeysPage_Title");
        private string RevertText => Localize("RevertButton_Caption");
        private string SaveText => Localize("SaveButton_Caption");
        private string GenerateText => Localize("ApiKeysPage_GenerateKeyLabel");
        private string ResetText => Localize("ApiKeysPage_ResetLabel");
        private string AccessIdLabel => Localize("ApiKeysPage_AccessIdLabel");
        private string SecretIdLabel => Localize("ApiKeysPage_SecretIdLabel");
        private string ValidTimestampLabel => Localize("ApiKeysPage_TimestampWindowLabel");
        private string CopyToClipboardText => Localize("ApiKeysPage_CopyLabel");
        /// <summary>
        /// Internal rather than private so that CopyIdAsync's dialog title and fallback message can
        /// be read from outside the class.
        /// </summary>
        internal string CopyErrorTitle => Localize("ApiKeysPage_CopyErrorTitle");
        internal string CopyErrorMessage => Localize("ApiKeysPage_CopyErrorMessage");
        private string CopySuccessText => Localize("ApiKeysPage_CopySuccessText");

        [Inject]
        private IJSRuntime JavaScriptRuntime { get; set; }

        [Inject]
        private ErrorDialogViewModel ErrorDialog { get; set; }

        /// <summary>
        /// Returns void so it fits the Action overload of EventCallback.Factory.Create used for the
        /// access copy button. The framework therefore does not await the copy or the success-text
        /// delay that follows it.
        /// </summary>
        private async void CopyAccessId() => await CopyIdAsync(AccessId, CopyAccessToClipboardId);

        private async void CopySecretId() => await CopyIdAsync(SecretId, CopySecretToClipboardId);

        /// <summary>
        /// A false result from JavaScript shows the generic localized error message. A JSException
        /// shows the exception's own message instead. Success shows no dialog. Because the success
        /// path awaits ShowSuccessTextAsync, this method does not return until the success text has
        /// been hidden again.
        /// </summary>
        private async Task CopyIdAsync(string textBoxId, string buttonId)
        {
            // Set before the try so that it stays the default for the false-result path and is
            // only replaced when an exception supplies a more specific message.
            string error = CopyErrorMessage;
            bool result;
            try
            {
                result = await JavaScriptRuntime.InvokeAsync<bool>(JavaScriptCopyToClipboardMethodName, textBoxId, buttonId);
                if (result)
                {
                    await ShowSuccessTextAsync(textBoxId);
                }
            }

            catch(JSException exception)
            {
                error = exception.Message;
                result = false;
            }

            if (!result)
            {
                await ErrorDialog.ShowAsync(error, CopyErrorTitle);
            }
        }

        /// <summary>
        /// Any text box id other than AccessId is treated as the secret box. If that field's
        /// message is already visible, the method returns at once, so repeated clicks do not stack
        /// timers. For example, with clicks at 0 s and 1 s and the default delay, the second click
        /// returns immediately and the text disappears at 2 s. StateHasChanged is called after
        /// setting the flag to render the message, and again after clearing it to remove the
        /// message.
        /// </summary>
        private async Task ShowSuccessTextAsync(string textBoxId)
        {
            if (textBoxId == AccessId)
            {
                if (_showAccessCopySuccessText)
                {
                    return;
                }
                _showAccessCopySuccessText = true;
            }
            else
            {
                if (_showSecretCopySuccessText)
                {
                    return;
                }
                _showSecretCopySuccessText = true;
            }
            StateHasChanged();
            // Awaits the replaceable delay, which defaults to two seconds.
            await CopySuccessHideDelayFunction();
            if (textBoxId == AccessId)
            {
                _showAccessCopySuccessText = false;
            }
            else
            {
                _showSecretCopySuccessText = false;
            }
            StateHasChanged();
        }

        /// <summary>
        /// Returns true only when the pasted text was recognized and applied. Both ID boxes
        /// register this method as ValuePasted, so pasting the combined string into either box
        /// fills both fields and marks the model dirty. Any non-matching or non-Base64 paste
        /// returns false and leaves the view model untouched.
        /// </summary>
        internal bool HandlePaste(string pastedText)
        {
            Match match = Regex.Match(pastedText, WIFPasteFormatRegex);
            // When the pattern matches, the group count is always 3 (the whole match plus the two
            // captures), so this extra check does not reject any successful match.
            if (match.Success && match.Groups.Count == 3)
            {
                var accessId = match.Groups[1].Value;
                var secretId = match.Groups[2].Value;
                try
                {
                    // Both values are decoded before any setter runs, so a bad secret cannot leave
                    // a half-applied pair where only the access ID was changed. The decoded bytes
                    // are discarded because only a possible FormatException matters here.
                    _ = Convert.FromBase64String(accessId);
                    _ = Convert.FromBase64String(secretId);
                    // This method is synchronous, so the view model setters are started without
                    // being awaited, and the method returns true right away.
                    ViewModel.SetAccessIdAsync(accessId);
                    ViewModel.SetSecretIdAsync(secretId);
                    ViewModel.SetIsDirtyAsync(true);
                    return true;
                }
                catch (FormatException)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Sequence numbers are fixed literals tied to their position in the code, and Blazor's
        /// diffing relies on each one staying constant for the same place. New content needs new
        /// unique numbers, not renumbering. The navigation check comes first, so a hidden page
        /// renders PageNotFound even when login is required. The login check then replaces the
        /// whole form with an error message.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            if (!ViewModel.ShowInNavigationMenu)
            {
                builder.AddContent(0, "    ");
                builder.OpenComponent<PageNotFound>(1);
                builder.CloseComponent();
                builder.AddMarkupContent(2, "\r\n");
                return;
            }
            builder.AddMarkupContent(3, "\r\n");
            if (ViewModel.LoginRequired)
            {
                builder.AddContent(4, "    ");
                builder.OpenComponent<ErrorMessage>(5);
                builder.AddAttribute(6, "Message", ViewModel.LoginRequiredMessage);
                builder.AddAttribute(7, "Header", ViewModel.LoginRequiredHeader);
                builder.CloseComponent();
                builder.AddMarkupContent(8, "\r\n");
                return;
            }
            builder.AddMarkupContent(9, "\r\n");

            builder.OpenElement(10, "h1");
            builder.AddAttribute(11, "id", HeaderId);
            builder.AddContent(12, Title);
            builder.CloseElement();
            builder.AddMarkupContent(13, "\r\n");

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "securitypage-twocolumn-grid-container");
            builder.AddMarkupContent(16, "\r\n    ");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "securitypage-button-bar");
            builder.AddMarkupContent(19, "\r\n        ");

            builder.OpenComponent<Smart.Blazor.Button>(20);
            builder.AddAttribute(21, "id", RevertButtonId);
            // Revert is enabled only while the model is dirty, while Save follows the view model's
            // separate CanSave rule.
            builder.AddAttribute(22, "Disabled", !ViewModel.IsDirty);
            builder.AddAttribute(23, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.RevertWithPromptAsync));
            builder.AddAttribute(24, "ChildContent", (RenderFragment)(revertContent =>
            {
                revertContent.AddMarkupContent(25, "\r\n            ");
                revertContent.AddContent(26, RevertText);
                revertContent.AddMarkupContent(27, "\r\n        ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(28, "\r\n        ");

            builder.OpenComponent<Smart.Blazor.Button>(29);
            builder.AddAttribute(30, "id", SaveButtonId);
            builder.AddAttribute(31, "Disabled", !ViewModel.CanSave);
            builder.AddAttribute(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.SaveAsync));
            builder.AddAttribute(33, "ChildContent", (RenderFragment)(saveContent =>
            {
                saveContent.AddMarkupContent(34, "\r\n            ");
                saveContent.AddContent(35, SaveText);
                saveContent.AddMarkupContent(36, "\r\n        ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(37, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(38, "\r\n");
            builder.CloseElement();
            builder.AddMarkupContent(39, "\r\n");

            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "api-keys-content");
            builder.AddMarkupContent(42, "\r\n    ");
            builder.OpenElement(43, "div");
            builder.AddAttribute(44, "class", "api-keys-wide-text");
            builder.AddMarkupContent(45, "\r\n        ");

            builder.OpenElement(46, "div");
            builder.AddAttribute(47, "class", "labeled-box");
            builder.AddMarkupContent(48, "\r\n            ");
            builder.OpenElement(49, "label");
            builder.AddContent(50, AccessIdLabel);
            builder.CloseElement();
            builder.AddMarkupContent(51, "\r\n            ");
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "api-keys-text-and-button");
            builder.AddMarkupContent(54, "\r\n                ");
            builder.OpenComponent<InputTextBox>(55);
            builder.AddAttribute(56, "InputId", AccessId);
            builder.AddAttribute(57, "Value", ViewModel.AccessId);
            // ValueChanged writes the new text into the view model. OnInput marks the model dirty
            // on each input event, which enables Revert independently of when the value is
            // committed.
            builder.AddAttribute(58, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel.SetAccessIdAsync(value)));
            builder.AddAttribute(59, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, args => ViewModel.SetIsDirtyAsync(true)));
            // Pasting goes through HandlePaste, which may overwrite both the access and secret
            // fields.
            builder.AddAttribute(60, "ValuePasted", new Func<string, bool>(HandlePaste));
            // CanEditApiKey gates all three inputs and the Generate button, but not the copy
            // buttons, so keys stay copyable while read-only.
            builder.AddAttribute(61, "Disabled", !ViewModel.CanEditApiKey);
            builder.CloseComponent();
            builder.AddMarkupContent(62, "\r\n                ");
            builder.OpenComponent<ContainerWithToolTip>(63);
            builder.AddAttribute(64, "ToolTipText", CopyToClipboardText);
            builder.AddAttribute(65, "Content", (RenderFragment)(toolTipContent =>
            {
                toolTipContent.AddMarkupContent(66, "\r\n                        ");
                toolTipContent.OpenComponent<Smart.Blazor.Button>(67);
                toolTipContent.AddAttribute(68, "class", "icon-button api-keys-icon-button");
                toolTipContent.AddAttribute(69, "id", CopyAccessToClipboardId);
                // This button's id is the second argument CopyIdAsync passes to JavaScript, next
                // to the access text box id.
                toolTipContent.AddAttribute(70, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAccessId));
                toolTipContent.AddAttribute(71, "ChildContent", (RenderFragment)(iconContent =>
                {
                    iconContent.AddMarkupContent(72, "\r\n                            <div class=\"ni-icon copy-icon\"></div>\r\n                        ");
                }));
                toolTipContent.CloseComponent();
                toolTipContent.AddMarkupContent(73, "\r\n                    ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(74, "\r\n");
            // The success message is present only while ShowSuccessTextAsync holds the access flag
            // set, which is roughly the length of the hide delay.
            if (_showAccessCopySuccessText)
            {
                builder.AddContent(75, "                    ");
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "id", CopyAccessSuccessTextId);
                builder.AddAttribute(78, "class", "copy-success-text");
                builder.AddContent(79, CopySuccessText);
                builder.CloseElement();
                builder.AddMarkupContent(80, "\r\n");
            }
            builder.AddContent(81, "            ");
            builder.CloseElement();
            builder.AddMarkupContent(82, "\r\n        ");
            builder.CloseElement();
            builder.AddMarkupContent(83, "\r\n        ");

            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "labeled-box");
            builder.AddMarkupContent(86, "\r\n            ");
            builder.OpenElement(87, "label");
            builder.AddContent(88, SecretIdLabel);
            builder.CloseElement();
            builder.AddMarkupContent(89, "\r\n            ");
            builder.OpenElement(90, "div");
            builder.AddAttribute(91, "class", "api-keys-text-and-button");
            builder.AddMarkupContent(92, "\r\n                ");
            builder.OpenComponent<InputTextBox>(93);
            builder.AddAttribute(94, "InputId", SecretId);
            builder.AddAttribute(95, "Value", ViewModel.SecretId);
            // This mirrors the access box but writes the value through SetSecretIdAsync.
            builder.AddAttribute(96, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel.SetSecretIdAsync(value)));
            builder.AddAttribute(97, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, args => ViewModel.SetIsDirtyAsync(true)));
            builder.AddAttribute(98, "ValuePasted", new Func<string, bool>(HandlePaste));
            builder.AddAttribute(99, "Disabled", !ViewModel.CanEditApiKey);
            builder.CloseComponent();
            builder.AddMarkupContent(100, "\r\n                ");
            builder.OpenComponent<ContainerWithToolTip>(101);
            builder.AddAttribute(102, "ToolTipText", CopyToClipboardText);
            builder.AddAttribute(103, "Content", (RenderFragment)(toolTipContent =>
            {
                toolTipContent.AddMarkupContent(104, "\r\n                        ");
                toolTipContent.OpenComponent<Smart.Blazor.Button>(105);
                toolTipContent.AddAttribute(106, "class", "icon-button api-keys-icon-button");
                toolTipContent.AddAttribute(107, "id", CopySecretToClipboardId);
                // CopySecretId passes the secret text box id, so ShowSuccessTextAsync toggles the
                // secret flag through its else branch.
                toolTipContent.AddAttribute(108, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, CopySecretId));
                toolTipContent.AddAttribute(109, "ChildContent", (RenderFragment)(iconContent =>
                {
                    iconContent.AddMarkupContent(110, "\r\n                            <div class=\"ni-icon copy-icon\"></div>\r\n                        ");
                }));
                toolTipContent.CloseComponent();
                toolTipContent.AddMarkupContent(111, "\r\n                    ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(112, "\r\n");
            // This block is driven by the secret flag, so the two fields' messages appear and hide
            // independently.
            if (_showSecretCopySuccessText)
            {
                builder.AddContent(113, "                    ");
                builder.OpenElement(114, "div");
                builder.AddAttribute(115, "id", CopySecretSuccessTextId);
                builder.AddAttribute(116, "class", "copy-success-text");
                builder.AddContent(117, CopySuccessText);
                builder.CloseElement();
                builder.AddMarkupContent(118, "\r\n");
            }
            builder.AddContent(119, "            ");
            builder.CloseElement();
            builder.AddMarkupContent(120, "\r\n        ");
            builder.CloseElement();
            builder.AddMarkupContent(121, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(122, "\r\n    ");

            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "labeled-box");
            builder.AddMarkupContent(125, "\r\n        ");
            builder.OpenElement(126, "label");
            builder.AddContent(127, ValidTimestampLabel);
            builder.CloseElement();
            builder.AddMarkupContent(128, "\r\n        ");
            builder.OpenComponent<InputTextBox>(129);
            builder.AddAttribute(130, "InputId", TimestampId);
            // The timestamp window is bound as a string and handed unparsed to
            // SetValidWindowInMinutesAsync. Unlike the ID boxes, it has no paste handler.
            builder.AddAttribute(131, "Value", ViewModel.ValidWindowInMinutes);
            builder.AddAttribute(132, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel.SetValidWindowInMinutesAsync(value)));
            builder.AddAttribute(133, "OnInput", EventCallback.Factory.Create<ChangeEventArgs>(this, args => ViewModel.SetIsDirtyAsync(true)));
            builder.AddAttribute(134, "Disabled", !ViewModel.CanEditApiKey);
            builder.CloseComponent();
            builder.AddMarkupContent(135, "\r\n    ");
            builder.CloseElement();
            builder.AddMarkupContent(136, "\r\n");
            builder.CloseElement();
            builder.AddMarkupContent(137, "\r\n");

            builder.OpenElement(138, "div");
            builder.AddAttribute(139, "class", "api-keys-button-bar");
            builder.AddMarkupContent(140, "\r\n    ");
            builder.OpenComponent<Smart.Blazor.Button>(141);
            builder.AddAttribute(142, "id", GenerateKeyButtonId);
            // Generating keys is delegated entirely to the view model and shares the CanEditApiKey
            // gate with the inputs.
            builder.AddAttribute(143, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.GenerateKeysAsync));
            builder.AddAttribute(144, "Disabled", !ViewModel.CanEditApiKey);
            builder.AddAttribute(145, "ChildContent", (RenderFragment)(generateContent =>
            {
                generateContent.AddMarkupContent(146, "\r\n        ");
                generateContent.AddContent(147, GenerateText);
                generateContent.AddMarkupContent(148, "\r\n    ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(149, "\r\n    ");
            builder.OpenComponent<Smart.Blazor.Button>(150);
            builder.AddAttribute(151, "id", ResetButtonId);
            builder.AddAttribute(152, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ViewModel.ResetToDefaultAsync));
            // Reset has its own CanResetToDefault condition and does not depend on CanEditApiKey.
            builder.AddAttribute(153, "Disabled", !ViewModel.CanResetToDefault);
            builder.AddAttribute(154, "ChildContent", (RenderFragment)(resetContent =>
            {
                resetContent.AddMarkupContent(155, "\r\n        ");
                resetContent.AddContent(156, ResetText);
                resetContent.AddMarkupContent(157, "\r\n    ");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(158, "\r\n");
            builder.CloseElement();
        }

        /// <summary>
        /// The flags are set and cleared only by ShowSuccessTextAsync and are read by
        /// BuildRenderTree. Both start false, so no success text shows on first render.
        /// </summary>
        private bool _showAccessCopySuccessText;
        private bool _showSecretCopySuccessText;

        /// <summary>
        /// The hide delay is a settable function so that a different wait can be supplied.
        /// CopyIdAsync's completion waits on whatever task it returns.
        /// </summary>
        internal Func<Task> CopySuccessHideDelayFunction { get; set; } = () => Task.Delay(TimeSpan.FromSeconds(2));
    }
}
