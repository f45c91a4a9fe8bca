/*
 * Walks up from an element to the nearest ancestor of type T or a subclass of T, or returns null
 * when none exists.
 */
using System.Windows;
using System.Windows.Media;

namespace Valvofen.Client.Base.Extensions
{
    public static class DependencyObjectExtension
    {
        public static T GetParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            var type = typeof(T);
            if (element == null) return null;

            var parent = VisualTreeHelper.GetParent(element);
            // Falls back to the logical Parent when the element has no visual parent, for example
            // when it is not part of a rendered tree.
            if (parent == null && (element as FrameworkElement)?.Parent != null)
                parent = ((FrameworkElement)element).Parent;
            if (parent == null) return null;

            // Starts from the parent, so the element itself is never returned even when it matches
            // T.
            return parent.GetType() == type || parent.GetType().IsSubclassOf(type) ? parent as T : parent.GetParentOfType<T>();
        }
    }
}
