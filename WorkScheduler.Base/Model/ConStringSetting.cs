/*
 * Holds the parts of a named database connection, either parsed from a connection string or given
 * one by one, and ConnectionString builds a new string from those parts.
 */
using System.Data.Common;

namespace WorkScheduler.Base.Model
{
    /// <summary>
    /// A named connection: server, catalog, user and password (possibly encrypted), and the
    /// connection string built from them.
    /// </summary>
    public class ConStringSetting
    {
        /// <summary>
        /// The timeout used when none is parsed, and the value that ConnectionString leaves out.
        /// </summary>
        private const int c_DefaultTimeout = 15;

        /// <summary>
        /// Takes the parts out of a connection string.
        /// </summary>
        public ConStringSetting(string name, string connectionString, string providerName, bool passwordEncrypted = false)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString ?? string.Empty };
            // Returns the value of the first of the synonym keys that is present, else empty; the
            // builder matches keys case-insensitively, so "server=db1" yields Servername "db1".
            string Part(params string[] keys) => keys.Where(builder.ContainsKey).Select(k => builder[k]?.ToString()).FirstOrDefault() ?? string.Empty;

            Name = name;
            ProviderName = providerName ?? string.Empty;
            Servername = Part("Data Source", "Server");
            Catalogname = Part("Initial Catalog", "Database");
            Username = Part("User ID", "UID");
            Password = Part("Password", "PWD");
            PasswordEncrypted = passwordEncrypted;
            // An absent or non-numeric timeout falls back to 15.
            ConnectionTimeout = int.TryParse(Part("Connect Timeout", "Connection Timeout"), out var timeout) ? timeout : c_DefaultTimeout;
        }

        /// <summary>
        /// Takes the parts directly; null parts become empty strings.
        /// </summary>
        public ConStringSetting(string name, string servername, string catalogname, string username, string password, bool passwordEncrypted, int connectionTimeout)
        {
            Name = name;
            // The server, catalog, user and password form is the SqlClient one.
            ProviderName = "System.Data.SqlClient";
            Servername = servername ?? string.Empty;
            Catalogname = catalogname ?? string.Empty;
            Username = username ?? string.Empty;
            Password = password ?? string.Empty;
            PasswordEncrypted = passwordEncrypted;
            ConnectionTimeout = connectionTimeout;
        }

        public string Name { get; }
        public string ProviderName { get; }
        public string Servername { get; }
        public string Catalogname { get; }
        public string Username { get; }
        public string Password { get; }
        public bool PasswordEncrypted { get; }
        public int ConnectionTimeout { get; }

        public string ConnectionString
        {
            get
            {
                // Data Source, User ID and Password are always set, even when empty; the catalog
                // is set only when given, and the timeout only when it is not 15, so a timeout of
                // 30 adds "Connect Timeout=30".
                var builder = new DbConnectionStringBuilder { ["Data Source"] = Servername };
                if (!string.IsNullOrEmpty(Catalogname)) builder["Initial Catalog"] = Catalogname;
                builder["User ID"] = Username;
                builder["Password"] = Password;
                if (ConnectionTimeout != c_DefaultTimeout) builder["Connect Timeout"] = ConnectionTimeout;
                return builder.ConnectionString;
            }
        }
    }
}
