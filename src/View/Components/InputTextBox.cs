using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace NationalInstruments.WebConfiguration.View.Components
{
    /// <summary>
    ///     The <see cref="InputTextBox"/> maintains an extra interop object to stream pasted text event
    /// </summary>
    public class InputTextBox : OwningComponentBase
    {
        internal const string ContainerClass = "inputtextbox-container";
        internal const string DisabledContainerClass = "inputtextbox-disabled";
        internal const string ErrorContainerClass = "inputtextbox-error";
        private DotNetObjectReference<InputTextBox> _objectReference;
        private string _value = string.Empty;

        /// <summary>
        ///     Gets or sets a value for the InputId attribute
        /// </summary>
        [Parameter] public string InputId { get; set; } = string.Empty;

        /// <summary>
        ///     The <see cref="IJSRuntime"/> provided by the <see cref="ComponentBase"/>
        /// </summary>
        [Inject] public IJSRuntime JSRuntime { get; set; }

        /// <summary>
        ///     Gets of sets a value for the Value attribute
        /// </summary>
        [Parameter]
        public string Value
        {
            get { return _value; }

            set
            {
                // Returning early on an equal value keeps ValueChanged from firing when the parent
                // pushes the same value back through binding, which would otherwise cause a
                // callback loop.
                if (string.Equals(_value, value)) { return; }
                _value = value;
                // The task is not awaited; a handler that fails asynchronously is not observed by
                // this setter.
                ValueChanged.InvokeAsync(value);
            }
        }

        /// <summary>
        ///     Gets or sets a value to disable the control
        /// </summary>
        [Parameter] public bool Disabled { get; set; }

        /// <summary>
        ///     Gets or sets a value to adjust the styling when there's an error
        /// </summary>
        [Parameter] public bool ShowError { get; set; }

        /// <summary>
        ///     Gets or sets a value for the oninput event
        /// </summary>
        [Parameter] public EventCallback<ChangeEventArgs> OnInput { get; set; }

        /// <summary>
        ///     Gets or sets a callback for notifying the value changed
        /// </summary>
        [Parameter] public EventCallback<string> ValueChanged { get; set; }

        /// <summary>
        ///     This callback is called when user pastes through JSInterop
        /// </summary>
        [Parameter] public System.Func<string, bool> ValuePasted { get; set; }

        /// <summary>
        ///     This method is invoked when the user copies/pastes through JSInterop
        /// </summary>
        /// <param name="pastedText">Pasted text input provided through JSInterop</param>
        [JSInvokable("OnInputTextBoxPaste")]
        public bool OnInputTextBoxPaste(string pastedText)
        {
            // With no handler, false tells the script side the paste was not handled.
            if (ValuePasted == null) { return false; }

            return ValuePasted(pastedText);
        }

        /// <summary>
        ///     Disposes the underlying DotnetObjectReference
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _objectReference?.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Created lazily on first focus and reused for every later focus, so the script side
        /// always holds the same reference until Dispose releases it.
        /// </summary>
        private DotNetObjectReference<InputTextBox> ObjectReference
        {
            get
            {
                if (_objectReference == null)
                {
                    _objectReference = DotNetObjectReference.Create(this);
                }

                return _objectReference;
            }
        }

        private void OnFocus()
        {
            // Only the in-process runtime, as in WebAssembly, supports the synchronous InvokeVoid;
            // on any other runtime focus tracking is skipped and pastes are not routed here.
            if (JSRuntime is IJSInProcessRuntime inProcessRuntime)
            {
                // Registers this instance and its input id with the script so a paste in that
                // input calls back into OnInputTextBoxPaste.
                inProcessRuntime.InvokeVoid("PasteHandler.setFocusedControlInstance", ObjectReference, InputId);
            }
        }

        private void OnFocusLost()
        {
            if (JSRuntime is IJSInProcessRuntime inProcessRuntime)
            {
                // Clears the registration so a paste elsewhere is not routed to this box.
                inProcessRuntime.InvokeVoid("PasteHandler.clearFocusedControlInstance");
            }
        }

        private string EnableDisableClass => Disabled ? DisabledContainerClass : string.Empty;

        private string ErrorClass => ShowError ? ErrorContainerClass : string.Empty;

        ///<inheritdoc/>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "inputtextbox-container " + EnableDisableClass + " " + ErrorClass);
            builder.AddMarkupContent(2, "\r\n");

            // Gracefully handle pasted text event when ValuePasted is not provided
            if (ValuePasted == null)
            {
                builder.AddContent(3, "        ");
                builder.OpenElement(4, "input");
                builder.AddAttribute(5, "readonly", Disabled);
                builder.AddAttribute(6, "id", InputId);
                builder.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
                builder.AddAttribute(8, "value", BindConverter.FormatValue(Value));
                builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, value => Value = value, Value));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(10, "\r\n");
            }
            else
            {
                builder.AddContent(11, "        ");
                builder.OpenElement(12, "input");
                builder.AddAttribute(13, "readonly", Disabled);
                builder.AddAttribute(14, "id", InputId);
                builder.AddAttribute(15, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnInput));
                builder.AddAttribute(16, "onfocus", EventCallback.Factory.Create<FocusEventArgs>(this, e => OnFocus()));
                builder.AddAttribute(17, "onfocusout", EventCallback.Factory.Create<FocusEventArgs>(this, e => OnFocusLost()));
                // This is a plain script string, not a callback; the name passed must match the
                // JSInvokable name on OnInputTextBoxPaste.
                builder.AddAttribute(18, "onpaste", "PasteHandler.routePasteEventToHandler(event, 'OnInputTextBoxPaste')");
                builder.AddAttribute(19, "value", BindConverter.FormatValue(Value));
                // The binder writes through the Value setter, so a user edit also raises
                // ValueChanged.
                builder.AddAttribute(20, "onchange", EventCallback.Factory.CreateBinder(this, value => Value = value, Value));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(21, "\r\n");
            }

            builder.CloseElement();
        }
    }
}
