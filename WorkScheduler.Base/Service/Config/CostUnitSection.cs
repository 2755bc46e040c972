using System.Configuration;

namespace WorkScheduler.Base.Service.Config
{
    /// <summary>
    /// The section of the old configuration file that held the cost units. KonfigurationManager
    /// reads it as XML and moves it into the cost-unit provider; this type lets the file load.
    /// </summary>
    public class CostUnitSection : ConfigurationSection
    {
        protected override void DeserializeSection(System.Xml.XmlReader reader)
        {
            reader.Skip();
        }
    }
}
