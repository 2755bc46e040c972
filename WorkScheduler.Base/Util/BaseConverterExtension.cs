using System.Windows.Markup;

namespace WorkScheduler.Base.Util
{
    /// <summary>
    /// Lets a converter be written as a markup extension in XAML; all uses share one instance.
    /// </summary>
    public abstract class BaseConverterExtension<T> : MarkupExtension where T : class, new()
    {
        private static T converter_;

        public override object ProvideValue(IServiceProvider serviceProvider) => converter_ ??= new T();
    }
}
