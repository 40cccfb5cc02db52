/*
 * Extension methods that search the visual tree around an element for the nearest ancestor or the
 * first descendant of a given type, returning null when none exists.
 */
using System.Windows;
using System.Windows.Media;

namespace CommonLibs.Extensions
{
    public static class VisualTreeExtension
    {
        /// <summary>
        /// 获得父元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dp"></param>
        /// <returns></returns>
        public static T FindFirstParent<T>(this DependencyObject dp) where T : DependencyObject
        {
            // The search begins at the parent, so dp itself is never returned even if it is a T.
            // The walk ends when the tree root is passed.
            DependencyObject parent = VisualTreeHelper.GetParent(dp);
            while (parent != null)
            {
                if (parent is T)
                {
                    return (T)parent;
                }
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }

        /// <summary>
        /// 获得子元素
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dp"></param>
        /// <returns></returns>
        public static T FindFirstChild<T>(this DependencyObject dp) where T : DependencyObject
        {
            int count = VisualTreeHelper.GetChildrenCount(dp);
            // Depth-first, pre-order: each child is tested and then its whole subtree before the
            // next sibling. For a Grid holding a Border that wraps a TextBox, followed by a second
            // TextBox, searching for TextBox returns the one inside the Border.
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(dp, i);
                if (child != null && child is T)
                {
                    return child as T;
                }
                child = FindFirstChild<T>(child);
                if (child != null)
                {
                    return child as T;
                }
            }

            return null;
        }
    }
}
