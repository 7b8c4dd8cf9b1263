/*
 * Walks up and down the WPF element tree. GetParent climbs one step at a time through GetParentOf,
 * which takes the visual parent and otherwise the logical parent. GetAllVisualChildrenOfType
 * lazily yields matching descendants depth first, each match before its own descendants.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Dravevio.NextGenAP.Controls
{
    /// <summary>Walks the visual tree.</summary>
    public static class VisualTreeExtensions
    {
        /// <summary>Returns the nearest ancestor of type T, or null.</summary>
        public static T GetParent<T>(this DependencyObject element)
            where T : DependencyObject
        {
            DependencyObject parent = GetParentOf(element);

            // The element it starts from is never tested, only its ancestors; the loop ends at the
            // first T or at the root.
            while (parent != null && !(parent is T))
            {
                parent = GetParentOf(parent);
            }

            // When no ancestor matches, parent is null and the cast returns null.
            return (T)parent;
        }

        /// <summary>Returns all descendants of type T, depth first.</summary>
        public static IEnumerable<T> GetAllVisualChildrenOfType<T>(this DependencyObject element)
            where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);

                if (child is T match)
                {
                    yield return match;
                }

                // The search goes into every child, matching or not, so matches nested inside
                // other matches are yielded too.
                foreach (T descendant in child.GetAllVisualChildrenOfType<T>())
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Only Visual elements get a visual-tree lookup; other elements, or a Visual with no
        /// visual parent, fall back to the logical parent.
        /// </summary>
        private static DependencyObject GetParentOf(DependencyObject element) => (element is Visual ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
    }
}
