using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WorkScheduler.Controls.Primitives;

namespace WorkScheduler.Controls.Utilities
{
    /// <summary>
    /// Static Class that provides helper methods for the Scheduler Plugin.
    /// </summary>
    public static class UIHelpers
    {
        #region Public enumerations

        /// <summary>
        /// Enumeration for getting the relative position inside an Object.
        /// </summary>
        public enum RelativeVerticalMousePosition
        {
            /// <summary>
            /// Mouse is in the middle.
            /// </summary>
            Middle,
            /// <summary>
            /// Mouse is at the top.
            /// </summary>
            Top,
            /// <summary>
            /// Mouse is at the bottom.
            /// </summary>
            Bottom
        }

        #endregion

        #region Public defined variables

        /// <summary>
        /// Width of the border for the RealativePosition.
        /// </summary>
        public static double borderWdithForRealivePosition = 25.0;

        #endregion

        #region Public static methods
        /// <summary>
        /// Gets the item that is being dragged from the ItemsControl.
        /// </summary>
        /// <param name="parent">ItemsControl as sender.</param>
        /// <param name="p">Point in the ItemsControl.</param>
        /// <returns>Object that is being dragged.</returns>
        public static object GetDataItemFromPointInItemsControl(ItemsControl parent, Point p)
        {
            // Walks up from the hit element until one is a container of this ItemsControl;
            // reaching the control itself means no item was hit.
            for (UIElement element = parent.InputHitTest(p) as UIElement; element != null; element = VisualTreeHelper.GetParent(element) as UIElement)
            {
                if (element == parent)
                {
                    return null;
                }

                object item = parent.ItemContainerGenerator.ItemFromContainer(element);
                if (item != DependencyProperty.UnsetValue)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the Visual element that is being dragged from the ItemsControl.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="parent">ItemsControl as sender.</param>
        /// <param name="p">Point in the ItemsControl.</param>
        /// <returns>Object that is being dragged.</returns>
        public static T GetVisualItemFromPointInItemsControl<T>(ItemsControl parent, Point p) where T : UIElement
        {
            for (UIElement element = parent.InputHitTest(p) as UIElement; element != null; element = VisualTreeHelper.GetParent(element) as UIElement)
            {
                if (element == parent)
                {
                    return null;
                }

                var item = element as T;
                if (item != null)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets an item from a ItemsControl from a point.
        /// </summary>
        /// <param name="parent">ItemsControl as sender.</param>
        /// <param name="p">Point in the ItemsControl.</param>
        /// <returns>Object that is being dragged.</returns>
        public static ScheduleItem GetScheduleItemFromPointInItemsControl(ItemsControl parent, Point p)
        {
            return GetVisualItemFromPointInItemsControl<ScheduleItem>(parent, p);
        }

        /// <summary>
        /// Gets a SchedulePanel item from a ItemsControl from a point.
        /// </summary>
        /// <param name="parent">ItemsControl as sender.</param>
        /// <param name="p">Point in the ItemsControl.</param>
        /// <returns>Object that is being dragged.</returns>
        public static SchedulePanel GetSchedulePanelFromPointInItemsControl(ItemsControl parent, Point p)
        {
            return GetVisualItemFromPointInItemsControl<SchedulePanel>(parent, p);
        }

        /// <summary>
        /// Gets the relative Vertical Mouse Position.
        /// </summary>
        /// <param name="elm">FrameworkElement as sender.</param>
        /// <param name="pt">Point in the FrameworkElement.</param>
        /// <returns>Relative Position of the Cursor.</returns>
        public static RelativeVerticalMousePosition GetRelativeVerticalMousePosition(FrameworkElement elm, Point pt)
        {
            // Top and bottom zones are 25 pixels deep; points on or outside the element's bounds
            // count as Middle.
            if (pt.Y > 0 && pt.Y < borderWdithForRealivePosition)
            {
                return RelativeVerticalMousePosition.Top;
            }

            if (pt.Y > elm.ActualHeight - borderWdithForRealivePosition && pt.Y < elm.ActualHeight)
            {
                return RelativeVerticalMousePosition.Bottom;
            }

            return RelativeVerticalMousePosition.Middle;
        }

        /// <summary>
        /// Gets the visual descendant.
        /// </summary>
        /// <typeparam name="T">Type of the descendant.</typeparam>
        /// <param name="d">Any object as sender.</param>
        /// <returns>Descendant as T.</returns>
        public static T GetVisualDescendant<T>(DependencyObject d) where T : DependencyObject
        {
            // Depth-first search, so the first match in child order is returned.
            return GetVisualDescendants<T>(d).FirstOrDefault();
        }

        /// <summary>
        /// Gets all descendants of a type.
        /// </summary>
        /// <typeparam name="T">Type of the descendant.</typeparam>
        /// <param name="d">Any object as sender.</param>
        /// <returns>Descendant as T.</returns>
        public static IEnumerable<T> GetVisualDescendants<T>(DependencyObject d) where T : DependencyObject
        {
            // Recursion is lazy; each yielded item walks only as far as needed.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(d, i);

                if (child is T)
                {
                    yield return (T)child;
                }

                foreach (T item in GetVisualDescendants<T>(child))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Progresses upwards the visual tree to find an Ancestor with a certain name.
        /// </summary>
        /// <param name="current">Any current Object.</param>
        /// <param name="className">Name of the Ancestor.</param>
        /// <returns>true, if the Object has this ancestor, otherwise false.</returns>
        public static bool HasVisualAncestor(DependencyObject current, string className)
        {
            while (current != null)
            {
                // Compares the short type name only, not namespace or base types.
                if (current.GetType().Name == className)
                {
                    return true;
                }
                current = VisualTreeHelper.GetParent(current);
            }

            return false;
        }

        /// <summary>
        /// Gets the typed Visual Ancestor from a DependencyObject.
        /// </summary>
        /// <typeparam name="T">Type of the ancestor to find.</typeparam>
        /// <param name="current">Any current Object.</param>
        /// <returns>Typed Ancestor.</returns>
        public static T GetVisualAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }

            return null;
        }

        /// <summary>
        /// Gets the typed Logical Ancestor from a DependencyObject.
        /// </summary>
        /// <typeparam name="T">Type of the ancestor to find.</typeparam>
        /// <param name="current">Any current Object.</param>
        /// <returns>Typed Ancestor.</returns>
        public static T GetLogicalAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = LogicalTreeHelper.GetParent(current);
            }

            return null;
        }

        /// <summary>
        /// Gets the week of year for a datetime.
        /// </summary>
        /// <param name="datum">Date as DateTime.</param>
        /// <returns>Number of the week.</returns>
        public static int GetWeekOfYear(System.DateTime datum)
        {
            // Uses the current culture's week rule and first day, so results differ by locale.
            var info = CultureInfo.CurrentCulture;

            return info.Calendar.GetWeekOfYear(datum, info.DateTimeFormat.CalendarWeekRule, info.DateTimeFormat.FirstDayOfWeek);
        }

        #endregion
    }
}
