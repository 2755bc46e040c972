/*
 * Returns the same DataTemplate for every item: a TextBlock showing the item's member at the given
 * path, formatted by the given string format, and aligned like its nearest ContentControl
 * ancestor's content. It is built on the first SelectTemplate call, then sealed and cached.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WorkScheduler.Controls.Primitives.Internal
{
	internal sealed class DisplayMemberTemplateSelector : DataTemplateSelector
	{
		private readonly string displayMemberPath_;
		private readonly string stringFormat_;
		/// <summary>
		/// Built once on first use; item and container never affect it, so this single instance
		/// serves every item.
		/// </summary>
		private DataTemplate? clrNodeContentTemplate_;

		public DisplayMemberTemplateSelector(string displayMemberPath, string stringFormat)
		{
			this.displayMemberPath_ = displayMemberPath;
			this.stringFormat_ = stringFormat;
		}

		private static FrameworkElementFactory CreateTextBlockFactory()
		{
			var factory = new FrameworkElementFactory(typeof(TextBlock));
			// Ancestor level 1 picks the closest enclosing ContentControl, so the text follows
			// that control's content alignment settings.
			factory.SetBinding(
				FrameworkElement.HorizontalAlignmentProperty,
				new Binding()
				{
					RelativeSource = new RelativeSource(
						RelativeSourceMode.FindAncestor, typeof(ContentControl), 1
					),
					Path = new PropertyPath(Control.HorizontalContentAlignmentProperty),
				}
			);
			factory.SetBinding(
				FrameworkElement.VerticalAlignmentProperty,
				new Binding()
				{
					RelativeSource = new RelativeSource(
						RelativeSourceMode.FindAncestor, typeof(ContentControl), 1
					),
					Path = new PropertyPath(Control.VerticalContentAlignmentProperty),
				}
			);

			return factory;
		}

		public override DataTemplate? SelectTemplate(object? item, DependencyObject container)
		{
			if (clrNodeContentTemplate_ == null)
			{
				clrNodeContentTemplate_ = new DataTemplate();
				var textBlockFactory_ = CreateTextBlockFactory();
#pragma warning disable WPF0041
				var textBinding = new Binding() { Path = new PropertyPath(displayMemberPath_) };
#pragma warning restore WPF0041
				textBinding.StringFormat = this.stringFormat_;
				textBlockFactory_.SetBinding(TextBlock.TextProperty, textBinding);

				clrNodeContentTemplate_.VisualTree = textBlockFactory_;
				// Sealing makes the shared template read-only, so it cannot be altered after being
				// handed out.
				clrNodeContentTemplate_.Seal();
			}

			return clrNodeContentTemplate_;
		}
	}
}
