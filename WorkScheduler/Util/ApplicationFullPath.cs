/*
 * Supplies XAML with the file path of the assembly that contains this markup extension.
 */
using System;
using System.Reflection;
using System.Windows.Markup;

namespace WorkScheduler.Util
{
    public class ApplicationFullPath : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
            => (Assembly.GetExecutingAssembly().Location);
    }
}
