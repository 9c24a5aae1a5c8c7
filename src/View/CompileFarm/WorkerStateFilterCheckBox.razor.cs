/*
 * Renders one filter check box for a worker state, labelled with a localized count, and writes its
 * checked value back to the view model. BuildRenderTree draws the CheckBox with Checked taken from
 * the view model and captures the instance; the CheckBox setter then subscribes to its Changed
 * event, which forwards to SetIsWorkerStateVisible. When the view model reports a count change,
 * only the captured check box re-renders. Dispose removes both subscriptions.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using NationalInstruments.WebConfiguration.Model.CompileFarm;
using NationalInstruments.WebConfiguration.View;
using NationalInstruments.WebConfiguration.ViewModel.CompileFarm;
using Smart.Blazor;
using System;

namespace NationalInstruments.WebConfiguration.View.CompileFarm
{
    public class WorkerStateFilterCheckBox : ViewBase<WorkersPageViewModel>
    {
        [Parameter]
        public WorkerState WorkerState { get; set; }

        public string Label
        {
            get
            {
                // Any state not listed maps to a generic unknown-state resource key.
                string resource = WorkerState switch
                {
                    WorkerState.ReadyToWork => "Workers_IdleFilterLabel",
                    WorkerState.Working => "Workers_WorkingFilterLabel",
                    WorkerState.Offline => "Workers_OfflineFilterLabel",
                    WorkerState.ServiceRequired => "Workers_ServiceRequiredFilterLabel",
                    WorkerState.Blocked => "Workers_BlockedFilterLabel",
                    WorkerState.Disabled => "Workers_DisabledFilterLabel",
                    _ => "Workers_StateUnknownItemState"
                };
                // The current count for this state is passed as the format argument of the
                // localized label.
                return Localize(resource, ViewModel.GetWorkerStateCount(WorkerState));
            }
        }

        private CheckBox _checkBox;
        private CheckBox CheckBox
        {
            get => _checkBox;
            set
            {
                // A second assignment throws rather than replacing the instance, so Changed is
                // never subscribed twice.
                if (_checkBox is not null)
                {
                    throw new InvalidOperationException("checkbox already set");
                }
                _checkBox = value;
                _checkBox.Changed += CheckBox_Changed;
            }
        }

        protected override void OnInitialized()
        {
            ViewModel.WorkerStateCountChanged += WorkerStateCountChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ViewModel.WorkerStateCountChanged -= WorkerStateCountChanged;
                // The field is still null if the check box was never rendered.
                if (_checkBox is not null)
                {
                    _checkBox.Changed -= CheckBox_Changed;
                    _checkBox.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void WorkerStateCountChanged(object sender, EventArgs e)
        {
            // Re-rendering the child re-reads Label, so the count shown updates; before the first
            // render there is nothing to refresh.
            _checkBox?.StateHasChanged();
        }

        internal void CheckBox_Changed(object sender, CheckBoxChangedEventArgs e)
        {
            ViewModel.SetIsWorkerStateVisible(WorkerState, e.Value);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<CheckBox>(0);
            builder.AddAttribute(1, "class", "filter-grid-item");
            // The sequence numbers are fixed constants, so Blazor can diff this tree across
            // renders.
            builder.AddAttribute(2, "Checked", ViewModel.IsWorkerStateVisible(WorkerState));
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddContent(4, Label)));
            builder.AddComponentReferenceCapture(5, value => CheckBox = (CheckBox)value);
            builder.CloseComponent();
        }
    }
}
