// Stands in for the Smart.Blazor event payloads: Event and the arguments of the components' C# events.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Smart.Blazor
{
    /// <summary>
    /// The payload of the components' EventCallback&lt;Event&gt; parameters.
    /// </summary>
    public class Event
    {
    }

    public class CheckBoxChangedEventArgs : EventArgs
    {
        public CheckBoxChangedEventArgs(bool value) => Value = value;

        /// <summary>Gets the new checked state.</summary>
        public bool Value { get; }
    }

    public class TextBoxChangingEventArgs : EventArgs
    {
        public TextBoxChangingEventArgs(string value) => Value = value;

        /// <summary>Gets the whole current text.</summary>
        public string Value { get; }
    }

    public class PasswordTextBoxChangingEventArgs : EventArgs
    {
        public PasswordTextBoxChangingEventArgs(string value) => Value = value;

        /// <summary>Gets the whole current text.</summary>
        public string Value { get; }
    }

    public class TreeChangedEventArgs : EventArgs
    {
        public TreeChangedEventArgs(IEnumerable<string> selectedIndexes) => SelectedIndexes = selectedIndexes;

        /// <summary>Gets the selected paths, each "groupIndex.itemIndex".</summary>
        public IEnumerable<string> SelectedIndexes { get; }
    }

    public class MenuItemClickedEventArgs : EventArgs
    {
        public MenuItemClickedEventArgs(JObject item) => Item = item;

        /// <summary>Gets the clicked item as {"id": itemId}.</summary>
        public JObject Item { get; }
    }
}
