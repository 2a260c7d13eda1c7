using System;
using System.Collections.Generic;
using Grasshopper.Kernel.Special;

namespace AlnoVel.Grasshopper.Extensions
{
    static class GH_ValueListExtensions
    {
        /// <summary>
        /// Updates the given <see cref="GH_ValueList"/> to display <paramref name="items"/>.
        /// The inner token, being the second item in the tuple, is encased in quotes to enable filtering by key.
        /// Thus, its type is a string.
        /// </summary>
        public static GH_ValueList Update(this GH_ValueList component, IEnumerable<Tuple<string, string>> items)
        {
            // All existing items are replaced.
            component.ListItems.Clear();
            foreach (var item in items)
            {
                component.ListItems.Add(new GH_ValueListItem(item.Item1, $"\"{item.Item2}\""));
            }
            return component;
        }

        /// <summary>
        /// List order follows the dictionary's enumeration order. Each value is quoted in the same
        /// way as above.
        /// </summary>
        public static GH_ValueList Update(this GH_ValueList component, Dictionary<string, string> data)
        {
            component.ListItems.Clear();
            foreach (var item in data)
            {
                component.ListItems.Add(new GH_ValueListItem(item.Key, $"\"{item.Value}\""));
            }
            return component;
        }

        /// <summary>
        /// Each string serves as both the display name and the quoted value. For example, abc
        /// becomes the expression "abc" with the quotes included.
        /// </summary>
        public static GH_ValueList Update(this GH_ValueList component, IEnumerable<string> data)
        {
            component.ListItems.Clear();
            foreach (var item in data)
            {
                component.ListItems.Add(new GH_ValueListItem(item, $"\"{item}\""));
            }
            return component;
        }
    }
}
