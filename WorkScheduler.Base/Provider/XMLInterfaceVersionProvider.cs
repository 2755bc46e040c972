/*
 * Keeps a per-plugin interface version number in memory, backed by an XML file in the
 * application's data location. The constructor builds the file path and loads it. Load fills the
 * dictionary from the file and rewrites the file when the base Version value is older than the
 * current format or an entry lacks a plugin name. Lookups read only the dictionary, while each
 * SetInterfaceVersion updates it and rewrites the whole file through Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Service;

namespace WorkScheduler.Base.Provider
{
    internal class XMLInterfaceVersionProvider : XMLProviderBase, IInterfaceVersionProvider
    {
        [PreferredConstructor]
        public XMLInterfaceVersionProvider(ILogProvider logProvider, IAppInformation appInformation)
            : base(new LogProviderProxy(logProvider))
        {
            Filename = Path.Combine(appInformation.DataLocation, "interfaceversions.xml");
            // Filename must be assigned before Load runs, because Load reads from it.
            Load();
        }

        private const string c_RootElem = "InterfaceVersions";
        private const string c_InterfaceVersionElem = "InterfaceVersion";
        private const string c_InterfaceVersionAttrPluginName = "PluginName";
        private const string c_InterfaceVersionAttrVersionNo = "VersionNo";

        private const int c_CurrentVersion = 1;

        protected string Filename { get; private set; }

        private readonly Dictionary<string, uint> interfaceVersions_ = new();

        uint IInterfaceVersionProvider.GetInterfaceVersion(string pluginName)
        {
            // A plugin with no entry yields 0, a value SetInterfaceVersion refuses to store.
            if (!interfaceVersions_.TryGetValue(pluginName, out var version)) return 0;
            return version;
        }

        void IInterfaceVersionProvider.SetInterfaceVersion(string pluginName, uint newVersion)
        {
            // newVersion is unsigned, so this check rejects only 0.
            if (newVersion <= 0)
                throw new ArgumentOutOfRangeException(nameof(newVersion));
            if (string.IsNullOrWhiteSpace(pluginName))
                throw new ArgumentNullException(nameof(pluginName));

            // An existing entry is overwritten, and every call rewrites the complete file.
            interfaceVersions_[pluginName] = newVersion;
            Save();
        }

        private static XDocument CreateNewDocument(int version)
        {
            return CreateNewDocument(c_RootElem, version);
        }

        private void Load()
        {
            interfaceVersions_.Clear();

            var isMigrationRequired = false;

            var doc = ReadDocFromFile(Filename);

            if (doc is not null && doc.Root is not null)
            {
                isMigrationRequired = Version < c_CurrentVersion;

                foreach (var elem in doc.Root.Elements())
                {
                    var pluginNameAttr = elem.Attribute(c_InterfaceVersionAttrPluginName);

                    if (pluginNameAttr is null || string.IsNullOrWhiteSpace(pluginNameAttr.Value))
                    {
                        // A nameless entry is skipped, and the migration flag makes the rewrite
                        // drop it from the file.
                        isMigrationRequired = true;
                        continue;
                    }

                    var pluginName = pluginNameAttr.Value;

                    var versionStr = elem.Attribute(c_InterfaceVersionAttrVersionNo);
                    // A missing or unparsable VersionNo, such as "abc" or "-1", falls back to 1.
                    var version = (versionStr is not null && uint.TryParse(versionStr.Value, out var temp)) ? temp : 1;

                    interfaceVersions_[pluginName] = version;
                }
            }

            // This is set before the migration Save so that the rewritten file records the current
            // format version.
            Version = c_CurrentVersion;

            if (isMigrationRequired)
                Save();	// migration required
        }

        private void Save()
        {
            // The document is rebuilt only from the dictionary, so any entries not loaded into
            // memory are not written back.
            var doc = CreateNewDocument(Version);

            if (doc.Root is null)
                throw new InvalidOperationException("XML-document cannot created");

            foreach (var cfg in interfaceVersions_)
            {
                var cfgElem = new XElement(c_InterfaceVersionElem, new XAttribute(c_InterfaceVersionAttrPluginName, cfg.Key), new XAttribute(c_InterfaceVersionAttrVersionNo, cfg.Value));
                doc.Root.Add(cfgElem);
            }

            WriteDocToFile(doc, Filename);
        }
    }
}
