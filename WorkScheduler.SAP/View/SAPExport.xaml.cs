/*
 * Lets the user copy the text of a list-view cell. A right-button press records the TextBlock
 * under the pointer, and the context menu is cancelled if none was found. The menu's copy item or
 * a double-click sends the text to SetClipboardText, which puts it on the clipboard and plays a
 * blink animation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using WorkScheduler.Base.Common.Auxiliary;
using WorkScheduler.Base.Util;

namespace WorkScheduler.SAP.View
{
    /// <summary>
    /// Interaktionslogik für SAPExport.xaml
    /// </summary>
    public partial class SAPExport : UserControl
    {
        private TextBlock clickedTextBlock_;

        public SAPExport()
        {
            InitializeComponent();
        }

        private void CopyCellContent_Click(object sender, RoutedEventArgs e)
        {
            SetClipboardText(clickedTextBlock_);
        }

        /// <summary>
        /// Handling the event here suppresses the menu when the last right-button press hit no
        /// TextBlock.
        /// </summary>
        private void ListView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (clickedTextBlock_ == null)
            {
                e.Handled = true;
                return;
            }
        }

        private void ListView_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var target = e.OriginalSource as DependencyObject;
            clickedTextBlock_ = target.GetTextBlock<ListViewItem>();
        }

        private void ListView_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var tb = (e.OriginalSource as DependencyObject).GetTextBlock<ListViewItem>();
            SetClipboardText(tb);
        }

        /// <summary>
        /// Joins the block's lines with newlines; any exception is passed to ShowException instead
        /// of propagating.
        /// </summary>
        private void SetClipboardText(TextBlock tb)
        {
            if (tb == null)
                return;

            try
            {
                Clipboard.SetText(string.Join(Environment.NewLine, tb.GetLines()), TextDataFormat.Text);

                var sb = (Storyboard)TryFindResource("BlinkAnimation");
                tb.BeginStoryboard(sb);
            }
            catch (Exception ex)
            {
                ex.ShowException();
            }
        }
    }
}
