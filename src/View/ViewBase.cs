using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using NationalInstruments.WebConfiguration.ViewModel;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.View
{
    /// <summary>
    /// View base class using MVVM pattern.
    /// Views should derive from this class, which facilitates binding of
    /// their properties to the associated view model.
    /// </summary>
    /// <typeparam name="TViewModel">The type of the view model associated with the view.</typeparam>
    public abstract class ViewBase<TViewModel> : LocalizedComponentBase
        where TViewModel : ViewModelBase
    {
        /// <summary>
        /// Gets or sets the view model associated with the view.
        /// </summary>
        #pragma warning disable BL0006
        [Inject]
        protected TViewModel ViewModel { get; private set; }
        #pragma warning restore BL0006

        /// <summary>
        /// Invoked when the component has been initialized after the associated ViewModel has been assigned.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            // Subscribing here, after injection, means the view model is already assigned.
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            await base.OnInitializedAsync();
        }
        
        /// <summary>
        /// Invoked after the component has been rendered.
        /// </summary>
        /// <param name="firstRender">
        /// True if this is the first time <see cref="T:Microsoft.AspNetCore.Components.ComponentBase" /> has been rendered.
        /// </param>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // The view model is initialized only after the first render, so the page shows before
            // data loads and initialization runs once per view instance.
            if (firstRender)
            {
                try
                {
                    await ViewModel.InitializeAsync();
                }
                catch (Exception e)
                {
                    await ViewModel.HandleExceptionAsync(e);
                }
            }
            await base.OnAfterRenderAsync(firstRender);
        }

        /// <summary>
        /// Async void is needed to match the event signature; InvokeAsync moves the handler onto
        /// the renderer's context, because the event can be raised from other async code.
        /// </summary>
        private async void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            await InvokeAsync(() => OnViewModelPropertyChanged(e.PropertyName));
        }

        /// <summary>
        /// Override this method to react to changes in view model properties
        /// which are not fully handled by declarative blazor components.
        /// </summary>
        protected virtual void OnViewModelPropertyChanged ( string propertyName )
        {
            StateHasChanged();
        }

        /// <summary>
        /// View models are singletons that outlive the view, so the handler must be removed or the
        /// disposed view would keep getting change notifications.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
            ViewModel.OnViewDisposed();
        }
    }

    /// <summary>
    /// A <see cref="ViewBase{TViewModel}"/> that has no associated view model.
    /// View class has been preserved since it allows old tag references used in blazor markup
    /// in __Imports.razor to continue to be associated with the project namespace.
    /// </summary>
    public class ViewBase : LocalizedComponentBase
    {
    }
}
