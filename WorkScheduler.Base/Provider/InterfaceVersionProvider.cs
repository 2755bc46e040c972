/*
 * Stores an interface version for each plugin as an integer option in the application
 * configuration, under a key built from a fixed prefix and the plugin name. Reading returns 0 when
 * the option cannot be read as an integer. Writing rejects version 0 and blank plugin names, then
 * saves the configuration at once.
 */
using System;
using WorkScheduler.Base.Interface;
using WorkScheduler.Base.Service;

namespace WorkScheduler.Base.Provider
{
	internal class InterfaceVersionProvider : IInterfaceVersionProvider
	{
		private const string c_Prefix = "InterfaceVersions";

		private readonly IApplicationConfiguration _applicationConfiguration;

		[PreferredConstructor]
		public InterfaceVersionProvider(IApplicationConfiguration appConfig)
		{
			_applicationConfiguration = appConfig;
		}

		/// <summary>
		/// For a plugin named "Foo" the key is "InterfaceVersions_Foo".
		/// </summary>
		private string GetConfigName(string pluginName) => $"{c_Prefix}_{pluginName}";

		uint IInterfaceVersionProvider.GetInterfaceVersion(string pluginName)
		{
			if (!_applicationConfiguration.GetOptionAsInt(GetConfigName(pluginName), out int value))
				return 0;

			return (uint)value;
		}

		void IInterfaceVersionProvider.SetInterfaceVersion(string pluginName, uint newVersion)
		{
			if (newVersion <= 0)
				throw new ArgumentOutOfRangeException(nameof(newVersion));

			if (string.IsNullOrWhiteSpace(pluginName))
				throw new ArgumentNullException(nameof(pluginName));

			_applicationConfiguration.SetOption(GetConfigName(pluginName), newVersion.ToString());
			_applicationConfiguration.Save();
		}
	}
}
