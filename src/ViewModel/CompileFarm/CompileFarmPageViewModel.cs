/*
 * Base for the compile farm pages. It holds the client service, exposes the connection state, the
 * displayed strings and their selected indexes, and forwards client events. RefreshCompleted goes
 * to the abstract OnRefreshCompleted. ConnectionStatusChanged raises change notices for
 * IsConnected and the menu title, since derived titles show a count only while connected. Handlers
 * are attached only when the service reports itself available at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Localization;
using NationalInstruments.WebConfiguration.Model.CompileFarm;
using NationalInstruments.WebConfiguration.Resources;

namespace NationalInstruments.WebConfiguration.ViewModel.CompileFarm
{
    public abstract class CompileFarmPageViewModel : PageViewModel
    {
        protected CompileFarmPageViewModel(ICompileFarmClientService compileFarmClient, IStringLocalizer<LocalizedStrings> localizer, DialogViewModelProvider dialogProvider)
            : base(localizer, dialogProvider)
        {
            CompileFarmClient = compileFarmClient;

            // Without this subscription the page never learns of refreshes or connection changes;
            // detaching handlers that were never attached in DisposeManagedResources is harmless
            // in C#.
            if (compileFarmClient.IsServiceAvailable)
            {
                CompileFarmClient.RefreshCompleted += RefreshCompleted;
                CompileFarmClient.ConnectionStatusChanged += ConnectionStatusChanged;
            }
        }

        protected override void DisposeManagedResources()
        {
            CompileFarmClient.RefreshCompleted -= RefreshCompleted;
            CompileFarmClient.ConnectionStatusChanged -= ConnectionStatusChanged;
            base.DisposeManagedResources();
        }

        public override bool ShowInNavigationMenu => CompileFarmClient.IsServiceAvailable;

        protected ICompileFarmClientService CompileFarmClient { get; }

        public bool IsConnected => CompileFarmClient.IsConnected;

        public IReadOnlyList<string> DisplayItems { get; protected set; } = Array.Empty<string>();

        public IReadOnlyList<int> SelectedIndexes { get; internal set; } = Array.Empty<int>();

        /// <summary>
        /// With 3 items and 2 selected, select-all is offered; once all 3 are selected it is not.
        /// </summary>
        public bool CanSelectAll => SelectedIndexes.Count < DisplayItems.Count;

        public bool CanSelectNone => SelectedIndexes.Count > 0;

        private void RefreshCompleted(object? sender, EventArgs e)
        {
            OnRefreshCompleted();
        }

        private void ConnectionStatusChanged(object? sender, EventArgs e)
        {
            OnPropertyChanged(nameof(IsConnected));
            OnPropertyChanged(nameof(NavigationMenuDisplayName));
        }

        protected abstract void OnRefreshCompleted();
    }
}
