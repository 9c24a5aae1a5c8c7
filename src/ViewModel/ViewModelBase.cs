using NationalInstruments.WebConfiguration.Model.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace NationalInstruments.WebConfiguration.ViewModel
{
    /// <summary>Base class for view models.</summary>
    public abstract class ViewModelBase : Disposable, INotifyPropertyChanged
    {
        /// <inheritdoc />
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Triggers the property changed event.</summary>
        /// <param name="propertyName">name of property that has changed.</param>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            // A null property name is passed through, which listeners conventionally treat as "all
            // properties changed".
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Set backing field to new value and raise property changed.</summary>
        /// <typeparam name="T">type of value.</typeparam>
        /// <param name="backingField">backing field for value.</param>
        /// <param name="value">new value.</param>
        /// <param name="propertyName">name of property.</param>
        protected bool SetValue<T>(ref T backingField, T value, [CallerMemberName] string? propertyName = null)
        {
            // Uses the default equality comparer. For reference types without Equals overrides, a
            // new but equal instance still counts as a change.
            if (EqualityComparer<T>.Default.Equals(backingField, value))
            {
                return false;
            }

            backingField = value;
            OnPropertyChanged(propertyName);

            // Returns whether the value changed, so callers can chain dependent notifications.
            return true;
        }

        /// <summary>
        /// Initializes the view model.
        /// </summary>
        public virtual Task InitializeAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>Handles an exception asynchronously.</summary>
        /// <param name="e">The exception.</param>
        /// <returns>A task that represents the handling of the exception.</returns>
        public virtual Task HandleExceptionAsync(Exception e)
        {
            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public virtual void OnViewDisposed()
        {
        }
    }
}
