/*
 * Makes an editable combo box narrow its drop-down list as the user types. Key-up handling reads
 * the template's text box, and once the text is long enough it filters the default collection view
 * of ItemsSource. Most views get a compiled predicate that tests whether the value at FilterPath
 * contains the lowercased text, while a BindingListCollectionView gets a CustomFilter expression
 * instead. The predicate is compiled once per path and reads the shared current-filter field on
 * every call, so only that field changes between keystrokes. Closing the drop-down clears the
 * filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using WorkScheduler.Base.Util;
using System.Linq.Expressions;
using Expression = System.Linq.Expressions.Expression;

namespace WorkScheduler.Controls
{
    /// <summary>
    /// The filtered combo box control can be used to display only distinct data. The data will bedisplayed in a drop down list.
    /// 
    /// Usage example:
    /// <FilteredComboBox x:Name="guestNameComboBox"
    ///     ItemsSource="{Binding}" DisplayMemberPath="GuestName" FilterPath="GuestName"
    ///       SelectedValuePath="GuestName" SelectedValue="{Binding GuestName, Source={StaticResource UserDataSource}}"  />   
    /// </summary>
    public class FilteredComboBox : ComboBox
    {
        /// <summary>
        /// Set in OnApplyTemplate from PART_EditableTextBox; key-up handling reads its text and
        /// moves its caret, so the template must supply that part.
        /// </summary>
        private TextBox editableTextBox_;

        /// <summary>
        /// Lowercased search text. The compiled predicate reads this field each time it runs, so
        /// updating it changes what the filter keeps without recompiling.
        /// </summary>
        private string currentFilter_ = string.Empty;

        /// <summary>
        /// Built by BuildPredicate; it stays null until ItemsSource has at least one item.
        /// </summary>
        private Predicate<object> filterFunction_;

        /// <summary>
        /// Text seen at the previous key-up, used to skip refiltering for keys that leave the text
        /// unchanged, such as Shift.
        /// </summary>
        private string oldSearchText_ = string.Empty;

        /// <summary>
        /// Default 2. On the predicate path a filter is applied only when the text is longer than
        /// this: with 2, 'ab' shows every item and 'abc' filters.
        /// </summary>
        public static readonly DependencyProperty MinimumSearchLengthProperty
            = DependencyProperty.Register("MinimumSearchLength", typeof(int),
                typeof(FilteredComboBox), new UIPropertyMetadata(2));

        public int MinimumSearchLength
        {
            get { return (int)GetValue(MinimumSearchLengthProperty); }
            set { SetValue(MinimumSearchLengthProperty, value); }
        }

        public static readonly DependencyProperty FilterPathProperty
            = DependencyProperty.Register("FilterPath", typeof(string),
                typeof(FilteredComboBox), new PropertyMetadata(string.Empty, (s, e) =>
                {
                    // The compiled getter chain depends on the path, so a new path forces a
                    // rebuild even when a predicate already exists.
                    var control = s as FilteredComboBox;
                    if (control != null)
                        control.BuildPredicate(true);
                }));

        public string FilterPath
        {
            get { return (string)GetValue(FilterPathProperty); }
            set { SetValue(FilterPathProperty, value); }
        }

        public FilteredComboBox()
        {
            // Editing supplies the text box that is typed into. Built-in text search is off so it
            // does not complete over the typed text, and the popup stays open while editing.
            StaysOpenOnEdit = true;
            IsEditable = true;
            IsTextSearchEnabled = false;
        }

        private void RefreshFilter(string searchText)
        {
            // Lowercased because the predicate lowercases each item's text, which makes the match
            // case-insensitive.
            currentFilter_ = searchText?.ToLower();
            if (ItemsSource != null)
            {
                var cvs = CollectionViewSource.GetDefaultView(ItemsSource);
                var bindingListCollectionView = cvs as BindingListCollectionView;
                if (bindingListCollectionView != null)
                {
                    // A BindingListCollectionView takes a string expression instead of a delegate.
                    // Any non-empty text becomes an equality test on FilterPath with single quotes
                    // doubled, e.g. it's gives "Path = 'it''s'".
                    if (currentFilter_.Length > 0)
                        bindingListCollectionView.CustomFilter = $"{FilterPath} = '{currentFilter_.Replace("'", "''")}'";
                    else
                        bindingListCollectionView.CustomFilter = null;
                }
                else
                {
                    if (currentFilter_.Length <= MinimumSearchLength)
                        cvs.Filter = null;
                    else
                    {
                        // Builds only if no predicate exists yet, e.g. when ItemsSource was still
                        // empty when it was assigned.
                        BuildPredicate();
                        cvs.Filter = filterFunction_;
                    }
                }
                // Refresh re-evaluates every item against the filter with the new currentFilter_.
                cvs.Refresh();
            }
        }

        private void ClearFilter()
        {
            RefreshFilter(string.Empty);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            editableTextBox_ = GetTemplateChild("PART_EditableTextBox") as TextBox;
        }

        private void BuildPredicate(bool force = false)
        {
            // Keeps an existing predicate unless forced. Without ItemsSource or any item there is
            // no type to build from, so filterFunction_ is left as it is.
            if (ItemsSource == null || (filterFunction_ != null && !force)) return;

            var e = ItemsSource.GetEnumerator();
            if (!e.MoveNext()) return;

            // The item type comes from the first element, and the compiled expression casts every
            // item to that type.
            Type vt = e.Current.GetType();
            var pil = ReflectionHelper.GetPropertyInfoChain(vt, FilterPath);

            var obj_ = Expression.Parameter(typeof(object), "obj");
            var filter_ = Expression.Constant(currentFilter_, typeof(string));
            // Builds ((vt)obj).A.B and so on by calling each getter along the property chain in
            // order.
            Expression e1 = Expression.Convert(obj_, vt);
            foreach (var pi in pil)
                e1 = Expression.Call(e1, pi.GetGetMethod());

            var toStringMethod = typeof(object).GetMethod("ToString", new Type[0]);
            // The text of the property that FilterPath names is filtered.
            var e2 = Expression.Call(Expression.Convert(e1, typeof(object)), toStringMethod);

            var toLowerMethod = typeof(string).GetMethod("ToLower", new Type[0]);
            var e3 = Expression.Call(e2, toLowerMethod);

            // this is the call to the method on a string
            var containsCallMethod = typeof(string).GetMethod("Contains", new Type[] { typeof(string) });
            // contains is an instance method, therefore we need a parameter for it
            var e4param = Expression.Parameter(typeof(string), "filter");
            var e4 = Expression.Call(e3, containsCallMethod, e4param);
            // The resulting lambda is (obj, filter) =>
            // ((vt)obj).Path.ToString().ToLower().Contains(filter).
            var lambda = Expression.Lambda(e4, obj_, e4param);
            var func = lambda.Compile() as Func<object, string, bool>;

            // The closure reads currentFilter_ at call time, so one compiled predicate serves
            // every later search text.
            filterFunction_ = obj => func.Invoke(obj, currentFilter_);
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            // Removes this control's filter from the default view of the previous source.
            if (oldValue != null)
            {
                var view = CollectionViewSource.GetDefaultView(oldValue);
                if (view.CanFilter) view.Filter = null;
            }

            if (newValue != null)
            {
                var view = CollectionViewSource.GetDefaultView(newValue);
                // Views that accept a Filter delegate get a predicate. Otherwise only a
                // BindingListCollectionView with custom filtering is accepted, and any other view
                // throws.
                if (view.CanFilter) BuildPredicate();
                else
                {
                    var listView = view as BindingListCollectionView;
                    if (listView == null || !listView.CanCustomFilter)
                        throw new InvalidOperationException("ItemsSource must be implement filter functions!");
                }
            }

            base.OnItemsSourceChanged(oldValue, newValue);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Letters, digits, Backspace and Delete drop the selection, so the text being edited
            // no longer stands for a selected item.
            if ((Key.D0 <= e.Key && e.Key <= Key.Z) // normal characters
                || (Key.NumPad0 <= e.Key && e.Key <= Key.NumPad9) // numpad characters
                || Key.Back == e.Key || Key.Delete == e.Key) // special characters 
            {
                SelectedItem = null;
            }
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            var searchText = editableTextBox_.Text;
            bool TextChanged = oldSearchText_ != searchText;
            // Navigation, Tab and Return never refilter, so moving through the list keeps the
            // current filter.
            if (e.Key != Key.Tab && e.Key != Key.Return
                    && e.Key != Key.Up && e.Key != Key.Down
                    && e.Key != Key.Left && e.Key != Key.Right
                    && TextChanged)
            {
                // Empty text clears both the filter and the selection. Text shorter than
                // MinimumSearchLength leaves the current filter in place.
                if (string.IsNullOrEmpty(searchText))
                {
                    ClearFilter();
                    SelectedItem = null;
                }
                else if (searchText.Length >= MinimumSearchLength)
                {
                    RefreshFilter(searchText);
                }

                //  we have to reopen the drop down list to display the filtering.
                //  BUT the caret will loose the focus, so we have to make a workaround.
                int oldCaretIndex = editableTextBox_.CaretIndex;
                Keyboard.ClearFocus();
                Keyboard.Focus(editableTextBox_);
                IsDropDownOpen = true;
                // Restoring the caret with an empty selection lets typing continue at the same
                // position after the drop-down opens.
                editableTextBox_.CaretIndex = oldCaretIndex;
                editableTextBox_.SelectionStart = oldCaretIndex;
                editableTextBox_.SelectionLength = 0;
            }

            // Updated for every key, including the skipped ones, so the next comparison uses the
            // text now shown.
            oldSearchText_ = searchText;

            base.OnKeyUp(e);
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            // Clearing the filter here means the drop-down shows the full list the next time it
            // opens.
            ClearFilter();
            base.OnDropDownClosed(e);
        }
    }
}
