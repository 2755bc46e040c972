/*
 * Loads and saves connection strings and option settings in one XML file under the application's
 * data location. Load reads the file into two collections and accepts both the older
 * single-attribute connection-string layout and the current one with a field per attribute. It
 * also pads old cost-unit values and rewrites the file when the version is older or when entries
 * without a name were dropped. Save always builds a fresh document with a connection-string
 * section and an option section and writes it to the same file. Load sets Version to the current
 * one before it calls Save, so the rewritten document carries that version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Service;

namespace WorkScheduler.Base.Provider
{
	internal class XMLApplicationConfigurationStorage : XMLProviderBase, IApplicationConfigurationStorage
	{
		#region consts

		private const string c_RootElem = "ApplicationConfigurations";

		private const string c_ConStrRootElem = "ConnectionStrings";
		private const string c_ConStr = "ConnectionString";
		private const string c_ConStrName = "name";
		private const string c_ConStrPasswordEncrypted = "passwordEncrypted";
		private const string c_ConStrServer = "servername";
		private const string c_ConStrCatalog = "catalogname";
		private const string c_ConStrUser = "username";
		private const string c_ConStrPwd = "password";
		private const string c_ConStrConTO = "timeout";

		private const string c_AppConfigRootElem = "Configurations";
		private const string c_AppConfig = "Configuration";
		private const string C_AppConfigName = "name";
		private const string c_AppConfigValue = "value";

		/// <summary>
		/// Files with a lower version are read through the legacy paths below and rewritten once in
		/// this version.
		/// </summary>
		private const int c_CurrentVersion = 3;
		#endregion

		#region Constructor
		[PreferredConstructor]
		public XMLApplicationConfigurationStorage(ILogProvider logProvider, IAppInformation appInformation) 
			: base(new LogProviderProxy(logProvider))
		{
			// The file name is fixed; only the folder comes from appInformation.DataLocation.
			Filename = Path.Combine(appInformation.DataLocation, "applicationconfiguration.xml");
		}
		#endregion

		#region Properties
		protected string Filename { get; private set; }
		#endregion

		#region IDataStore-Interface
		public (ConStringSettingCollection, OptionSettingCollection) Load()
		{

			ConStringSettingCollection conStrings = new ConStringSettingCollection();
			OptionSettingCollection optionSettings = new OptionSettingCollection();

			bool forceSave = false;
			// Without a readable file or root element, empty collections are returned and nothing
			// is written.
			var doc = ReadDocFromFile(Filename);
			if (doc != null && doc.Root != null)
			{
				// A file older than the current version is rewritten even when every entry in it
				// is valid.
				forceSave = Version < c_CurrentVersion;
				var conStrRootElem = doc.Root.Element(c_ConStrRootElem);
				if (conStrRootElem != null)
				{
					foreach (var elem in conStrRootElem.Elements())
					{
						var nameAttr = elem.Attribute(c_ConStrName);
						if (nameAttr == null)
						{
							// Entries without a name are dropped; the forced rewrite removes them
							// from the file.
							forceSave = true;
							continue;
						}
						ConStringSetting? conStr;
						string name = nameAttr.Value;
						// A missing or unparsable passwordEncrypted attribute counts as false.
						if (!bool.TryParse(elem.Attribute(c_ConStrPasswordEncrypted)?.Value, out bool passwordEncrypted))
							passwordEncrypted = false;

						// Older files hold one connectionString attribute, which is passed whole
						// to the legacy ConStringSetting constructor.
						if (Version < c_CurrentVersion)
						{
							string conStrStr = elem.Attribute("connectionString")?.Value ?? string.Empty;
							conStr = new ConStringSetting(name, conStrStr, string.Empty, passwordEncrypted);
						}
						else
						{ 
							string servername = elem.Attribute(c_ConStrServer)?.Value ?? string.Empty;
							string catalogname = elem.Attribute(c_ConStrCatalog)?.Value ?? string.Empty;
							string username = elem.Attribute(c_ConStrUser)?.Value ?? string.Empty;
							string password = elem.Attribute(c_ConStrPwd)?.Value ?? string.Empty;
							// A missing or non-numeric timeout attribute gives 15.
							if (!int.TryParse(elem.Attribute(c_ConStrConTO)?.Value, out int timeout))
								timeout = 15;
							conStr = new ConStringSetting(name, servername, catalogname, username, password, passwordEncrypted, timeout);
						}
						conStrings.Add(conStr);
					}
				}
				var optionConfigRootElem = doc.Root.Element(c_AppConfigRootElem);
				if (optionConfigRootElem != null)
				{
					foreach (var elem in optionConfigRootElem.Elements())
					{
						// Option entries are read by the same name attribute constant as
						// connection strings, which has the same value as C_AppConfigName.
						var nameAttr = elem.Attribute(c_ConStrName);
						if (nameAttr == null)
						{
							// As with connection strings, an option without a name is dropped and
							// forces a rewrite that removes it from the file.
							forceSave = true;
							continue;
						}
						string name = nameAttr.Value;
						// A missing value attribute gives an empty string, so an option is kept
						// even without a value.
						string value = elem.Attribute(c_AppConfigValue)?.Value ?? string.Empty;
						OptionSetting configValue = new OptionSetting(name, value);
						optionSettings.Add(configValue);
					}
				}

				// Before version 2 cost units were kept without leading zeros; they are padded to
				// six digits, so "42" becomes "000042". Longer values stay unchanged.
				if (Version < 2)
				{
					List<string> costUnits = new List<string>
					{
						"CostUnitGeneral",
						"CostUnitHoliday",
						"CostUnitCompensatoryTimeOff",
						"CostUnitIll"
					};
					foreach (string costUnitSetting in costUnits)
					{
						// Names not present among the loaded options are skipped; only these four
						// settings are padded.
						if (optionSettings.TryGetValue(costUnitSetting, out OptionSetting? optionSetting))
							optionSetting.Value = optionSetting.Value.PadLeft(6, '0');
					}
				}
			}

			// Set before Save so that the rewritten file carries the current version.
			Version = c_CurrentVersion;
			if (forceSave)
				Save(conStrings, optionSettings);
			return (conStrings, optionSettings);
		}


		public void Save(ConStringSettingCollection conStrings, OptionSettingCollection optionSettings)
		{
			// The whole file is built anew in the current attribute layout; the legacy
			// connectionString attribute is never written back.
			var doc = CreateNewDocument(c_RootElem, Version);
			// The exception is thrown before any element is built, so nothing is written to the
			// file in that case.
			if (doc.Root == null)
				throw new InvalidOperationException("XML-document cannot created");

			XElement rootElem = new XElement(c_ConStrRootElem);
			foreach (var item in conStrings)
			{
				var elem = new XElement(c_ConStr,
					new XAttribute(c_ConStrName, item.Name),
					new XAttribute(c_ConStrServer, item.Servername),
					new XAttribute(c_ConStrCatalog, item.Catalogname),
					new XAttribute(c_ConStrUser, item.Username),
					new XAttribute(c_ConStrPwd, item.Password),
					new XAttribute(c_ConStrPasswordEncrypted, item.PasswordEncrypted),
					new XAttribute(c_ConStrConTO, item.ConnectionTimeout));
				rootElem.Add(elem);
			}
			doc.Root.Add(rootElem);

			rootElem = new XElement(c_AppConfigRootElem);
			foreach (var item in optionSettings)
			{
				var elem = new XElement(c_AppConfig,
					new XAttribute(c_ConStrName, item.Name),
					new XAttribute(c_AppConfigValue, item.Value ?? ""));
				rootElem.Add(elem);
			}
			doc.Root.Add(rootElem);

			// The document holds only the entries passed in, so any entry that is not in the two
			// collections is gone from the file after the write.
			WriteDocToFile(doc, Filename);
		}
		#endregion
	}
}
