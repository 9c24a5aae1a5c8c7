using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components.Web;
namespace NationalInstruments.WebConfiguration.View.Components
{
    /// <summary>
    /// Provides list box item selection behaviors in response to mouse click events.
    /// </summary>
    public class SelectionBehavior
    {
        /// <summary>
        /// Holds indexes in the order they were selected; Ctrl-click appends at the end and never
        /// sorts, so callers must not assume ascending order.
        /// </summary>
        private readonly List<int> _selectedIndexes = new List<int>();

        /// <summary>
        /// Anchor for Shift ranges. Every action except a plain Shift click moves it to the clicked
        /// index, so repeated Shift clicks keep extending from one fixed anchor.
        /// </summary>
        private int _selectionOrigin;

        /// <summary>
        /// Initializes an instance of SelectionBehavior for single selection support.
        /// </summary>
        /// <param name="initialSelectedIndex">The currently selected list box item index.</param>
        public SelectionBehavior(int initialSelectedIndex)
        {
            SupportMultipleSelection = false;
            SelectSingleIndex(initialSelectedIndex);
        }

        /// <summary>
        /// Initializes an instance of SelectionBehavior for multiple selection support.
        /// </summary>
        /// <param name="initialSelectedIndexes">The currently selected list box item indexes.</param>
        public SelectionBehavior(IEnumerable<int> initialSelectedIndexes)
        {
            SupportMultipleSelection = true;
            SelectIndexes(initialSelectedIndexes);
        }

        /// <summary>
        /// Returns the currently selected list box item indexes.
        /// </summary>
        public IEnumerable<int> SelectedIndexes => _selectedIndexes;

        /// <summary>
        /// Handles the mouse click event of a list box item.
        /// </summary>
        /// <param name="index">The index of the clicked list box item.</param>
        /// <param name="args">The mouse click event arguments.</param>
        public void OnItemClick(int index, MouseEventArgs args)
        {
            // Without multiple selection support, modifier keys are ignored and every click
            // behaves as a plain single selection.
            if (SupportMultipleSelection && (args.CtrlKey || args.ShiftKey))
            {
                if (args.CtrlKey && args.ShiftKey)
                {
                    // Ctrl+Shift takes the state of the anchor item: if the anchor is selected,
                    // the range is added, otherwise the range is removed. For example, with the
                    // anchor at 2 selected and a click on 5, items 2 to 5 become selected.
                    AppendOrExcludeRangeFromOriginToIndex(index);
                }
                else if (args.CtrlKey)
                {
                    AddOrRemoveSelectedIndex(index);
                }
                else if (args.ShiftKey)
                {
                    SelectRangeFromOriginToIndex(index);
                }
            }
            else
            {
                SelectSingleIndex(index);
            }
        }

        private bool SupportMultipleSelection { get; }

        private void SelectRangeFromOriginToIndex(int index)
        {
            // A plain Shift click replaces the whole selection with the range, dropping earlier
            // Ctrl selections.
            _selectedIndexes.Clear();
            _selectedIndexes.AddRange(GetRangeFromOriginToIndex(index));
        }

        private void AddOrRemoveSelectedIndex(int index)
        {
            if (!_selectedIndexes.Remove(index))
            {
                _selectedIndexes.Add(index);
            }
            _selectionOrigin = index;
        }

        private void AppendOrExcludeRangeFromOriginToIndex(int index)
        {
            var range = GetRangeFromOriginToIndex(index);
            if (_selectedIndexes.Contains(_selectionOrigin))
            {
                // Filters out indexes that are already selected, so that the list never holds
                // duplicates.
                _selectedIndexes.AddRange(range.Where(i => !_selectedIndexes.Contains(i)));
            }
            else
            {
                foreach (var i in range)
                {
                    _selectedIndexes.Remove(i);
                }
            }
            _selectionOrigin = index;
        }

        private void SelectSingleIndex(int index)
        {
            _selectedIndexes.Clear();
            // A negative index means nothing is selected, and the anchor falls back to the first
            // item.
            if (index >= 0)
            {
                _selectedIndexes.Add(index);
                _selectionOrigin = index;
            }
            else
            {
                _selectionOrigin = 0;
            }
        }

        private void SelectIndexes(IEnumerable<int> indexes)
        {
            _selectedIndexes.Clear();
            _selectedIndexes.AddRange(indexes);
            // The anchor is the last index in the given order, not the largest; with an empty
            // sequence it is 0.
            _selectionOrigin = _selectedIndexes.LastOrDefault();
        }

        private IEnumerable<int> GetRangeFromOriginToIndex(int index)
        {
            int start = Math.Min(index, _selectionOrigin);
            // The range is inclusive at both ends: with the anchor at 7 and a click on 3, start is
            // 3 and count is 5, so the range is 3 to 7.
            int count = Math.Abs(index - _selectionOrigin) + 1;
            return Enumerable.Range(start, count);
        }
    }
}
