using System.Reflection;
using WorkScheduler.Util;

namespace WorkScheduler.AboutData
{
    /// <summary>
    /// The About data from the attributes of the program's assembly.
    /// </summary>
    public class AboutAssemblyDataProvider : IAboutDataProvider
    {
        /// <summary>
        /// GetEntryAssembly can be null, for example under some hosts; this assembly is used
        /// instead.
        /// </summary>
        private readonly Assembly assembly_ = Assembly.GetEntryAssembly() ?? typeof(AboutAssemblyDataProvider).Assembly;

        private string Attribute<T>(Func<T, string> value) where T : Attribute
            => assembly_.GetCustomAttribute<T>() is T attribute ? value(attribute) : string.Empty;

        public string Product => Attribute<AssemblyProductAttribute>(x => x.Product);
        public string Version => Attribute<AssemblyInformationalVersionAttribute>(x => x.InformationalVersion);
        public string Description => Attribute<AssemblyDescriptionAttribute>(x => x.Description);
        public string Company => Attribute<AssemblyCompanyAttribute>(x => x.Company);
        public string Copyright => Attribute<AssemblyCopyrightAttribute>(x => x.Copyright);
    }
}
