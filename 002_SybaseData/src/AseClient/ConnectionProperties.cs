/*
 * Parses a connection string into a table of name/value settings, answers lookups by any of
 * several semicolon-separated aliases, and turns the stored settings into the parallel name and
 * value arrays used by the protocol layer. Setting FullString rebuilds the table from scratch and
 * resets the cached arrays. GetValue, SetValue and GetUsedPropName resolve an alias list to
 * whichever alias is present, comparing case-insensitively by scanning the keys, because the
 * Hashtable itself compares keys exactly. getTdsProperties renames settings through the static
 * alias-to-protocol-name map and caches the result. When SecureConnectionString is true, the text
 * kept by FullString has its password entry removed, while the table still holds the value.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace Sybase.Data.AseClient
{
	internal class ConnectionProperties
	{
        public ConnectionProperties() { }

        /// <summary>
        /// Keys are whole alias-list strings such as _useridNames, not single names, and values are
        /// the names the protocol layer expects. It is filled once by the static constructor and
        /// afterwards only read in getTdsProperties, which depends on its keys being exactly the
        /// alias fields below.
        /// </summary>
        private static Hashtable _tdsMapping = new Hashtable();
		// some string constants for connection properties
        internal static readonly string _datasourceNames = "Server;Data Source;DataSource;Address;Addr;Network Address;Server Name";
		internal static readonly string _portNames = "Port;Server Port";
        internal static readonly string _secondaryDatasourceNames = "SecondaryServer;Secondary Data Source;Secondary DataSource;Secondary Server;Secondary Address;Secondary Addr;Secondary Network Address;Secondary Server Name";
        internal static readonly string _secondaryPortNames = "SecondaryPort;Secondary Port;Secondary Server Port";
        internal static readonly string _databaseNames = "Database;Initial Catalog";
		internal static readonly string _timeoutNames = "Connect Timeout;Connection Timeout";
		internal static readonly string _useridNames = "User ID;userid;uid;User";
		internal static readonly string _passwordNames = "Password;pwd";
		internal static readonly string _applicationNames = "Application Name";
		internal static readonly string _languageNames = "Language";
		internal static readonly string _charsetNames = "CharSet";
        internal static readonly string _clientCharSet = "ClientCharSet;Client CharSet";
        internal static readonly string _codePageType = "CodePageType;Code Page Type";
        internal static readonly string _packetSizeNames = "Packet Size";
        internal static readonly string _enableServerPacketSizeNames = "Enable Server Packet Size;EnableServerPacketSize";
        internal static readonly string _restrictMaximumPacketSizeNames = "Restrict Maximum Packet Size;RestrictMaximumPacketSize";        
        internal static readonly string _bufferPoolSizeNames = "Buffer Pool Size";
		internal static readonly string _isolationNames = "Isolation;Isolation Level";
        internal static readonly string _isolationMode = "IsolationMode;Isolation Mode";
        internal static readonly string _useCursorNames = "UseCursor;Use Cursor";
        internal static readonly string _namedParametersNames = "NamedParameters";
		internal static readonly string _poolingParametersNames = "pooling";
		internal static readonly string _maxPoolSizeParametersNames = "max pool size";
		internal static readonly string _minPoolSizeParametersNames = "min pool size";
		internal static readonly string _pingServerNames = "Ping Server";
		internal static readonly string _dsurl = "DSURL;Directory Service URL";
		internal static readonly string _dsUserName = "DSPrincipal;Directory Service Principal";
		internal static readonly string _dsPassword = "DSPassword;Directory Service Password";
		internal static readonly string _dsDomain = "DSDomain;Directory Service Domain";
		internal static readonly string _dsAuthMethod = "DSAuthMethod;Directory Service Authentication Method";
		internal static readonly string _encryption = "Encryption";
		internal static readonly string _trustedFile = "TrustedFile";
        internal static readonly string _cumulativeRecordCountNames = "CumulativeRecordCount;Cumulative Record Count;CRC";
        internal static readonly string _encryptPwd = "EncryptPassword;EncryptPwd;Encrypt Password";
        internal static readonly string _encryptCmd = "EncryptCommand;EncryptCmd;Encrypt Command";
        internal static readonly string _secstorekey = "secstorekey;SecStoreKey";
        internal static readonly string _haSession = "HASession";
        internal static readonly string _idleTimeout = "ConnectionIdleTimeout;Connection IdleTimeout;Connection Idle Timeout";
        internal static readonly string _lifetime = "Connection Lifetime";
        internal static readonly string _dTCProtocolNames = "Distributed Transaction Protocol;DistributedTransactionProtocol";
        internal static readonly string _tightlyCoupledTransaction = "Tightly Coupled Transaction;TightlyCoupledTransaction";   
        internal static readonly string _enlist = "Enlist";
        internal static readonly string _initializationString = "SQL Initialization String;SQLInitializationString;SQL Init String;SQLInitString;Initialization String;InitializationString";
        internal static readonly string _asecommandDisposeOptional = "AseCommand Dispose Optional;AseCommandDisposeOptional";
        internal static readonly string _dsServiceName = "Directory Service Service Name;LDAP Service Name;LDAPServiceName;DSServiceName";
        /// <summary>
        /// Matched alone, together with _datasourceName and _secondaryDatasourceName, when
        /// FullString decides whether to split a host and port value.
        /// </summary>
        internal static readonly string _datasourceName2 = "datasource";
        internal static readonly string _secondaryDatasourceName2 = "secondary datasource";

        /// <summary>
        /// Keys under which FullString stores a split host and port. Each is also one of the
        /// aliases in the matching list above, so GetValue with those lists finds them.
        /// </summary>
        private static string _datasourceName = "Data Source";
        private static string _portName = "Port";
        private static string _secondaryDatasourceName = "Secondary Data Source";
        private static string _secondaryPortName = "SecondaryPort";
        internal static string _oldPassword = "OldPassword";
        internal static string _authClient = "authenticationclient";
        internal static string _alternateServers = "AlternateServers";
        internal static string _allowLoadBalancing = "AllowLoadBalancing";
        internal static string _allowContextMigration = "AllowContextMigration";
        internal static string _enableTracing = "EnableTracing";
        internal static string _cleanPooledConnections = "CleanPooledConnections;Clean Pooled Connections";
        internal static string _primeConnectionPools = "PrimeConnectionPools;Prime Connection Pools;PrimePools;Prime Pools";
        internal static string _progName = "ProgName";
        internal static string _threadingModel = "ThreadingModel";
        /// <summary>
        /// Read by CreateSecureConnectionString through GetBooleanProperty. It is not in
        /// _tdsMapping, so when set it is passed to the protocol layer under its own stored name.
        /// </summary>
        internal static string _secureConnectionString = "SecureConnectionString;Secure ConnectionString;Secure Connection String";
        internal static string _schemaTableConnectionNames = "Schema Table Connection;SchemaTableConnection";
        internal static string _EnableBulkLoad = "EnableBulkLoad";
        internal static string _AutoCommit = "AutoCommit";
        internal static string _schemaTableMode_SameConnection = "Use Same Connection";
        internal static string _schemaTableMode_AlernateConnection = "Use Alternate Connection";
        internal static string _useAseDecimal = "UseAseDecimal";
        internal static string _validateNumOfParams = "ValidateNumberOfParameters";
        internal static string _windowsCharsetConverter = "WindowsCharsetConveter";
        internal static string _EnableFIPS = "EnableFIPS";

        //The Hashtable that holds name-val pairs specified in the connection string
        private Hashtable _connProps;

		//connection string
		private string _connectString;

		//whether password was used
		private bool _isPassword;

        //names and values for tds
        private string[] _names;
        private string[] _values;
        /// <summary>
        /// Count of entries in _names and _values. Zero means the arrays have not been built since
        /// the last FullString parse. After a build it is at least one, because the table always
        /// starts with ProgName, which is mapped.
        /// </summary>
        private int numProps;


        #region Initialization
        /// <summary>
        /// Registers each alias list with its protocol name. Hashtable.Add throws on a repeated
        /// key, so two fields with identical text would make type initialization fail.
        /// </summary>
        static ConnectionProperties()
        {
            _tdsMapping.Add(_useridNames, "UserID");
            _tdsMapping.Add(_passwordNames, "Password");
            _tdsMapping.Add(_datasourceNames, "Server");
            _tdsMapping.Add(_portNames, "Port");
            _tdsMapping.Add(_applicationNames, "ApplicationName");
            _tdsMapping.Add(_languageNames, "Language");
            _tdsMapping.Add(_charsetNames, "CharSet");
            _tdsMapping.Add(_clientCharSet, "ClientCharSet");
            _tdsMapping.Add(_codePageType, "CodePageType");
            _tdsMapping.Add(_packetSizeNames, "PacketSize");
            _tdsMapping.Add(_bufferPoolSizeNames, "BufferCacheSize");
            _tdsMapping.Add(_databaseNames, "Database");
            _tdsMapping.Add(_isolationNames, "Isolation");
            _tdsMapping.Add(_isolationMode, "IsolationMode");
            _tdsMapping.Add(_timeoutNames, "LoginTimeOut");
            _tdsMapping.Add(_useCursorNames, "UseCursor");
            _tdsMapping.Add(_encryptPwd, "EncryptPassword");
            _tdsMapping.Add(_encryptCmd, "EncryptCommand");
            _tdsMapping.Add(_secstorekey, "secstorekey");
            _tdsMapping.Add(_haSession, "HASession");
            _tdsMapping.Add(_secondaryDatasourceNames, "SecondaryServer");
            _tdsMapping.Add(_secondaryPortNames, "SecondaryPort");
            _tdsMapping.Add(_dsurl, "DSURL");
            _tdsMapping.Add(_dsUserName, "DSPrincipal");
            _tdsMapping.Add(_dsPassword, "DSPassword");
            _tdsMapping.Add(_dsDomain, "DSDomain");
            _tdsMapping.Add(_dsAuthMethod, "DSAuthMethod");
            _tdsMapping.Add(_encryption, _encryption);
            _tdsMapping.Add(_trustedFile, _trustedFile);
            _tdsMapping.Add(_cumulativeRecordCountNames, "CRC");
            _tdsMapping.Add(_idleTimeout, "ConnectionIdleTimeout");
            _tdsMapping.Add(_lifetime, "Connection Lifetime");
            _tdsMapping.Add(_enableServerPacketSizeNames, "EnableServerPacketSize");
            _tdsMapping.Add(_restrictMaximumPacketSizeNames, "RestrictMaximumPacketSize");
            _tdsMapping.Add(_dTCProtocolNames, "DTCProtocol");
            _tdsMapping.Add(_tightlyCoupledTransaction, "TightlyCoupledTransaction");
            _tdsMapping.Add(_enlist, "EnlistTransaction");
            _tdsMapping.Add(_initializationString, "InitializationString");
            _tdsMapping.Add(_dsServiceName, "DSServiceName");
            _tdsMapping.Add(_oldPassword, "OldPassword");
            _tdsMapping.Add(_alternateServers, "AlternateServers");
            _tdsMapping.Add(_allowContextMigration, "AllowContextMigration");
            _tdsMapping.Add(_allowLoadBalancing, "AllowLoadBalancing");
            _tdsMapping.Add(_progName, "ProgName");
            _tdsMapping.Add(_threadingModel, "ThreadingModel");
            _tdsMapping.Add(_EnableBulkLoad, "EnableBulkLoad");
            _tdsMapping.Add(_AutoCommit, "AutoCommit");
            _tdsMapping.Add(_windowsCharsetConverter, "WindowsCharsetConverter");
            _tdsMapping.Add(_EnableFIPS, "EnableFIPS");
        }
        #endregion
        #region Properties

        //SetFullString
        internal string FullString
        {
            // Returns the stored text, which lacks the password entry when SecureConnectionString
            // was true.
            get
            {
                return _connectString;
            }
            set
            {
                // A null string clears the text and the table. Any other string must contain at
                // least one '=', or AseException is raised before the current table is touched.
                if (value != null)
                {
                    int startIndex = 0, equalIndex;
                    equalIndex = value.IndexOf('=', startIndex);
                    if (equalIndex < 0)
                    {
                        throw new AseException(DriverMsgNumber.ERR_CONNECTION_PROP);
                    }
                    // Rebuilding here drops every value set before, then seeds ProgName, so a
                    // parsed "ProgName" entry replaces the seeded value rather than adding a
                    // second key. The login properties cached by getTdsProperties are built again.
                    CreateConnPropsHashTable();
                    numProps = 0;
                    bool isQuote;
                    int startIndex1, endIndex;
                    char quoteChar, cc;
                    string inName, inVal, strInVal;
                    int descriptionIndex, portIndex;
                    string strDescription, strPort;
                    int secondaryDescriptionIndex, secondaryPortIndex;
                    string secondaryStrDescription, secondaryStrPort;

                    // Each pass reads one name=value pair: startIndex marks where the name begins
                    // and equalIndex its '='. The loop ends when no further '=' follows the
                    // consumed text, so trailing text without '=' is ignored, as "c" in "a=1;c".
                    while (equalIndex >= 0)
                    {
                        isQuote = false;
                        cc = value[startIndex];
                        // Skips separators and blanks before the name, so ";; uid=sa" gives the
                        // name "uid". It cannot run off the end, because an '=' is known to lie
                        // ahead.
                        while (cc == ';' || Char.IsWhiteSpace(cc))
                        {
                            startIndex++;
                            cc = value[startIndex];
                        }
                        inName = value.Substring(startIndex, equalIndex - startIndex).Trim();
                        // A '=' as the last character gives an empty value and ends parsing.
                        if (value.Length > (equalIndex + 1))
                        {
                            // Skips blanks after '=' but stops before the last character, so
                            // value[equalIndex + 1] stays in range. For "a=   " the last blank is
                            // read as an unquoted value and later trimmed to an empty string.
                            while (equalIndex + 2 < value.Length && Char.IsWhiteSpace(value[equalIndex + 1]))
                                ++equalIndex;
                            // A value opening with a single quote, double quote or { is quoted. It
                            // ends at the same quote, or at } for {, may contain ';' and '=', and
                            // is kept untrimmed. Any other value ends at the next ';'.
                            switch (value[equalIndex + 1])
                            {
                                case '\'':
                                case '"':
                                case '{':
                                    isQuote = true;
                                    startIndex1 = equalIndex + 2;
                                    if (value[equalIndex + 1] == '{')
                                        quoteChar = '}';
                                    else
                                        quoteChar = value[equalIndex + 1];
                                    // Here startIndex is only an offset of one, so the step below
                                    // sets it to the character just after the ';'.
                                    startIndex = 1;
                                    break;
                                default:
                                    startIndex1 = equalIndex + 1;
                                    quoteChar = ';';
                                    startIndex = 1;
                                    break;
                            }
                            // For an unquoted value this finds the terminating ';' itself.
                            endIndex = value.IndexOf(quoteChar, startIndex1);
                            if (endIndex > 0)
                            {
                                strInVal = value.Substring(startIndex1, endIndex - startIndex1);
                                // The search for ';' starts at the closing quote, so text between
                                // the quote and the ';' is dropped: "pwd='a;b' x;uid=1" yields
                                // "a;b" and then the name uid.
                                int semiIndex = value.IndexOf(';', endIndex);
                                if (semiIndex > 0)
                                {
                                    startIndex = semiIndex + startIndex;
                                }
                                else
                                {
                                    startIndex = value.Length;
                                }
                                if (startIndex < value.Length)
                                {
                                    equalIndex = value.IndexOf('=', startIndex);
                                }
                                else
                                {
                                    equalIndex = -1;
                                }
                            }
                            else
                            {
                                // With no closing quote or ';', the rest of the string becomes the
                                // value and parsing stops, so an unterminated quote swallows all
                                // later pairs.
                                strInVal = value.Substring(startIndex1);
                                equalIndex = -1;
                            }
                        }
                        else
                        {
                            strInVal = string.Empty;
                            equalIndex = -1;
                        }

                        // Only "Data Source" and "datasource" are split into host and port. Other
                        // server aliases, such as "Server", keep the whole text.
                        if (inName.Equals(_datasourceName, StringComparison.OrdinalIgnoreCase) || inName.Equals(_datasourceName2, StringComparison.OrdinalIgnoreCase))
                        {
                            // A ':' or ',' after the first character splits the value:
                            // "host1:5000" stores "host1" under Data Source and "5000" under Port,
                            // whatever casing the name was written in. A separator at index zero
                            // does not split.
                            descriptionIndex = strInVal.IndexOfAny(new char[2] { ':', ',' });
                            if (descriptionIndex > 0)
                            {
                                strDescription = strInVal.Substring(0, descriptionIndex);
                                strPort = strInVal.Substring(descriptionIndex + 1);
                                // These use Hashtable.Add, which compares keys exactly and throws
                                // ArgumentException on an existing key. So "Port=1;Data
                                // Source=host1:2" fails here, while the reverse order lets the
                                // later Port replace the split one through AddValue.
                                _connProps.Add(_datasourceName, strDescription.Trim());
                                _connProps.Add(_portName, strPort.Trim());

                            }
                            else
                            {
                                if(!isQuote)
                                {
                                    strInVal = strInVal.Trim();
                                }
                                // Stored under the name as written, also with Add, so a repeated
                                // Data Source entry of identical spelling throws instead of
                                // replacing.
                                _connProps.Add(inName, strInVal);
                            }
                        }
                        else if (inName.Equals(_secondaryDatasourceName, StringComparison.OrdinalIgnoreCase) || inName.Equals(_secondaryDatasourceName2, StringComparison.OrdinalIgnoreCase))
                        {
                            // Same splitting as above for the secondary server, into Secondary
                            // Data Source and SecondaryPort.
                            secondaryDescriptionIndex = strInVal.IndexOfAny(new char[2] { ':', ',' });
                            if (secondaryDescriptionIndex > 0)
                            {
                                secondaryStrDescription = strInVal.Substring(0, secondaryDescriptionIndex);
                                secondaryStrPort = strInVal.Substring(secondaryDescriptionIndex + 1);
                                _connProps.Add(_secondaryDatasourceName, secondaryStrDescription.Trim());
                                _connProps.Add(_secondaryPortName, secondaryStrPort.Trim());

                            }
                            else
                            {
                                if (!isQuote)
                                {
                                    strInVal = strInVal.Trim();
                                }
                                _connProps.Add(inName, strInVal);
                            }
                        }
                        else
                        {
                            if (!isQuote)
                            {
                                strInVal = strInVal.Trim();
                            }
                            // Every other name goes through AddValue, so a repeat in any casing
                            // replaces the earlier value and keeps the first spelling of the key.
                            AddValue(inName, strInVal);
                        }
                    }
                    // Records whether any password alias was present, even with an empty value.
                    string passName = GetUsedPropName(_passwordNames);
                    _isPassword = false;
                    if (passName != null)
                    {
                        _isPassword = true;
                    }
                    // The kept text is the input unless SecureConnectionString is true, in which
                    // case the password entry is cut out. The table holds the password either way.
                    _connectString = CreateSecureConnectionString(value);

                }

                else
                {
                    // Clearing leaves numProps, the cached arrays and _isPassword as they were.
                    // Later lookups return null until a string is set or SetValue recreates the
                    // table.
                    _connectString = null;
                    _connProps = null;

                }
            }
        }
        internal bool GetIsPassword()
        {
            return _isPassword;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the default only when no alias is present. A present value is true for "true" in
        /// any casing or for "1", and false for anything else, including an empty string or "yes".
        /// </summary>
        private bool GetBooleanProperty(String properties, bool val)
        {
            string propVal = GetValue(properties);
            if (propVal != null)
            {
                if (propVal.Equals("true", StringComparison.OrdinalIgnoreCase) || propVal.Equals("1", StringComparison.OrdinalIgnoreCase))
                {
                    val = true;
                }
                else
                {
                    val = false;
                }
            }
            return val;
        }
        /// <summary>
        /// Works on the raw text, not the table. It searches lowercase text for the alias that
        /// GetUsedPropName found, cuts from the match through the following ';', and keeps the
        /// rest. For "uid=sa;pwd=abc;db=x" it returns "uid=sa;db=x".
        /// </summary>
        private string CreateSecureConnectionString(string value)
        {
            string connectStr = value;
            if (GetBooleanProperty(_secureConnectionString, false))
            {
                bool done = false;
                String usedPropName = GetUsedPropName(_passwordNames);
                // With no password alias in the table there is nothing to remove, and the loop is
                // skipped.
                if (usedPropName == null)
                {
                    done = true;
                }

                int searchIndex = 0;
                while(!done)
                {
                    int startIdx = value.ToLower().IndexOf(usedPropName.ToLower(), searchIndex);
                    if (startIdx < 0)
                        break;
                    int equalIndex = value.IndexOf('=', startIdx);
                    if (equalIndex < 0)
                        break;
                    int valIndex = equalIndex + 1;
                    while (valIndex < value.Length && Char.IsWhiteSpace(value[valIndex]))
                        ++valIndex;
                    int closeIndex = equalIndex;
                    // A quoted password may hold ';', so the ';' search starts at the closing
                    // quote. With no closing quote, closeIndex becomes the length and IndexOf then
                    // finds nothing.
                    if (valIndex < value.Length && (value[valIndex] == '\'' || value[valIndex] == '"' || value[valIndex] == '{'))
                    {
                        closeIndex = value.IndexOf(value[valIndex] == '{' ? '}' : value[valIndex], valIndex + 1);
                        if (closeIndex < 0)
                            closeIndex = value.Length;
                    }
                    int semiIndex = value.IndexOf(';', closeIndex);

                    string name = value.Substring(startIdx, equalIndex - startIdx);

                    // We may encounter another property name containing the
                    // Password property as a substring such as "pwd2".  In this
                    // case, continue to search through the string until we find
                    // an exact match.
                    if (name.Trim().Equals(usedPropName, StringComparison.OrdinalIgnoreCase))
                    {
                        done = true;
                        // When no ';' follows, IndexOf returned -1, so the cut runs to the end of
                        // the string: for "uid=sa;pwd=abc" the result is "uid=sa;".
                        if (semiIndex < startIdx)
                            semiIndex = value.Length - 1;
                        string pwd = value.Substring(startIdx, semiIndex - startIdx + 1);

                        string newValue = value.Substring(0, startIdx);
                        string newValue1 = value.Substring(semiIndex + 1);
                        connectStr = newValue + newValue1;
                    }
                    else
                    {
                        // Resumes after this '=', so the next match lies beyond the rejected name.
                        searchIndex = equalIndex + 1;
                    }
                }
                    

                
            }
            return connectStr;
        }
        #endregion
        #region Methods

        /// <summary>
        /// Accepts one name or an alias list. With a list, the first alias already present, in any
        /// casing, gets the value. If none is present, the value is added under the last alias, so
        /// SetValue(_passwordNames, v) on a fresh table stores it as "pwd". The table is created on
        /// first use, seeded with ProgName, and numProps is not reset.
        /// </summary>
        internal void SetValue(string origName, string val)
        {
            string name = origName;
            if (_connProps == null)
                CreateConnPropsHashTable();

            int semiIndex = name.IndexOf(';');
            if (semiIndex < 0)
            {
                AddValue(name, val);
            }
            else
            {
                int startIndex = 0;
                while (semiIndex >= 0)
                {
                    string str = name.Substring(startIndex, semiIndex - startIndex);
                    if (Contains(str))
                    {
                        SetValueByName(str, val);
                        return;
                    }
                    startIndex = semiIndex + 1;
                    semiIndex = name.IndexOf(';', startIndex);
                }
                if (semiIndex < 0)
                {
                    // The last alias is not checked inside the loop, but AddValue still replaces
                    // it if it is present.
                    string str = name.Substring(startIndex);
                    AddValue(str, val);
                }
                else
                {
                    throw new AseException(DriverMsgNumber.ERR_INTERNAL_ERROR);
                }
            }
        }

        /// <summary>
        /// Returns the alias as spelled in the list, not as the stored key is spelled, and chooses
        /// by list order rather than by position in the connection string: with both "pwd" and
        /// "Password" set it returns "Password". Null means no alias is present, which is also the
        /// result when the table is null.
        /// </summary>
        internal string GetUsedPropName(string origName)
        {
            string name = origName;
            int semiIndex = name.IndexOf(';');
            if (semiIndex < 0)
            {
                if (Contains(name))
                {
                    return name;
                }
            }
            else
            {
                int startIndex = 0;
                while (semiIndex >= 0)
                {
                    string str = name.Substring(startIndex, semiIndex - startIndex);
                    if (Contains(str))
                    {
                        return (str);
                    }
                    startIndex = semiIndex + 1;
                    semiIndex = name.IndexOf(';', startIndex);
                }
                if (semiIndex < 0)
                {
                    string str = name.Substring(startIndex);
                    if (Contains(str))
                    {
                        return (str);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Null means no alias is present. A present setting may still hold an empty string.
        /// </summary>
        internal string GetValue(string origName)
        {
            string name = GetUsedPropName(origName);
            if (name != null)
            {
                return GetValueByName(name);
            }
            return null;
        }

 		/// <summary>
 		/// Rebuilds text as "name = value ; " for each stored key, ProgName included, in the
 		/// Hashtable's unspecified order and without quoting. It reads the table, so a password
 		/// stays in it even when FullString had it removed. A null table gives an empty string.
 		/// </summary>
 		internal string GetFullStringFromProps()
        {
            string str = "";
            if (_connProps != null)
            {
                string val;
                foreach (string name in _connProps.Keys)
                {
                    str = str + name + " = ";
                    val = (string)_connProps[name];
                    if (val == null)
                    {
                        val = string.Empty;
                    }
                    str = str + val + " ; ";
                }
            }
            return (str);
        }
        /// <summary>
        /// The Hashtable compares keys exactly, so case-insensitive matching needs this linear scan
        /// over the keys. Contains, SetValueByName and GetValueByName all match this way.
        /// </summary>
        private bool Contains(string origName)
        {
            if (_connProps == null)
                return false;
            foreach (string key in _connProps.Keys)
            {
                if (key.Equals(origName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes under the existing key, keeping its first spelling, and does nothing if no key
        /// matches. Returning right after the write means the key enumeration never continues past
        /// a change to the table. It expects a non-null table.
        /// </summary>
        private void SetValueByName(string origName, string val)
        {
            foreach (string key in _connProps.Keys)
            {
                if (key.Equals(origName, StringComparison.OrdinalIgnoreCase))
                {
                    _connProps[key] = val;
                    return;
                }
            }
        }
        /// <summary>
        /// Expects a non-null table. GetValue only calls it after GetUsedPropName has found the
        /// name.
        /// </summary>
        private string GetValueByName(string origName)
        {
            foreach (string key in _connProps.Keys)
            {
                if (key.Equals(origName, StringComparison.OrdinalIgnoreCase))
                {
                    return (string)_connProps[key];
                }
            }
            return null;
        }

        /// <summary>
        /// Settings with a known alias are sent under their protocol name and all other stored
        /// names are passed through unchanged. The result is built once and cached until the connection
        /// string is set again, which resets numProps; other changes to the table are not reflected.
        /// </summary>
        internal void getTdsProperties(out string[] names, out string[] values, out Int32 size)
        {
        	 	// All stored keys start as pass-through candidates, and those consumed by a
        	 	// mapping are removed below. This copy is made on every call, even when the cached
        	 	// arrays are returned, and it needs _connProps to exist.
        	 	ArrayList keys = new ArrayList(_connProps.Keys);
         	 	if(numProps == 0)
         	 	{
          	 	ArrayList nameList = new ArrayList();
          	 	ArrayList valList = new ArrayList();
 	
           	 	ICollection keysCol = _tdsMapping.Keys;
           	 	// For each alias group present, the value of its first alias in list order is sent
           	 	// under the protocol name: for example, a stored "uid" goes out as "UserID". The
           	 	// order follows the Hashtable's enumeration, not the connection string.
           	 	foreach(string key in keysCol)
           	 	{
          		 		string val = GetValue(key);
          		 		if (val != null)
          		 		{
          			 		string usedname = GetUsedPropName(key);
          			 		// ArrayList.Remove compares with Equals and ignores an item that is
          			 		// not in the list.
          			 		keys.Remove(usedname);
  							nameList.Add(_tdsMapping[key]);
  							valList.Add(val);
          		 	}
        	 	}
        		 	// Names with no mapping, such as "pooling", are sent with the spelling they
        		 	// were stored under.
        		 	foreach (string key in keys)
        		 	{
        			 		nameList.Add(key);
      					valList.Add(GetValue(key));
        		 	}
        		 	numProps = nameList.Count;
				_names = new string[numProps];
				_values = new string[numProps];
				for(int i=0; i < numProps; i++)
				{
					_names[i] = (string)nameList[i];
					_values[i] = (string)valList[i];
				}
		}
			// The out arrays are the cached instances themselves, so every caller shares them, and
			// a change made through one is seen by later calls.
			size = numProps;
			names = _names;
			values = _values;
			
       }
		/// <summary>
		/// Keeps one entry per name regardless of casing. An existing key keeps its spelling and
		/// takes the new value; otherwise the name is added as given.
		/// </summary>
		private void AddValue(string name, string value)
        {
            if (Contains(name))
            {
                SetValueByName(name, value);
            }
            else
            {
                _connProps.Add(name, value);
            }            
        }
		
		/// <summary>
		/// ProgName "ADO.NET" is sent to the protocol layer unless the connection string or
		/// SetValue supplies another value.
		/// </summary>
		private void CreateConnPropsHashTable()
		{
			_connProps = new Hashtable();
			_connProps.Add(_progName, "ADO.NET");
		}
        #endregion
    }
}
