/*
 * Converts between a page's navigation address and a selection path of the form "group.item", the
 * zero-based positions of the item in the navigation menu. GetSelectedIndexesFromAddress searches
 * by address and returns that path with the matching item; GetItemViewModelFromPathString resolves
 * a path back to a group or an item.
 */
using System;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using NationalInstruments.WebConfiguration.ViewModel;

namespace NationalInstruments.WebConfiguration.View
{
    public static class NavigationMenuHelpers
    {
        public static (string[], NavigationItemViewModel) GetSelectedIndexesFromAddress(string address , NavigationMenuViewModel menu)
        {
            if (string.IsNullOrEmpty(address))
            {
                // Default to users page
                address = "users";
            }

            var groupIndex = 0;
            foreach (var group in menu.Groups)
            {
                var itemIndex = 0;
                foreach (var item in group.Items)
                {
                    if (item.NavigationAddress == address)
                    {
                        // The first match wins; an item at position 2 in the second group yields
                        // the single path "1.2". With no match the result is an empty array and a
                        // null item.
                        var indexes = new string[] { $"{groupIndex}.{itemIndex}" };
                        return (indexes, item);
                    }
                    ++itemIndex;
                }
                ++groupIndex;
            }

            return (new string[0], null);
        }
                
        public static NavigationItemViewModel GetItemViewModelFromPathString(this NavigationMenuViewModel menu, string pathString)
        {
            if (string.IsNullOrEmpty(pathString))
            {
                return null;
            }

            // A single part like "0" selects a whole group, and two parts like "0.3" select an
            // item in it; the group part is parsed before the length check, so "x.1.2" fails as an
            // ArgumentException rather than as an unsupported depth.
            var hierarchy = pathString.Split('.');
            if (!Int32.TryParse(hierarchy[0], out var groupIndex))
            {
                throw new ArgumentException(hierarchy[0]);
            }

            if (hierarchy.Length > 2)
            {
                throw new ArgumentOutOfRangeException(hierarchy.ToString(), "Navigation Menu hierarchy not supported");
            }

            if (hierarchy.Length == 1)
            {
                if (groupIndex >= menu.Groups.Count)
                {
                    throw new ArgumentOutOfRangeException(menu.Groups.ToString(), "Group or Item index out of bounds");
                }

                return menu.Groups[groupIndex];
            }

            if (!Int32.TryParse(hierarchy[1], out var itemIndex))
            {
                throw new ArgumentException(hierarchy[1]);
            }

            if (groupIndex >= menu.Groups.Count || itemIndex >= menu.Groups[groupIndex].Items.Count)
            {
                throw new ArgumentOutOfRangeException(menu.Groups.ToString(), "Group or Item index out of bounds");
            }

            return menu.Groups[groupIndex].Items[itemIndex];
        }
    }
}
