namespace WorkScheduler.Base.Service
{
	using System;
	using System.Collections.Generic;
	using System.Configuration;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Xml;

	using WorkScheduler.Base.Interface;
	using WorkScheduler.Base.Model;
	using WorkScheduler.Base.Service.Config;

	/// <summary>
	/// Loads the settings file, repairs it in place and moves older cost units, app settings and
	/// connection strings into newer stores; values are cached in a dictionary filled by
	/// LoadKonfigruation.
	/// </summary>
	sealed class KonfigurationManager
	{
		#region Fields

		LogProviderProxy LogProvider;

		IAppInformation appInformation_;

		IDictionary<string, string> _applicationSettings = new Dictionary<string, string>();

		Configuration _config;
		#endregion

		#region Setup/Teardown

		public KonfigurationManager(LogProviderProxy logProvider, IAppInformation appInformation, string basePath)
		{
			LogProvider = logProvider ?? throw new ArgumentNullException(nameof(logProvider));
			appInformation_ = appInformation ?? throw new ArgumentNullException(nameof(appInformation));

			//This code is to preliminary handle the problem that we have the config file only with RW access at the installation folder (Starter Program)
			if (!Debugger.IsAttached)
			{
				string configPath = Path.Combine(basePath, appInformation_.ExecutedLocation.Name + ".config");
				// Outside a debugger the settings file is redirected to basePath before the first
				// OpenExeConfiguration call, so the redirect must come first to have any effect.
				AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", configPath);
			}
			_config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			ConfigurationFile = _config.FilePath;

			// Check if Config File exists
			// otherwise create a new one.
			if (!File.Exists(_config.FilePath))
			{
				// When no settings file exists, the embedded default is written out byte for byte
				// and then reopened so _config reflects the new file.
				Stream stream = typeof(KonfigurationManager).Assembly.GetManifestResourceStream("WorkScheduler.Base.app.config");

				Byte[] buffer = new byte[stream.Length];
				// A single Read call is assumed to fill the whole buffer; a short read would leave
				// the tail of the written file as zero bytes.
				stream.Read(buffer, 0, buffer.Length);

				System.IO.File.WriteAllBytes(_config.FilePath, buffer);
				_config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
			}
		}
		#endregion


		/// <summary>
		/// This function gives us a minor chance to keep the same configration file between different versions
		/// There are changes between versions
		///		5.0	We need to rename xml-elements Activity to Task
		///	
		/// </summary>
		private void CheckAndCorrectKonfig()
		{
			// Kept as a constant so each "save |= modified" marks a change the same way in every
			// block.
			const bool modified = true; // easier for typesetting in the case of changes of the config-file
			if (File.Exists(ConfigurationFile))
			{
				Boolean save = false;
				XmlDocument doc = new XmlDocument();
				// Leaving the resolver null keeps the load from fetching external DTDs or
				// entities.
				doc.XmlResolver = null;
				doc.Load(ConfigurationFile);

				#region Correction of the assembly string (Version and PublicKey are wrong in the intial konfiguration, due to this the load of an existing konfiguration can fail)

				// Searching for the wrong configured 'CostUnit' section in the configSections
				XmlNode configSections = doc.DocumentElement.SelectSingleNode("configSections");
				if (configSections != null)
				{
					foreach( XmlNode child in configSections)
                    {
                        XmlNode costUnitSection = child.Attributes?.GetNamedItem("name");
                        if (costUnitSection != null && costUnitSection.Value.Equals("CostUnitSection", StringComparison.InvariantCultureIgnoreCase))
                        {
                            XmlNode type = child.Attributes.GetNamedItem("type");
                            // A missing type attribute, or one already naming this assembly, is
                            // left as it is; only another assembly string is rewritten.
                            if( type == null || type.Value.StartsWith("WorkScheduler.Base.Service.Config.CostUnitSection, WorkScheduler.Base, ", StringComparison.InvariantCultureIgnoreCase) )
                            {
                                // Everything is setup as wished.
                                break;
                            }

                            // type is wrong setup and will be corrected
                            save = true;
                            type.Value = "WorkScheduler.Base.Service.Config.CostUnitSection, WorkScheduler.Base, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null";
                            break;
                        }
					}					
				}
				#endregion

				#region Change RemoteSource from default false to explicit enabled="true"
				XmlNode loadFromRemoteSources = doc.DocumentElement.SelectSingleNode("runtime/loadFromRemoteSources");
				// Only added when absent; an existing loadFromRemoteSources element is never
				// changed, whatever its enabled value.
				if (loadFromRemoteSources == null)
				{
					save = true;

					XmlNode runtime = doc.DocumentElement.SelectSingleNode("runtime");
					if (runtime == null)
					{
						runtime = doc.CreateElement("runtime");

						doc.DocumentElement.AppendChild(runtime);

						runtime = doc.DocumentElement.SelectSingleNode("runtime");
					}

					loadFromRemoteSources = doc.CreateElement("loadFromRemoteSources");

					XmlAttribute attribute = doc.CreateAttribute("enabled");
					attribute.Value = true.ToString();

					loadFromRemoteSources.Attributes.Append(attribute);

					runtime.AppendChild(loadFromRemoteSources);
				}
				#endregion

				#region Change tag names from version x to version y
				XmlNodeList activities = doc.DocumentElement.SelectNodes("CostUnitSection/CostUnits/add/Activities");
				// Any Activities element means the file still uses the older tag name and must be
				// written back after renaming.
				save |= activities.Count > 0; // either the applictaion can run within prior configuration but needs to convert or it's nothing to do 
				foreach (XmlNode node in activities)
				{
					// The element is renamed by building a copy and swapping it in, since XML
					// names cannot be changed in place.
					XmlElement newName = KonfigurationManager.RenameXmlElement((XmlElement)node, "Tasks");
					node.ParentNode.ReplaceChild(newName, node);
				}
				#endregion

				#region Connection Strings

				// Only found for ExcelOLEDB connection strings
				foreach(XmlNode node in doc.DocumentElement.SelectNodes("connectionStrings/add"))
				{
					// An add element without a name attribute throws here, and the exception is
					// logged by LoadKonfigruation.
					if (node.Attributes["name"].Value.StartsWith("ExcelOLEDB"))
					{
						if (node.Attributes["providerName"] == null)
						{
							save |= modified;
							node.Attributes.Append(doc.CreateAttribute("providerName"));
						}
						// Covers both a freshly appended empty attribute and one present but
						// empty.
						if (String.IsNullOrEmpty(node.Attributes["providerName"].Value))
						{
							save |= modified;
							node.Attributes["providerName"].Value = @"System.Data.OleDb";
						}
					}
				}
				#endregion

				if (save)
				{
					// save the corrected config file.
					doc.Save(ConfigurationFile);

					// Reload the correction configuration.
					_config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
				}
			}

			// let fix the huge bug that we can't built an url with an ampersand.
			KeyValueConfigurationElement urlElement = _config.AppSettings.Settings["CostUnitDownloadUrl"];
			// This change only touches the in-memory configuration and is not saved here.
			if( urlElement != null && urlElement.Value.Contains("&amp;"))
            {
				// &amp; --> &
				urlElement.Value = urlElement.Value.Replace("&amp;", "&");
            }
		}

		/// <summary>
		/// Runs until every block has moved: IsTransferd is then written into appSettings and blocks
		/// later runs.
		/// Each block is wrapped separately, so a failing block keeps its section in the file while
		/// the others are still moved.
		/// </summary>
		public void TransferConfigToNewProvider(IApplicationConfiguration applicationConfiguration, IPluginProxy<ICostUnitProvider> costUnitProvider, IAppInformation appInformation)
		{
			const bool modified = true; // easier for typesetting in the case of changes of the config-file
			// Reads the cached dictionary, so LoadKonfigruation must have run first or the marker
			// is never seen.
			if (File.Exists(ConfigurationFile) && string.IsNullOrEmpty(GetAppValue("IsTransferd")) )
			{
				Boolean save = false;
				bool transferred = true;
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(ConfigurationFile);

				XmlNodeList tncosdef = doc.DocumentElement.SelectNodes("CostUnitSection/CostUnits/add");
				if (tncosdef.Count > 0)
				{
					save |= modified;
					ICostUnitProvider newCostUnitProvider = costUnitProvider.Current;
					try
					{
						foreach (XmlNode nodeCostUnit in tncosdef)
						{
							int nr;
							// Entries without a parseable number are skipped silently, as are
							// tasks below.
							if (nodeCostUnit.Attributes["number"] != null && int.TryParse(nodeCostUnit.Attributes["number"].Value, out nr))
							{
								{
									CostUnit costUnit = new CostUnit(nr, nodeCostUnit.Attributes["description"] == null ? string.Empty : nodeCostUnit.Attributes["description"].Value);

									foreach (XmlNode nodeTask in nodeCostUnit.SelectNodes("Tasks/add"))
									{
										int Tnr;
										if (nodeTask.Attributes["number"] != null && int.TryParse(nodeTask.Attributes["number"].Value, out Tnr))
										{
											{
												// A duplicate task number within one cost unit
												// throws, which aborts the whole cost-unit block and
												// keeps the old section in the file.
												costUnit.Tasks.Add(new WorkScheduler.Base.Model.Task(Tnr, nodeTask.Attributes["description"] == null ? string.Empty : nodeTask.Attributes["description"].Value));
											}
										}
									}

									newCostUnitProvider.CostUnits.Add(costUnit);
								}
							}
						}
						newCostUnitProvider.Save();

						// The old section is removed only after the new provider has saved, so a
						// failed save leaves the source data in place.
						XmlNode xmlSectionNode = doc.DocumentElement.SelectSingleNode("CostUnitSection");
						doc.DocumentElement.RemoveChild(xmlSectionNode);
						
						XmlNode xmlConfigSectionNode = doc.DocumentElement.SelectSingleNode("configSections");
						if (xmlConfigSectionNode != null)
						{
							// Did the previous Settings Reader creates a configSection element?
							XmlNodeList configSectionCostUnitSection = xmlConfigSectionNode.SelectNodes("section[@name='CostUnitSection']");

							// Has only the previous Settings Reader created this element?
							if (configSectionCostUnitSection.Count == xmlConfigSectionNode.ChildNodes.Count)
							{
								// Ok, than we don't need to keep it up, is the easiest way to handle that we have removed all elements from the configSections
								// Note: The XML design is a little bit awkward to avoid conflicting with client written software and how we load the costunit section.

								doc.DocumentElement.RemoveChild(xmlConfigSectionNode);
							}
							else
							{
								// Remove just the CostUnitSection
								foreach (XmlNode node in configSectionCostUnitSection)
								{
									xmlConfigSectionNode.RemoveChild(node);
								}
							}
						}
					}
					catch (Exception exp)
					{
						LogProvider.WriteError(exp);
						transferred = false;
					}
				}

				XmlNodeList appSettings = doc.DocumentElement.SelectNodes("appSettings/add");
				if (appSettings.Count > 0)
				{
					save |= modified;
					IApplicationConfiguration newAppSettings = applicationConfiguration;
					try
					{
						foreach (XmlNode node in appSettings)
						{
							XmlAttribute keyAttribut = node.Attributes["key"];
							// Only keys naming a Settings member are moved; all other appSettings
							// entries are lost when the element is removed.
							if (Enum.TryParse(keyAttribut == null ? null : keyAttribut.Value, out WorkScheduler.Base.Model.Settings setting))
							{
								OptionSetting optionSetting = new OptionSetting(keyAttribut.Value, node.Attributes["value"]?.Value ?? string.Empty);
								newAppSettings.OptionSettings.Add(optionSetting);
							}
						}
						newAppSettings.Save();

						XmlNode xmlAppSettsNode = doc.DocumentElement.SelectSingleNode("appSettings");
						doc.DocumentElement.RemoveChild(xmlAppSettsNode);
					}
					catch (Exception exp)
					{
						LogProvider.WriteError(exp);
						transferred = false;
					}
				}

				XmlNodeList connectionStrings = doc.DocumentElement.SelectNodes("connectionStrings/add");
				if (connectionStrings.Count > 0)
				{
					save |= modified;
					IApplicationConfiguration newAppSettings = applicationConfiguration;
					try
					{
						foreach (XmlNode node in connectionStrings)
						{
							XmlAttribute name = node.Attributes["name"];
							if (name != null)
							{
								ConStringSetting conStringSetting = new ConStringSetting(name.Value,
									node.Attributes["connectionString"]?.Value ?? string.Empty,
									node.Attributes["providerName"]?.Value ?? string.Empty);
								newAppSettings.ConnectionStrings.Add(conStringSetting);
							}
						}
						newAppSettings.Save();

						XmlNode xmlSettsNode = doc.DocumentElement.SelectSingleNode("connectionStrings");
						doc.DocumentElement.RemoveChild(xmlSettsNode);
					}
					catch (Exception exp)
					{
						LogProvider.WriteError(exp);
						transferred = false;
					}
				}

				// Saving before adding the marker matters: the reopened configuration must no
				// longer contain the moved sections.
				try
				{
					doc.Save(ConfigurationFile);

					// reload config
					_config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
					KeyValueConfigurationCollection appSettings_ = _config.AppSettings.Settings;
					// Adding to a section the migration just removed recreates appSettings holding
					// only these three entries, once every block has moved; else the next start
					// tries the blocks left in the file again.
					if (transferred)
					{
						appSettings_.Add("IsTransferd", "1");
						appSettings_.Add(Settings.DataLocation.ToString(), appInformation.DataLocation);
						appSettings_.Add(Settings.LogLocation.ToString(), appInformation.LogLocation);
					}
					_config.Save(ConfigurationSaveMode.Modified);

					// fix _applicationSettings
					_applicationSettings.Clear();
					LoadKonfigruation();
				}
				catch (Exception exp)
				{
					LogProvider.WriteError (exp);
				}
			}
		}

		#region Properties

		public string ConfigurationFile
		{
			get;
			set;
		}

		/// <summary>
		/// Load the configuration values.
		/// </summary>
		public void LoadKonfigruation()
		{
			try
			{
				this.CheckAndCorrectKonfig();

				foreach (KeyValueConfigurationElement item in _config.AppSettings.Settings)
				{
					// Duplicate keys throw; the error is logged and the remaining settings stay
					// unloaded.
					this._applicationSettings.Add(item.Key, item.Value);
				}
			}
			catch (System.Exception exp)
			{
				LogProvider.WriteError(exp);
			}
		}

		#endregion

		public string GetAppValue(Settings appSettKey)
		{
			return GetAppValue(appSettKey.ToString());
		}

		private string GetAppValue(string appSettKey)
		{
			// Returns null for unknown keys, never an empty string.
			if (_applicationSettings.TryGetValue(appSettKey, out string value))
			{
				return value;
			}

			return null;
		}

		public static XmlElement RenameXmlElement(XmlElement e, String newName)
		{
			XmlElement newElement = e.OwnerDocument.CreateElement(newName);
			foreach (var attrib in e.Attributes)
			{
				// Attributes are copied, as an attribute belongs to one element only.
				newElement.SetAttributeNode((XmlAttribute)((XmlAttribute)attrib).Clone());
			}
			foreach (XmlNode child in e.ChildNodes)
			{
				// Children are cloned, so the original element keeps its own subtree.
				newElement.AppendChild(child.Clone());
			}
			return newElement;
		}


		public enum Settings
		{
			LogLocation,
			DataLocation
		}
	}
}
