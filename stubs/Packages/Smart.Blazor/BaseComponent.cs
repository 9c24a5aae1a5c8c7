// Stands in for Smart.Blazor's BaseComponent: the base of the Smart components, with the members the project calls on them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace Smart.Blazor
{
    /// <summary>
    /// Base of the Smart components: id and classes for the rendered element, child registration,
    /// re-rendering and focus on demand.
    /// </summary>
    public abstract class BaseComponent : ComponentBase, IDisposable
    {
        private readonly List<string> _addedClasses = new();
        private readonly List<BaseComponent> _children = new();
        private bool _focusRequested;
        private bool _focusAfterRender;
        private bool _selectOnFocus;
        private bool _disposed;

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>Gets or sets the id of the rendered element.</summary>
        [Parameter]
        public string Id { get; set; }

        /// <summary>Gets or sets the CSS classes of the rendered element.</summary>
        [Parameter]
        public string Class { get; set; }

        /// <summary>Gets or sets any other attributes, which go onto the rendered element.</summary>
        [Parameter(CaptureUnmatchedValues = true)]
        public IReadOnlyDictionary<string, object> AdditionalAttributes { get; set; }

        /// <summary>Gets the direct child components, in the order they were first rendered.</summary>
        public IEnumerable<BaseComponent> Children => _children;

        /// <summary>Gets or sets the element that <see cref="Focus"/> focuses, where the component captures one.</summary>
        protected ElementReference Element { get; set; }

        /// <summary>Gets whether <see cref="Focus"/> also selects the element's text.</summary>
        protected virtual bool SelectOnFocus => false;

        /// <summary>Re-renders the component, so its child content runs again.</summary>
        public void RefreshState() => InvokeAsync(StateHasChanged);

        public void AddClass(string className)
        {
            if (!_addedClasses.Contains(className))
            {
                _addedClasses.Add(className);
                RefreshState();
            }
        }

        public void RemoveClass(string className)
        {
            if (_addedClasses.Remove(className))
            {
                RefreshState();
            }
        }

        /// <summary>
        /// Focuses the element after the component's next render, so an element that another
        /// component shows at the same time (an opening window) is visible by then.
        /// </summary>
        public void Focus()
        {
            _focusRequested = true;
            _selectOnFocus = SelectOnFocus;
            RefreshState();
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                Dispose(true);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        internal void AddChild(BaseComponent child) => _children.Add(child);

        internal void RemoveChild(BaseComponent child) => _children.Remove(child);

        internal int IndexOfChild(BaseComponent child) => _children.IndexOf(child);

        /// <summary>
        /// Joins the component's own class, the Class parameter and the added classes.
        /// </summary>
        protected string CssClass(params string[] componentClasses) =>
            string.Join(" ", componentClasses.Append(Class).Concat(_addedClasses).Where(c => !string.IsNullOrEmpty(c)));

        /// <summary>Renders the component's element.</summary>
        protected abstract void RenderElement(RenderTreeBuilder builder);

        protected sealed override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Only a render that starts after Focus() leads to the focus: the after-render step of an
            // earlier render can still run after Focus() is called.
            _focusAfterRender |= _focusRequested;
            _focusRequested = false;
            RenderElement(builder);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Only components that capture an element (Button, CheckBox, the text boxes) can be focused.
            if (_focusAfterRender && Element.Id != null)
            {
                _focusAfterRender = false;
                await JSRuntime.InvokeVoidAsync("StubsPackages.focus", Element, _selectOnFocus);
            }
        }
    }
}
