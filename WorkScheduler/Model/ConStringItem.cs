/*
 * Keeps a database connection string and a set of editable, change-notifying fields (server,
 * database, timeout, integrated security, user, password) in step with each other. The constructor
 * picks a connection string builder by provider name, parses the string into it and copies the
 * builder's values into the fields through GetFromStringBuilder. Each field setter that changes a
 * value calls SetToStringBuilder, which writes the fields back into the shared builder and raises
 * ConnectionString when the resulting text differs. The deactivateStringBuilder_ flag stops that
 * write-back while GetFromStringBuilder assigns the fields one by one.
 */
using System;
using System.Data.Common;
using System.Security;
using System.Windows.Controls;
using WorkScheduler.Base.Common;
using WorkScheduler.Base.Model;
using WorkScheduler.Base.Util;

namespace WorkScheduler.Model
{
    public class ConStringItem : NotifyableObject
    {
        public string Name { get; private set; }

        /// <summary>
        /// When true, the password sits in the connection string in the form produced by
        /// Crypt.EncryptString and is decrypted on reading, while SecurePassword holds the plain
        /// text.
        /// </summary>
        public bool PasswordEncrypted { get; private set; }

        /// <summary>
        /// Each field setter rebuilds the connection string only when SetField reports a change, so
        /// assigning the same value raises nothing further.
        /// </summary>
        public string Server { get { return _server; } set { if (SetField(ref _server, value, "Server")) SetToStringBuilder(); } }
        public string Database { get { return _database; } set { if (SetField(ref _database, value, "Database")) SetToStringBuilder(); } }
        public int ConTimeout { get { return _conTimeout; } set { if (SetField(ref _conTimeout, value, "ConTimeout")) SetToStringBuilder(); } }
        public bool IntegratedSecurity { get { return _integratedSecurity; } set { if (SetField(ref _integratedSecurity, value, "IntegratedSecurity")) SetToStringBuilder(); } }
        public string User { get { return _user; } set { if (SetField(ref _user, value, "User")) SetToStringBuilder(); } }
        public SecureString SecurePassword { get { return _securePassword; } set { if (SetField(ref _securePassword, value, "SecurePassword")) SetToStringBuilder(); } }
        /// <summary>
        /// Assigning replaces the whole builder text, raises ConnectionString and then re-reads the
        /// fields from it; assigning equal text does nothing.
        /// </summary>
        public string ConnectionString { get { return _ocsb.ConnectionString; } private set { if (_ocsb.ConnectionString != value) { _ocsb.ConnectionString = value; OnPropertyChanged("ConnectionString"); GetFromStringBuilder(); } } }

        public ConStringItem(string name, string conString, string providerName, bool passwordEncrypted)
        {
            try
            {
                this.Name = name;
                this.PasswordEncrypted = passwordEncrypted;
                // Provider names compare case-insensitively; an unknown name throws and lands in
                // the catch below.
                if(providerName.Equals("System.Data.OleDb", StringComparison.InvariantCultureIgnoreCase))
                {
                    _ocsb = new System.Data.OleDb.OleDbConnectionStringBuilder(conString);
                }
                else if (providerName.Equals("System.Data.SqlClient", StringComparison.InvariantCultureIgnoreCase))
                {
                    _ocsb = new System.Data.SqlClient.SqlConnectionStringBuilder(conString);
                }
                else if (providerName.Equals("System.Data.Odbc", StringComparison.InvariantCultureIgnoreCase))
                {
                    _ocsb = new System.Data.Odbc.OdbcConnectionStringBuilder(conString);
                }
                else if (providerName.Equals("System.Data.Common", StringComparison.InvariantCultureIgnoreCase))
                {
                    _ocsb = new DbConnectionStringBuilder();
                    _ocsb.ConnectionString = conString;
                }
                else throw new ArgumentException();
                GetFromStringBuilder();
            }
            catch
            {
                // Any failure, such as an unknown provider or unparsable text, leaves the item
                // with an empty Name as the only sign, and the fields keep whatever was set before
                // the failure.
                this.Name = String.Empty;
            }
        }

        public override string ToString()
        {
            // The fields are written back first so the returned text matches the current field
            // values.
            SetToStringBuilder();
            return _ocsb.ConnectionString;
        }

        #region Privates
        private DbConnectionStringBuilder _ocsb;
        private bool deactivateStringBuilder_ = false;
        private string _server;
        private string _database;
        private int _conTimeout;
        private bool _integratedSecurity;
        private string _user;
        private SecureString _securePassword;

        private void SetToStringBuilder()
        {
            if (deactivateStringBuilder_) return;
            // Kept so ConnectionString is raised only when the rebuilt text actually differs.
            string oldConnectionString = _ocsb.ConnectionString;
            // The password comes from SecurePassword and, when PasswordEncrypted is set, passes
            // through Crypt.EncryptString before it goes into the string.
            var password = PasswordEncrypted
                ? Crypt.EncryptString(PasswordBoxAttach.SecurePasswordToString(SecurePassword))
                : PasswordBoxAttach.SecurePasswordToString(SecurePassword);
            // An OLE DB string only gets its data source from the fields; its other keys stay as
            // parsed.
            if (_ocsb is System.Data.OleDb.OleDbConnectionStringBuilder)
            {
                (_ocsb as System.Data.OleDb.OleDbConnectionStringBuilder).DataSource = Server ?? String.Empty;
            }
            else if (_ocsb is System.Data.SqlClient.SqlConnectionStringBuilder)
            {
                var ocsb = _ocsb as System.Data.SqlClient.SqlConnectionStringBuilder;
                ocsb.DataSource = Server ?? String.Empty;
                ocsb.InitialCatalog = Database ?? String.Empty;
                ocsb.ConnectTimeout = ConTimeout;
                ocsb.IntegratedSecurity = IntegratedSecurity;
                // With integrated security on, the user and password are left as they are in the
                // builder rather than cleared.
                if (ocsb.IntegratedSecurity == false)
                {
                    ocsb.UserID = User ?? String.Empty;
                    ocsb.Password = password ?? String.Empty;
                }
            }
            else
            {
                // ODBC and generic builders: the fields go back under the keys they were read
                // from, where the string has them.
                foreach (var (key, value) in new[] { ("DataSource", (object)Server), ("InitialCatalog", Database), ("ConnectTimeout", ConTimeout), ("UserID", User), ("Password", password) })
                    if (_ocsb.ContainsKey(key)) _ocsb[key] = value ?? String.Empty;
            }
            if (oldConnectionString != _ocsb.ConnectionString) OnPropertyChanged("ConnectionString");
        }

        private void GetFromStringBuilder()
        {
            // Starting from the current field values means a builder that lacks a key keeps the
            // existing value; an OLE DB string, for example, changes only Server.
            string server = Server;
            string database = Database;
            int conTimeout = ConTimeout;
            bool integratedSecurity = IntegratedSecurity;
            string user = User;
            string password = PasswordBoxAttach.SecurePasswordToString(SecurePassword);
            if (_ocsb is System.Data.OleDb.OleDbConnectionStringBuilder)
            {
                server = (_ocsb as System.Data.OleDb.OleDbConnectionStringBuilder).DataSource;
            }
            else if (_ocsb is System.Data.SqlClient.SqlConnectionStringBuilder)
            {
                var ocsb = _ocsb as System.Data.SqlClient.SqlConnectionStringBuilder;
                server = ocsb.DataSource;
                database = ocsb.InitialCatalog;
                conTimeout = ocsb.ConnectTimeout;
                integratedSecurity = ocsb.IntegratedSecurity;
                user = ocsb.UserID;
                password = ocsb.Password;
            }
            else if (_ocsb is DbConnectionStringBuilder)
            {
                var ocsb = _ocsb as DbConnectionStringBuilder;
                server = (ocsb.TryGetValue("DataSource", out object value) ? value : String.Empty).ToString();
                database = (ocsb.TryGetValue("InitialCatalog", out value) ? value : String.Empty).ToString();
                conTimeout = int.Parse((ocsb.TryGetValue("ConnectTimeout", out value) ? value : "0").ToString());
                user = (ocsb.TryGetValue("UserID", out value) ? value : String.Empty).ToString();
                password = (ocsb.TryGetValue("Password", out value) ? value : String.Empty).ToString();
            }
            else
            {
                throw new ArgumentException();
            }
            // Decrypted after reading so SecurePassword receives plain text.
            if (PasswordEncrypted) password = Crypt.DecryptString(password);
            // Without the flag each assignment below would call SetToStringBuilder and write
            // half-updated fields back: after Server is set, the old Database would overwrite the
            // builder's new InitialCatalog. The finally block clears the flag even if a setter
            // throws.
            try
            {
                // don't mess the changes up with update steps
                deactivateStringBuilder_ = true;

                Server = server;
                Database = database;
                ConTimeout = conTimeout;
                IntegratedSecurity = integratedSecurity;
                User = user;
                // A new SecureString is built on every read; a null password gives an empty one.
                SecureString ss = new SecureString();
                if (password != null)
                {
                    var pwch = password.ToCharArray();
                    foreach (var pw in pwch)
                    {
                        ss.AppendChar(pw);
                    }
                }
                SecurePassword = ss;
            }
            finally
            {
                deactivateStringBuilder_ = false;
            }
        }
        #endregion
    }
}
