/*
 * Extension helpers for WPF TextBlock: splitting laid-out content into per-line strings, walking
 * up parents to the nearest TextBlock, and an attached InlineList property. Setting InlineList on
 * any element calls OnInlineListChanged, which acts only when the target is a TextBlock and then
 * replaces its inlines entirely.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace WorkScheduler.Base.Common.Auxiliary
{
    public static class TextBlockExtension
    {
        /// <summary>
        /// Gives the lines of a <see cref="TextBlock"/> as an enumerable of string.
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static IEnumerable<string> GetLines(this TextBlock source)
        {
            // Lines come lazily through yield, so they reflect the layout at enumeration time;
            // offset 1 steps past the content start. The last line runs to ContentEnd when
            // GetLineStartPosition finds no following line.
            var lineStart = source.ContentStart.GetPositionAtOffset(1, LogicalDirection.Forward);
            do
            {
                var lineEnd = lineStart.GetLineStartPosition(1) ?? source.ContentEnd;
                var text = new TextRange(lineStart, lineEnd);
                lineStart = lineEnd;
                yield return text.Text;
            }
            while (lineStart.IsAtLineStartPosition);
        }

        /// <summary>
        ///     Traverses the parent hierarchy of a <see cref="DependencyObject"/> and returns the first <see cref="TextBlock"/> ancestor,
        ///     or default if none is found.
        /// </summary>
        /// <param name="dp"></param>
        /// <returns></returns>
        public static TextBlock GetTextBlock<TBreak>(this DependencyObject dp)
            where TBreak : DependencyObject
        {
            // The TBreak check runs before the TextBlock check, so an element that is a TBreak
            // ends the search with null even if it is also a TextBlock.
            while (dp != null && !(dp is TBreak))
            {
                if (dp is TextBlock textBlock)
                    return textBlock;

                // Inlines are not visuals, so their logical Parent is used instead. For example, a
                // Run inside a TextBlock reaches the TextBlock in one step.
                if (dp is Inline inline)
                    dp = inline.Parent;
                else
                    dp = VisualTreeHelper.GetParent(dp);
            }

            return null;
        }

        public static readonly DependencyProperty InlineListProperty =
            DependencyProperty.RegisterAttached("InlineList", typeof(InlineList), typeof(TextBlockExtension),
                new PropertyMetadata(null, OnInlineListChanged));

        public static InlineList GetInlineList(DependencyObject obj)
        {
            return (InlineList)obj.GetValue(InlineListProperty);
        }

        public static void SetInlineList(DependencyObject obj, InlineList value)
        {
            obj.SetValue(InlineListProperty, value);
        }

        private static void OnInlineListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBlock textBlock)
            {
                // Clearing first drops the previous inlines, so a null or non-enumerable value
                // leaves the TextBlock empty.
                textBlock.Inlines.Clear();
                if (e.NewValue is IEnumerable inlines)
                    textBlock.Inlines.AddRange(inlines);
            }
        }
    }

    /// <summary>
    /// Gives the attached property a named, non-generic type.
    /// </summary>
    public sealed class InlineList : List<Inline>
    {
    }
}
