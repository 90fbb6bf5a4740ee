/*
 * Wraps a pooled native connection behind the IDbConnection members used by the outer
 * AseConnection, which it keeps and passes as owner to commands, exceptions, the pool and events.
 * Before any instance exists, the static constructor copies bundled native DLLs from embedded
 * resources into a per-bitness temp folder, loads them and checks versions. The ConnectionString
 * setter parses options into fields. Open draws an AseConnectionImpl from AseConnectionPoolManager
 * and retries until it gets a live one. Close closes registered child commands, then returns the
 * implementation to the pool or reports it lost. When tracing is on, traced members report entry
 * and exit through _tracer.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using Sybase.Data.AseClient;
using Sybase.Data.AseClient1;

namespace Sybase.Data.AseClient1
{
    /// <summary>
    /// Depends on the outer connection given to its constructors. The childCommands list is shared
    /// between callers and guarded by a Monitor lock on this instance; _impl is non-null only
    /// between a successful Open and the next Close.
    /// </summary>
    internal sealed class AseConnection : Component, IDbConnection, IDisposable, ICloneable, ITracer
    {
        /// <summary>
        /// Seconds; the default for _timeout and the designer default of ConnectionTimeout. Open
        /// compares elapsed seconds against it while retrying dead pooled connections.
        /// </summary>
        internal const int DefaultTimeout = 15;
        /// <summary>
        /// Set once by the constructor and never replaced; it is the connection passed to commands,
        /// exceptions, the pool, trace events and the schema-connection check in Dispose.
        /// </summary>
        private Sybase.Data.AseClient.AseConnection _thisConnection;
        /// <summary>
        /// Starts as Closed. Open sets it to Open and Close sets it to Closed; the ConnectionString
        /// setter refuses changes only while it is Open.
        /// </summary>
        internal ConnectionState _state;
        /// <summary>
        /// Seconds, read from the lifetime option; stays 0 when absent or unparsable, and 0 turns
        /// off the expiry check in Close.
        /// </summary>
        private int _lifetime;
        /// <summary>
        /// Recorded in Open only when _lifetime is positive; Close uses it for both the age check
        /// and the comparison with the pool's CloseTime.
        /// </summary>
        private DateTime _startTime;
        /// <summary>
        /// Written only by IsCaseSensitive, which recomputes it on every call.
        /// </summary>
        private bool _caseSensitive;
        /// <summary>
        /// 0 until the first Open. After that it holds the server's sort order id, or -1 / -2 when
        /// the lookup query failed.
        /// </summary>
        private int _sortOrder;
        /// <summary>
        /// Rises by one on each real open and wraps back to 1 at long.MaxValue; Open copies the
        /// result into _connCount.
        /// </summary>
        private long _pConnCount;
        /// <summary>
        /// Seeded from the connection string; refreshed from the implementation whenever Database
        /// is read while open.
        /// </summary>
        internal string _database;
        /// <summary>
        /// Set as the last step of Dispose; most public members then throw ObjectDisposedException.
        /// </summary>
        internal bool _disposed;
        /// <summary>
        /// Guards re-entry, so a trace handler that itself touches traced members does not raise a
        /// nested trace event.
        /// </summary>
        internal bool _inTrace;
        /// <summary>
        /// Read from the connection string by the setter; default false.
        /// </summary>
        internal bool _isCmdDisposeOpt;
        /// <summary>
        /// When true, Open pings every reused pooled connection, not only those whose handle is
        /// zero.
        /// </summary>
        internal bool _pingServer;
        /// <summary>
        /// Read from the connection string; defaults to true when the option is absent.
        /// </summary>
        internal bool _enlist;
        /// <summary>
        /// Pooled implementation in use; null while closed and set back to null by Close after it
        /// goes back to the pool or is reported lost.
        /// </summary>
        internal Sybase.Data.AseClient.AseConnectionImpl _impl;
        /// <summary>
        /// Null unless EnableTracing ran with tracing turned on; every traced member checks it for
        /// null before raising events.
        /// </summary>
        internal ITracer _tracer;
        /// <summary>
        /// Ensures the handlers in EnableTracing are subscribed at most once per instance, even
        /// though EnableTracing can run more than once.
        /// </summary>
        private bool _traceAdded;
        private bool _enableTracing;
        /// <summary>
        /// Read from the connection string by the setter; default false.
        /// </summary>
        internal bool _validateNumOfParams;
        /// <summary>
        /// Created lazily by GetSchemaConnection and may be the same object as _thisConnection,
        /// which Dispose checks before disposing it.
        /// </summary>
        private Sybase.Data.AseClient.AseConnection _schemaConnection;
        /// <summary>
        /// Read from the connection string by the setter; default false.
        /// </summary>
        internal bool _useAseDecimal;

        /// <summary>
        /// Win32 loader; SaveAndLoadLibrary passes it the full path of the cached copy, and it
        /// returns IntPtr.Zero on failure.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        #region " Trace additions "

        // this is a method that either create or remove the trace depending 
        // if this connection is enabled for trace or not. 
        internal void EnableTracing()
        {
            // _enableTracing comes only from the connection string, so the first constructor,
            // which runs before any string is set, always takes this branch and leaves _tracer
            // null.
            if (_enableTracing == false)
            {
                _tracer = null;
                return;
            }

            // A fresh Tracer around the outer connection is built on each call that finds tracing
            // enabled.
            _tracer = new Tracer(_thisConnection);
            // Without this flag, a second call would add the same handlers again and every trace
            // event would be delivered twice.
            if (!_traceAdded)
            {
                // by default, we just route these to ourselves.
                // if an application wants to do something fancy, they can subscribe
                // or unsubscribe from these events.
                TraceEnter += new TraceEnterEventHandler(_thisConnection.oldConnection_TraceEnter);
                TraceExit += new TraceExitEventHandler(_thisConnection.oldConnection_TraceExit);
                _traceAdded = true;
            }
        }

        // these are used by the underlying managed resources to raise the real events 
        internal void oldConnection_TraceEnter(AseConnection connection, object source, String method, Object[] parameters)
        {
            // we don't have to worry about null connection 
            // because the tracer will not be hooked up to this one if no trace available.
            _tracer.OnTraceEnterEvent(source, method, parameters);
        }

        internal void oldConnection_TraceExit(AseConnection connection, object source, String method, Object returnValue)
        {
            // we don't have to worry about null connection 
            // because the tracer will not be hooked up to this one if no trace available.
            _tracer.OnTraceExitEvent(source, method, returnValue);
        }
        # endregion

        // If there is anything wrong with loading the dlls required by the managed wrapper
        // then throw an appropriate exception.
        static AseConnection()
        {
            // Must run before CheckVersion, which calls into the native driver DLL that this step
            // loads. An exception here fails the type initializer, so the class cannot be used for
            // the rest of the process.
            LoadLibraries();
            // If there is any difference in the version of managed and unmanaged wrapper then throw
            // a Version mismatch exception.
            CheckVersion();
        }

        /// <summary>
        /// Commands added by RegisterCommand. Close closes each of them but keeps them listed;
        /// KillChildren disposes and removes them. All access happens under a lock on this
        /// instance.
        /// </summary>
        private ArrayList childCommands = new ArrayList();

        private int _timeout = DefaultTimeout;
        /// <summary>
        /// -1 while closed; set from _pConnCount by Open. _CreateCommand stamps the current value
        /// onto each new command.
        /// </summary>
        internal long _connCount = -1;
        /// <summary>
        /// Empty properties whose FullString stays null until ConnectionString is set; Open refuses
        /// to connect while it is null.
        /// </summary>
        internal ConnectionProperties _connectionString = new ConnectionProperties();
        /// <summary>
        /// Handed to the implementation on each Open so it gathers statistics into this object.
        /// </summary>
        internal DriverStatistics _statObj = new DriverStatistics();

        /// <summary>
        /// When true, Dispose disposes and removes every remaining child command.
        /// </summary>
        internal bool _cleanPooledConnections = true;

        /// <summary>
        /// Default true; the setter overrides it only when the connection string names the option.
        /// </summary>
        private bool _namedParameters = true;

        /// <summary>
        /// Tracing cannot be on yet because its flag comes from the connection string, so this
        /// EnableTracing call only clears _tracer.
        /// </summary>
        public AseConnection(Sybase.Data.AseClient.AseConnection realConnection)
            : base()
        {
            _thisConnection = realConnection;
            EnableTracing();
        }

        /// <summary>
        /// Sets the string first so _enableTracing is parsed, then runs EnableTracing again to
        /// build the tracer if requested.
        /// </summary>
        public AseConnection(Sybase.Data.AseClient.AseConnection realConnection, string connectionString)
            : this(realConnection)
        {
            ConnectionString = connectionString;
            EnableTracing();
        }

        /// <summary>
        /// Cloning is always refused with NotSupportedException.
        /// </summary>
        public object Clone()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Does nothing; Dispose(true) and Close(true) both suppress it.
        /// </summary>
        ~AseConnection()
        {
        }

        internal Sybase.Data.AseClient.AseConnection ThisConnection
        {
            get { return _thisConnection; }
        }

        /// <summary>
        /// Returns this instance itself.
        /// </summary>
        internal AseConnection OldConnection
        {
            get { return this; }
        }

        internal AseConnectionImpl ImplConnection
        {
            get { return _impl; }
        }

        /// <summary>
        /// The schema connection is disposed first, unless it is the outer connection itself, which
        /// would otherwise be disposed from inside its own inner object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_schemaConnection != null && !ReferenceEquals(_schemaConnection, _thisConnection))
            {
                _schemaConnection.Dispose();
                _schemaConnection = null;
            }

            // Passing disposing on means that on the finalizer path (false) Close reports the
            // implementation lost instead of returning it to the pool.
            if (_state != ConnectionState.Closed)
            {
                Close(disposing);
            }

            if (disposing)
            {
                // Child commands are disposed only when disposing is true and the
                // clean-pooled-connections option is on (the default).
                if (_cleanPooledConnections)
                {
                    KillChildren(true);
                }

                GC.SuppressFinalize(this);
            }

            base.Dispose(disposing);
            // Set last, so the Close call above still runs its normal state checks and events.
            _disposed = true;
        }

        /// <summary>
        /// Holds the lock for the whole drain. Monitor locks are re-entrant, so a call back into
        /// RegisterCommand or UnregisterCommand on the same thread during a command's Dispose does
        /// not block.
        /// </summary>
        internal void KillChildren(bool disposing)
        {
            Sybase.Data.AseClient.AseCommand childcommand;
            bool __lockTaken = false;
            AseConnection __lockObj = null;
            try
            {
                System.Threading.Monitor.Enter(__lockObj = this, ref __lockTaken);

                while (childCommands.Count > 0)
                {
                    // Always takes the head element. Removing it makes the list one shorter per
                    // pass, so the loop ends when the list is empty.
                    childcommand = (Sybase.Data.AseClient.AseCommand)childCommands[0];

                    if (disposing)
                    {
                        // A null entry is removed without being disposed.
                        if (childcommand != null)
                        {
                            childcommand.Dispose();
                        }

                        childCommands.Remove(childcommand);
                    }
                }
            }
            finally
            {
                if (__lockTaken)
                    System.Threading.Monitor.Exit(__lockObj);
            }
        }

        /// <summary>
        /// Full four-part version of the executing assembly, for example "4.157.1000.0";
        /// CheckVersion compares its first three parts with the native driver's version.
        /// </summary>
        public static string DriverVersion
        {
            get
            {
                var runningAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                var n = runningAssembly.GetName();
                return n.Version.ToString();
            }
        }

        /// <summary>
        /// Default true; the ConnectionString setter replaces the value only when the
        /// named-parameters option is present.
        /// </summary>
        public bool NamedParameters
        {
            get
            {
                if (_tracer != null)
                {
                    _tracer.OnTraceEnterEvent(this, "Get: NamedParameters", null);
                    _tracer.OnTraceExitEvent(this, "Get: NamedParameters", _namedParameters);
                }

                return _namedParameters;
            }
            set
            {
                if (_tracer != null)
                {
                    _tracer.OnTraceEnterEvent(this, "Set: NamedParameters", value);
                }

                _namedParameters = value;
                if (_tracer != null)
                {
                    _tracer.OnTraceExitEvent(this, "Set: NamedParameters", null);
                }
            }
        }

        // This api registers the or rather enters the name of the managed xa wrapper dll - sybdrvxado20.dll in the windows registry.
        public static void Register(string sybdrv)
        {
            // Opens the key for writing; when the key does not exist the method returns without
            // writing anything.
            Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.LocalMachine;
            rk = rk.OpenSubKey(@"SOFTWARE\Microsoft\MSDTC\XADLL", true);
            if (rk == null)
                return;

            try
            {
                // The value name is the DLL name and the data is its full path in the executable's
                // folder. For example, an executable in C:\App with sybdrv "x.dll" stores
                // C:\App\x.dll.
                string strPath = System.Windows.Forms.Application.ExecutablePath;
                int intPosition = strPath.LastIndexOf(@"\");
                if (intPosition != -1)
                {
                    string strDir = strPath.Substring(0, intPosition);
                    string strNewpath = strDir + @"\" + sybdrv;
                    rk.SetValue(sybdrv, strNewpath);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The key is closed in finally, so it is released even when the write throws and
                // the error is swallowed.
                rk.Close();
            }
        }

        private static void CheckVersion()
        {
            // Call the unmanaged wrapper to get its version.
            System.Text.StringBuilder unmanagedVersion = new System.Text.StringBuilder(50);
            // The native driver writes its version text into the builder, up to its capacity of 50
            // characters.
            Unmanaged.AseGetDriverVersion(unmanagedVersion,
                                                       unmanagedVersion.Capacity);

            // Get the version of this managed wrapper.
            string managedVersion = DriverVersion;

            // A managed 4.x assembly is compared as 2.x, so "4.157.1000.0" becomes "2.157.1000.0"
            // before splitting.
            if (managedVersion.StartsWith("4."))
                managedVersion = "2" + managedVersion.Substring(1);

            // Split the managed and the unmanaged version into major, minor and build numbers.
            string[] strVersionParts = managedVersion.Split('.');
            string[] strActualVersionParts = unmanagedVersion.ToString().Split('.');
            int intManagedRevNumber, intActualRevNumber;
            // Major and minor parts are compared as strings and must match exactly, so "157" and
            // "0157" count as different.
            if (strVersionParts[0].CompareTo(strActualVersionParts[0]) != 0)
            {
                throw new AseException("Major Version Mismatch - sybdrvado20.dll. Expecting major version '" + strVersionParts[0] +
                                                "'. Loaded version " + strActualVersionParts[0] + ".");
            }

            if (strVersionParts[1].CompareTo(strActualVersionParts[1]) != 0)
            {
                throw new AseException("Minor Version Mismatch - sybdrvado20.dll. Expecting minor version '" + strVersionParts[1] +
                                                "'. Loaded version " + strActualVersionParts[1] + ".");
            }

            // The build part is compared numerically, and the native build may be newer but not
            // older. With managed 2.157.1000, native 2.157.1100 passes and 2.157.999 throws. A
            // non-numeric part throws FormatException, a version with fewer than three parts
            // throws IndexOutOfRangeException, and the managed fourth part is never compared.
            intManagedRevNumber = int.Parse(strVersionParts[2]);
            intActualRevNumber = int.Parse(strActualVersionParts[2]);
            if (intActualRevNumber < intManagedRevNumber)
            {
                throw new AseException("Build number Mismatch - sybdrvado20.dll. Expecting build number greater than or equal to '" + strVersionParts[2] +
                                                "'. Loaded build number " + strActualVersionParts[2] + ".");
            }
        }

        private static void LoadLibraries()
        {
            // 32 in a 32-bit process and 64 in a 64-bit one; it selects both the cache folder and
            // which embedded resource set is read.
            var pointerBits = IntPtr.Size * 8;

            var assemblyName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            var temp_dir_name = System.IO.Path.GetTempPath();
            // Gives one folder per bitness and assembly version, such as Name.64bits.1.2.3.4 under
            // the temp path, so different builds never share or overwrite each other's cached
            // files.
            var cache_dir_name = System.IO.Path.Combine(temp_dir_name, assemblyName + "." + pointerBits.ToString() + "bits." + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            var ruleModified = false;
            // Access rules are added only when this call creates the folder; a folder that already
            // exists keeps whatever rules it has.
            if (!System.IO.Directory.Exists(cache_dir_name))
            {
                System.IO.Directory.CreateDirectory(cache_dir_name);
                var security = System.IO.Directory.GetAccessControl(cache_dir_name);

                // Gives the built-in Administrators group full control, inherited by the files and
                // subfolders created later.
                var administratorsSid = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinAdministratorsSid, null);
                var new_rule = new System.Security.AccessControl.FileSystemAccessRule(administratorsSid,
                     System.Security.AccessControl.FileSystemRights.FullControl,
                     System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                     System.Security.AccessControl.PropagationFlags.None,
                     System.Security.AccessControl.AccessControlType.Allow);
                security.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Add, new_rule, out ruleModified);
                System.IO.Directory.SetAccessControl(cache_dir_name, security);

                // added access for iis
                try
                {
                    // Adds read-and-execute for the IIS_IUSRS group. Translating the account name
                    // fails where that group does not exist, and that failure is ignored because
                    // the administrators rule is already saved.
                    var iis_user = new System.Security.Principal.NTAccount("IIS_IUSRS");
                    var iis_user_id = (System.Security.Principal.SecurityIdentifier)iis_user.Translate(typeof(System.Security.Principal.SecurityIdentifier));
                    var iis_rule = new System.Security.AccessControl.FileSystemAccessRule(iis_user_id,
                         System.Security.AccessControl.FileSystemRights.ReadAndExecute,
                         System.Security.AccessControl.InheritanceFlags.ContainerInherit | System.Security.AccessControl.InheritanceFlags.ObjectInherit,
                         System.Security.AccessControl.PropagationFlags.None,
                         System.Security.AccessControl.AccessControlType.Allow);
                    security.ModifyAccessRule(System.Security.AccessControl.AccessControlModification.Add, iis_rule, out ruleModified);
                    System.IO.Directory.SetAccessControl(cache_dir_name, security);
                }
                catch (Exception)
                {
                }
            }

            // Order matters: each DLL loaded here is loaded by its full path before the next, with
            // the driver DLL last. The three SaveResource entries are only written to the folder;
            // they are neither verified nor loaded.
            SaveAndLoadLibrary(cache_dir_name, "msvcr110.dll", pointerBits);
            SaveAndLoadLibrary(cache_dir_name, "msvcp110.dll", pointerBits);
            SaveResource(cache_dir_name, "slcryptokernel.dll", pointerBits);
            SaveResource(cache_dir_name, "slcryptokernel.dll.sha256", pointerBits);
            SaveResource(cache_dir_name, "sapssfs.dll", pointerBits);
            SaveAndLoadLibrary(cache_dir_name, "sapcrypto.dll", pointerBits);
            SaveAndLoadLibrary(cache_dir_name, "sybdrvado20.dll", pointerBits);
        }

        private static byte[] ReadResource(string resource_name, int bits)
        {
            // The resource name is built from the bitness and file name, for example
            // "Sybase.Data.AseClient.Resources._64bits." followed by the DLL name. The method
            // returns null when no such resource is embedded.
            var name = "Sybase.Data.AseClient.Resources._" + bits.ToString() + "bits." + resource_name;
            using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                if (stream == null)
                    return null;
                using (var buffer = new System.IO.MemoryStream())
                {
                    var data = new byte[4096];
                    while (true)
                    {
                        // Copies 4096-byte chunks until Read returns 0; a 10000-byte resource
                        // takes three chunks (4096, 4096, 1808).
                        var n = stream.Read(data, 0, 4096);
                        if (n < 1) { break; }
                        buffer.Write(data, 0, n);
                    }
                    return buffer.ToArray();
                }
            }
        }

        private static bool ContentEquals(System.IO.Stream file, byte[] content)
        {
            // A length mismatch returns false at once, without reading. Otherwise the file is
            // rewound, because a caller may already have moved its position.
            if (file.Length != content.Length)
                return false;
            file.Position = 0;
            var data = new byte[4096];
            int offset = 0;
            while (offset < content.Length)
            {
                // A short read before the expected length is reached counts as a mismatch. A
                // 5000-byte file is compared as 4096 bytes and then 904.
                var n = file.Read(data, 0, data.Length);
                if (n < 1)
                    return false;
                for (int i = 0; i < n; i++)
                {
                    if (offset + i >= content.Length || data[i] != content[offset + i])
                        return false;
                }
                offset += n;
            }
            return true;
        }

        private static void SaveResource(string directory_name, string resource_name, int bits)
        {
            // A missing resource means nothing is written. Any exception (locked file, denied
            // access) is swallowed, so a bad or stale file is caught later by SaveAndLoadLibrary's
            // comparison rather than here.
            var full_name = System.IO.Path.Combine(directory_name, resource_name);
            var content = ReadResource(resource_name, bits);
            if (content == null)
                return;
            try
            {
                if (System.IO.File.Exists(full_name))
                {
                    // The existing copy is opened with ReadWrite and Delete sharing so the
                    // comparison can still run while another process has it open. An identical
                    // file is left untouched and not rewritten.
                    using (var existing = new System.IO.FileStream(full_name, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite | System.IO.FileShare.Delete))
                    {
                        if (ContentEquals(existing, content))
                            return;
                    }
                }
                System.IO.File.WriteAllBytes(full_name, content);
            }
            catch { }
        }

        /// <summary>
        /// Loads only a file whose bytes equal the embedded resource. A missing resource, a file
        /// that cannot be opened, a content mismatch or a failed LoadLibrary each throw
        /// AseException naming the path.
        /// </summary>
        private static void SaveAndLoadLibrary(string directory_name, string dll_name, int bits)
        {
            SaveResource(directory_name, dll_name, bits);
            var full_name = System.IO.Path.Combine(directory_name, dll_name);
            var content = ReadResource(dll_name, bits);
            System.IO.FileStream file;
            try
            {
                // FileShare.Read lets other readers in but blocks any new writer while this handle
                // is open.
                file = new System.IO.FileStream(full_name, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            }
            catch (System.IO.IOException)
            {
                throw new AseException("Could not load " + full_name);
            }
            catch (UnauthorizedAccessException)
            {
                throw new AseException("Could not load " + full_name);
            }
            // The handle stays open through LoadLibrary, so the verified bytes cannot be rewritten
            // between the check and the load.
            using (file)
            {
                if (content == null || !ContentEquals(file, content))
                    throw new AseException("Could not load " + full_name);
                var h = LoadLibrary(full_name);
                if (h == IntPtr.Zero)
                    throw new AseException("Could not load " + full_name);
            }
        }

        /// <summary>
        /// Takes the same lock as Close and KillChildren, so adding a command cannot overlap their
        /// walk over the list.
        /// </summary>
        internal void RegisterCommand(Sybase.Data.AseClient.AseCommand command)
        {
            bool __lockTaken = false;
            AseConnection __lockObj = null;
            try
            {
                System.Threading.Monitor.Enter(__lockObj = this, ref __lockTaken);

                childCommands.Add(command);
            }
            finally
            {
                if (__lockTaken)
                    System.Threading.Monitor.Exit(__lockObj);
            }
        }

        /// <summary>
        /// Removing a command that is not in the list does nothing.
        /// </summary>
        internal void UnregisterCommand(Sybase.Data.AseClient.AseCommand command)
        {
            bool __lockTaken = false;
            AseConnection __lockObj = null;
            try
            {
                System.Threading.Monitor.Enter(__lockObj = this, ref __lockTaken);

                childCommands.Remove(command);
            }
            finally
            {
                if (__lockTaken)
                    System.Threading.Monitor.Exit(__lockObj);
            }
        }

        internal IntPtr ConnectionHandle
        {
            get
            {
                // IntPtr.Zero while closed; otherwise it is the handle held by the pooled
                // implementation.
                return (_impl == null) ? IntPtr.Zero : _impl._connectionHandle;
            }
        }

        internal string Language
        {
            get
            {
                // A null or empty language option falls back to the current culture.
                string language = null;
                if (_connectionString != null)
                {
                    language = _connectionString.GetValue(ConnectionProperties._languageNames);
                }

                if (language == null || language.Length == 0)
                {
                    language = GetDefaultLanguage();
                }
                return language;
            }
        }

        /// <summary>
        /// Takes the current culture's English name up to its first space, in lower case. "English
        /// (United States)" gives "english"; a name with no space is lowercased whole.
        /// </summary>
        internal static string GetDefaultLanguage()
        {
            // current locale's name
            string curCulture = System.Globalization.CultureInfo.CurrentCulture.EnglishName;
            int i = curCulture.IndexOf(' ');
            if (i > -1)
            {
                curCulture = curCulture.Substring(0, i);
            }

            return curCulture.ToLower();
        }

        [System.ComponentModel.CategoryAttribute("Data")]
        [System.ComponentModel.EditorAttribute(typeof(ConnectionStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string ConnectionString
        {
            get
            {
                if (_tracer != null)
                {
                    _tracer.OnTraceEnterEvent(this, "Get: ConnectionString", null);
                }

                // Null until a connection string has been set.
                string ret = _connectionString.FullString;

                if (_tracer != null)
                {
                    _tracer.OnTraceExitEvent(this, "Get: ConnectionString", ret);
                }

                return ret;
            }
            set
            {
                if (_tracer != null)
                {
                    _tracer.OnTraceEnterEvent(this, "Set: ConnectionString", value);
                }

                // The connection string should not be set if the connection is open.
                if (_state == ConnectionState.Open)
                {
                    // Only the Open state is rejected; a connection in any other state accepts a
                    // new string.
                    throw new AseException(DriverMsgNumber.ERR_ALREADY_CONNECTED, this.ThisConnection);
                }

                // Set the connection string, on properties of its own: a pool made for the former
                // string keeps the properties it was made with.
                _connectionString = new ConnectionProperties();
                // With a null value, the new properties hold no string, so Open will refuse to
                // connect, and every field parsed below keeps its earlier value.
                _connectionString.FullString = value;

                // Check if the new connPropString is used to set an empty string for the connection string - "".
                if (value != null)
                {
                    // Set the database if the new connectionstring sets the connection to a particular database.
                    _database = _connectionString.GetValue(ConnectionProperties._databaseNames);

                    // Set the driver timeout for the connection.
                    string strtimeout = _connectionString.GetValue(ConnectionProperties._timeoutNames);

                    if (strtimeout != null)
                    {
                        // Parsed with the current culture; a non-numeric value throws
                        // FormatException after _database has already been updated, leaving the
                        // remaining options unparsed.
                        _timeout = int.Parse(strtimeout, System.Globalization.NumberFormatInfo.CurrentInfo);
                    }
                    else
                    {
                        // With no timeout option, the current _timeout (15 unless an earlier
                        // string changed it) is written into the properties, so the stored string
                        // always carries a timeout.
                        _connectionString.SetValue(ConnectionProperties._timeoutNames, _timeout.ToString(System.Globalization.NumberFormatInfo.CurrentInfo));
                    }

                    string named_params = _connectionString.GetValue(ConnectionProperties._namedParametersNames);
                    if (named_params != null)
                    {
                        // bool.Parse accepts only "true" or "false" in any case, so "1" throws
                        // here even though GetBooleanProperty would accept it.
                        _namedParameters = bool.Parse(named_params);
                    }

                    // Lifetime.
                    string lifetime = _connectionString.GetValue(ConnectionProperties._lifetime);
                    if (lifetime != null)
                    {
                        try
                        {
                            // A non-numeric lifetime becomes 0, which turns off the expiry check
                            // in Close.
                            _lifetime = int.Parse(lifetime);
                        }
                        catch
                        {
                            // Issue: Should not throw an exception.
                            _lifetime = 0;
                        }
                    }

                    // Issue: This will be used in the execute method of AseCommand to find if the call to 
                    // disposed the command can be no-op or not.
                    _isCmdDisposeOpt = GetBooleanProperty(ConnectionProperties._asecommandDisposeOptional, false);

                    _pingServer = GetBooleanProperty(ConnectionProperties._pingServerNames, false);

                    // Enlisting and cleaning pooled connections default to true; the other boolean
                    // options below default to false.
                    _enlist = GetBooleanProperty(ConnectionProperties._enlist, true);

                    _enableTracing = GetBooleanProperty(ConnectionProperties._enableTracing, false);

                    _cleanPooledConnections = GetBooleanProperty(ConnectionProperties._cleanPooledConnections, true);
                    _validateNumOfParams = GetBooleanProperty(ConnectionProperties._validateNumOfParams, false);

                    _useAseDecimal = GetBooleanProperty(ConnectionProperties._useAseDecimal, false);
                }

                if (_tracer != null)
                {
                    _tracer.OnTraceExitEvent(this, "Set: ConnectionString", null);
                }
            }
        }

        /// <summary>
        /// An option present with "true" in any case, or with "1", gives true. Any other present
        /// value, such as "yes" or "0", gives false. An absent option returns the default passed
        /// in.
        /// </summary>
        private bool GetBooleanProperty(string properties, bool val)
        {
            string value = _connectionString.GetValue(properties);
            if (value != null)
            {
                if (value.ToLower(System.Globalization.CultureInfo.CurrentCulture).CompareTo("true") == 0 || value == "1")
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
        #region Implementation of IDbConnection

        [System.ComponentModel.DefaultValueAttribute(DefaultTimeout)]
        public int ConnectionTimeout
        {
            get
            {
                if (_tracer != null)
                {
                    _tracer.OnTraceEnterEvent(this, "Get: ConnectionTimeout", null);
                }

                // The value comes from the connection string or DefaultTimeout; it is readable at
                // any state except after Dispose.
                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                if (_tracer != null)
                {
                    _tracer.OnTraceExitEvent(this, "Get: ConnectionTimeout", _timeout);
                }

                return _timeout;
            }
        }

        public string Database
        {
            get
            {
                if (_tracer != null)
                {
                    _tracer.OnTraceEnterEvent(this, "Get: Database", null);
                }

                if (_disposed)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                // While open, the current database is re-read from the implementation, so
                // ChangeDatabase calls are reflected. While closed, the last known value is
                // returned.
                if (null != _impl)
                {
                    _database = _impl.GetDatabase();
                }

                if (_tracer != null)
                {
                    _tracer.OnTraceExitEvent(this, "Get: Database", _database);
                }

                return _database;
            }
        }

        [System.ComponentModel.BrowsableAttribute(false)]
        public ConnectionState State
        {
            get
            {
                if (_tracer != null)
                {
                    _tracer.OnTraceEnterEvent(this, "Get: State", null);
                    _tracer.OnTraceExitEvent(this, "Get: State", _state);
                }

                // Only Open or Closed is ever assigned in this class.
                return _state;
            }
        }

        public void ChangeDatabase(string database)
        {
            if (_tracer != null)
            {
                _tracer.OnTraceEnterEvent(this, "ChangeDatabase", database);
            }

            // According to MicroSoft's guidelines (MSDN), when a method is called and the object it operates
            // on is disposed, then that should be 
            // indicated by an ObjectDisposedException.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // Needs an open connection because the call goes through _impl, which is null while
            // closed.
            if (_state != ConnectionState.Open)
            {
                throw new AseException(DriverMsgNumber.ERR_NOT_CONNECTED, this.ThisConnection);
            }

            _impl.ChangeDatabase(database);

            if (_tracer != null)
            {
                _tracer.OnTraceExitEvent(this, "ChangeDatabase", null);
            }
        }

        public void EnlistDistributedTransaction(System.EnterpriseServices.ITransaction transaction)
        {
            if (_tracer != null)
            {
                _tracer.OnTraceEnterEvent(this, "EnlistDistributedTransaction", null);
            }

            // According to MicroSoft's guidelines (MSDN), when a method is called and the object it operates
            // on is disposed, then that should be 
            // indicated by an ObjectDisposedException.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            if (_state != ConnectionState.Open)
            {
                throw new AseException(DriverMsgNumber.ERR_NOT_CONNECTED, this.ThisConnection);
            }

            // Enlistment is handed to the pooled implementation; the same disposed and open checks
            // apply as for ChangeDatabase.
            _impl.EnlistDistributedTransaction(transaction);

            if (_tracer != null)
            {
                _tracer.OnTraceExitEvent(this, "EnlistDistributedTransaction", null);
            }
        }

        public void Open()
        {
            if (_tracer != null)
            {
                _tracer.OnTraceEnterEvent(this, "Open", null);
            }

            // Timing starts before any check, and AddExeTime at the end records it even when the
            // connection was already open.
            _statObj.SetStartExeTime();

            // According to MicroSoft's guidelines (MSDN), when a method is called and the object it 
            // operates on is disposed, then that should be
            // indicated by an ObjectDisposedException.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            // Calling Open on an open connection only records statistics and trace events; no pool
            // call and no StateChange.
            if (_state != ConnectionState.Open)
            {
                // Check if the connection string is set.
                if (_connectionString.FullString == null)
                {
                    // This has to be done because connectionproperties is always set to empty
                    // and here we are checking if the connectionstring has been set or not.
                    throw new AseException(DriverMsgNumber.ERR_CONNECTION_PROP, this.ThisConnection);
                }

                CheckPermissions();

                // Captured for the StateChange event raised once the open succeeds.
                ConnectionState originalState = _state;

                // We have to call this loop as the ConnectionPoolManager may return null in one of its
                // method and in that case we are supposed to get 
                // the implementation connection again.
                int iCount = 0;
                // Start of the retry window measured against ConnectionTimeout.
                DateTime current = DateTime.Now;
                // Each pass takes an implementation from the pool. Only one that was already
                // pooled (bFound) is checked, and only when PingServer is on or its handle is
                // zero; a dead one is disposed and the loop tries again. With a 15-second timeout,
                // a dead-connection pass that ends more than 15 seconds after the start throws
                // ERR_CONNECT_FAILED, as does the 101st failed pass.
                while (_impl == null)
                {
                    iCount++;
                    bool bFound = false;

                    // Check if connection for this set of parameters is in the pool. 
                    bFound = AseConnectionPoolManager.PoolContains(_connectionString);

                    try
                    {
                        // Get a connection from the pool.
                        _impl = AseConnectionPoolManager.GetConnection(_connectionString, this.ThisConnection);
                    }
                    catch (Exception ex)
                    {
                        _impl = null;
                        // A failure from the pool leaves _impl null and the state unchanged before
                        // the exception propagates.
                        throw ex;
                    }

                    // Set before the ping because IsAlive runs a command through this same
                    // connection.
                    _state = ConnectionState.Open;

                    if (bFound && (_pingServer || _impl.ConnectionHandle == System.IntPtr.Zero))
                    {
                        // Just ping the server to see if it is alive.
                        if (!IsAlive)
                        {
                            // If this is not the case, then again retrieve a connection from the pool.
                            _state = ConnectionState.Closed;
                            try
                            {
                                _impl.Dispose();
                            }
                            catch (NullReferenceException)
                            {
                                // This is for safety if ConnectionPoolManager cleared the connection and _impl is null. 
                            }

                            // Clearing _impl makes the while condition true again so the next pass
                            // draws another implementation.
                            _impl = null;

                            // Check whether following has reached 100 or not that shows that connection has been tried 100 times that is OK.
                            if (iCount > 100)
                            {
                                throw new AseException(DriverMsgNumber.ERR_CONNECT_FAILED, this.ThisConnection);
                            }

                            // Check to see if the current time and open time has crossed the connectiontimeout period (which defaults to 15 seconds).
                            if ((DateTime.Now - current).TotalSeconds > this.ConnectionTimeout)
                            {
                                throw new AseException(DriverMsgNumber.ERR_CONNECT_FAILED, this.ThisConnection);
                            }

                            // This is also done for safety in cases we are supposed to retrieve connection again,
                            // so that the current connection is garbage collected.
                            GC.Collect();
                        }
                    }
                }

                // Reached only with a live or freshly created implementation in _impl.
                _state = ConnectionState.Open;

                // To enable collection of TDS statistics
                _impl._statObj = _statObj;

                if (_statObj.GetStatisticsStatus())
                {
                    _statObj.EnableTdsStatStatus(this.ConnectionHandle);
                }

                // Set the _caseSensitive variable according to the sortorder variable.
                SetCaseSensitive();

                // The start time is recorded only when a lifetime is configured; Close reads it
                // only in that case too.
                if (_lifetime > 0)
                {
                    _startTime = DateTime.Now;
                }

                // Wrapping to 1 keeps the count positive, so it can never collide with the -1 that
                // marks a closed connection.
                if (_pConnCount >= long.MaxValue)
                {
                    _pConnCount = 1;
                }
                else
                {
                    _pConnCount++;
                }

                _connCount = _pConnCount;

                // Raised only on a real transition, since an already open connection skips this
                // block.
                OnStateChange(originalState, _state);
            }

            // Add execution time to last num of commands.
            _statObj.AddExeTime();

            if (_tracer != null)
            {
                _tracer.OnTraceExitEvent(this, "Open", null);
            }
        }

        /// <summary>
        /// Returns the server's default sort order id from sysconfigures. -1 means an AseException
        /// and -2 any other failure, including a null or non-int result that fails the cast to int.
        /// </summary>
        private int GetSortOrder()
        {
            int retSortOrder = 50;

            string cmdString = "select value from master.dbo.sysconfigures where name like 'default sortorder id'";

            using (Sybase.Data.AseClient.AseCommand command = new Sybase.Data.AseClient.AseCommand(cmdString, ThisConnection))
            {
                try
                {
                    // a message will popup that collation sequence has changed which we will get rid of
                    retSortOrder = (int)(command.ExecuteScalar());
                }
                catch (AseException e1)
                {
                    string temp = e1.Message;
                    retSortOrder = -1;
                }
                catch (Exception e2)
                {
                    string temp = e2.Message;
                    retSortOrder = -2;
                }
            }

            return retSortOrder;
        }

        /// <summary>
        /// Nothing in this class calls it with _impl null. The lookup result, even a failure value
        /// of -1 or -2, is cached on the pooled implementation, and 0 means nothing is cached yet.
        /// </summary>
        private void SetCaseSensitive()
        {
            if (null == _impl)
            {
                _sortOrder = GetSortOrder();
                return;
            }

            // The sort order is looked up from the server whenever the pooled implementation
            // has none cached. The result is then stored on the
            // implementation so reuse from the pool skips the query.
            if (_impl.SortOrder == 0)
            {
                _sortOrder = GetSortOrder();
                _impl.SortOrder = _sortOrder;
            }
            else
                _sortOrder = _impl.SortOrder;
        }

        /// <summary>
        /// Recomputed on every call from _sortOrder. It returns false only for the listed ids; any
        /// other value, including 0 before the first Open and the -1 / -2 failure values, gives
        /// true.
        /// </summary>
        public bool IsCaseSensitive()
        {
            _caseSensitive = !((_sortOrder is 39) ||
                     (_sortOrder is 42) ||
                     (_sortOrder is 44) ||
                     (_sortOrder is 46) ||
                     (_sortOrder is 48) ||
                     (_sortOrder is 52) ||
                     (_sortOrder is 53) ||
                     (_sortOrder is 54) ||
                     (_sortOrder is 56) ||
                     (_sortOrder is 57) ||
                     (_sortOrder is 59) ||
                     (_sortOrder is 64) ||
                     (_sortOrder is 70) ||
                     (_sortOrder is 71) ||
                     (_sortOrder is 73) ||
                     (_sortOrder is 74));
            return (_caseSensitive);
        }

        private void CheckPermissions()
        {
        }

        public void Close()
        {
            // The public close always counts as explicit, so a healthy implementation can go back
            // to the pool.
            Close(true);
        }

        private void Close(bool disposing)
        {
            if (_tracer != null)
            {
                _tracer.OnTraceEnterEvent(this, "Close", null);
            }

            if (disposing)
            {
                // After an explicit close, the empty finalizer is no longer needed.
                GC.SuppressFinalize(this);
            }

            bool __lockTaken = false;
            AseConnection __lockObj = null;
            try
            {
                System.Threading.Monitor.Enter(__lockObj = this, ref __lockTaken);
                // Every registered command is closed but stays listed; only KillChildren removes
                // entries.
                foreach (Sybase.Data.AseClient.AseCommand tempCommand in this.childCommands)
                {
                    // Since we are closing the connection,
                    // so we cannot wait for the command running on it to complete.
                    tempCommand.Close(true);
                }
            }
            finally
            {
                if (__lockTaken)
                    System.Threading.Monitor.Exit(__lockObj);
            }

            // if the connection is open (_impl is not null)
            if (_impl != null)
            {
                // Starts from the implementation's own flag, which CloseWithoutReturningToPool
                // clears beforehand.
                bool isHealthy = _impl.bPutBackToPool;

                // Give chance to connectionPoolManager to close this connection if its time is exceeded.
                AseConnectionPool cp = AseConnectionPoolManager.GetConnectionPool(_impl._connectionString);

                if (_lifetime > 0)
                {
                    TimeSpan ts = (DateTime.Now - _startTime);

                    // Check if the time for which this connection has been open has exceeded the lifetime or not. If so then clean this connection.
                    // Else reset its stat status.
                    if (ts.TotalSeconds > _lifetime
                       || cp.CloseTime >= _startTime)
                    {
                        _impl.Dispose();
                        isHealthy = false;
                    }
                    else
                    {
                        // Statistics collection is switched off before the implementation leaves
                        // this connection.
                        _statObj.SetStatisticsStatus(this.ConnectionHandle, false);
                    }
                }
                else
                {
                    _statObj.SetStatisticsStatus(this.ConnectionHandle, false);
                }

                // Return the connection to the pool only if we have explicitly called
                // the Close method on this connection and all commands associated 
                // with this connection have been closed
                // or if dealing with a leaked connection, our bPutBackToPool has been set.    
                if (isHealthy && disposing != false)
                {
                    AseConnectionPoolManager.ReturnConnection(_impl);
                }
                else
                {
                    AseConnectionPoolManager.LostConnection(_impl);
                }

                _impl = null;
            }

            // Runs even when the connection was already closed, so a second Close still raises
            // StateChange, with Closed as both states.
            ConnectionState originalState = _state;
            _state = ConnectionState.Closed;
            // Back to -1, the closed marker; commands stamped earlier keep their old number.
            _connCount = -1;

            OnStateChange(originalState, _state);

            if (_tracer != null)
            {
                _tracer.OnTraceExitEvent(this, "Close", null);
            }
        }

        public Sybase.Data.AseClient.AseTransaction Transaction
        {
            get
            {
                // Null while closed, since the transaction lives on the pooled implementation.
                if (_impl != null)
                    return _impl.Transaction;
                return null;
            }
        }

        IDbTransaction IDbConnection.BeginTransaction()
        {
            if (_tracer != null)
            {
                _tracer.OnTraceEnterEvent(this, "IDbConnection.BeginTransaction", null);
            }

            // Same checks and result as the public BeginTransaction, typed as IDbTransaction and
            // traced under its own name.
            IDbTransaction tmpVal = _BeginTransaction();

            if (_tracer != null)
            {
                _tracer.OnTraceExitEvent(this, "IDbConnection.BeginTransaction", tmpVal);
            }

            return (tmpVal);
        }

        public Sybase.Data.AseClient.AseTransaction BeginTransaction()
        {
            if (_tracer != null)
            {
                _tracer.OnTraceEnterEvent(this, "BeginTransaction", null);
            }

            Sybase.Data.AseClient.AseTransaction tmpVal = _BeginTransaction();

            if (_tracer != null)
            {
                _tracer.OnTraceExitEvent(this, "BeginTransaction", tmpVal);
            }

            return (tmpVal);
        }

        /// <summary>
        /// Shared by both parameterless overloads: rejects disposed or not-open connections, then
        /// delegates to the implementation.
        /// </summary>
        private Sybase.Data.AseClient.AseTransaction _BeginTransaction()
        {
            // According to MicroSoft's guidelines (MSDN), when a method is called and the object it 
            // operates on is disposed, then that should be
            // indicated by an ObjectDisposedException.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            if (_state != ConnectionState.Open)
            {
                throw new AseException(DriverMsgNumber.ERR_NOT_CONNECTED, this.ThisConnection);
            }

            return (_impl.BeginTransaction());
        }

        IDbTransaction IDbConnection.BeginTransaction(IsolationLevel isolationLevel)
        {
            IDbTransaction tmpVal;

            if (_tracer != null)
            {
                _tracer.OnTraceEnterEvent(this, "IDbConnection.BeginTransaction", isolationLevel);
            }

            tmpVal = _BeginTransaction(isolationLevel);

            if (_tracer != null)
            {
                _tracer.OnTraceExitEvent(this, "IDbConnection.BeginTransaction", tmpVal);
            }

            return (tmpVal);
        }

        public Sybase.Data.AseClient.AseTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            Sybase.Data.AseClient.AseTransaction tmpVal;

            if (_tracer != null)
            {
                _tracer.OnTraceEnterEvent(this, "BeginTransaction", isolationLevel);
            }

            tmpVal = _BeginTransaction(isolationLevel);

            if (_tracer != null)
            {
                _tracer.OnTraceExitEvent(this, "BeginTransaction", tmpVal);
            }

            return (tmpVal);
        }

        /// <summary>
        /// Same checks as the parameterless version, passing the standard IsolationLevel through
        /// unchanged.
        /// </summary>
        private Sybase.Data.AseClient.AseTransaction _BeginTransaction(IsolationLevel isolationLevel)
        {
            // According to MicroSoft's guidelines (MSDN), when a method is called and the object it 
            // operates on is disposed, then that should be
            // indicated by an ObjectDisposedException.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            if (_state != ConnectionState.Open)
            {
                throw new AseException(DriverMsgNumber.ERR_NOT_CONNECTED, this.ThisConnection);
            }

            return (_impl.BeginTransaction(isolationLevel));
        }

        public Sybase.Data.AseClient.AseTransaction BeginTransaction(AseIsolationLevel isolationLevel)
        {
            Sybase.Data.AseClient.AseTransaction tmpVal;

            if (_tracer != null)
            {
                _tracer.OnTraceEnterEvent(this, "BeginTransaction", isolationLevel);
            }

            tmpVal = _BeginTransaction(isolationLevel);

            if (_tracer != null)
            {
                _tracer.OnTraceExitEvent(this, "BeginTransaction", tmpVal);
            }

            return tmpVal;
        }

        /// <summary>
        /// Overload for the driver's own isolation-level type; the same disposed and open checks
        /// apply.
        /// </summary>
        private Sybase.Data.AseClient.AseTransaction _BeginTransaction(AseIsolationLevel isolationLevel)
        {
            // According to MicroSoft's guidelines (MSDN), when a method is called and the object it 
            // operates on is disposed, then that should be
            // indicated by an ObjectDisposedException.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            if (_state != ConnectionState.Open)
            {
                throw new AseException(DriverMsgNumber.ERR_NOT_CONNECTED, this.ThisConnection);
            }

            return (_impl.BeginTransaction(isolationLevel));
        }

        internal void TransactionComplete()
        {
            // No state check here; calling it while closed throws NullReferenceException because
            // _impl is null.
            _impl.TransactionComplete();
        }

        IDbCommand IDbConnection.CreateCommand()
        {
            if (_tracer != null)
            {
                _tracer.OnTraceEnterEvent(this, "IDbConnection.CreateCommand", null);
            }

            IDbCommand tmpVal = _CreateCommand();

            if (_tracer != null)
            {
                _tracer.OnTraceExitEvent(this, "IDbConnection.CreateCommand", tmpVal);
            }

            return (tmpVal);
        }

        public Sybase.Data.AseClient.AseCommand CreateCommand()
        {
            if (_tracer != null)
            {
                _tracer.OnTraceEnterEvent(this, "CreateCommand", null);
            }

            Sybase.Data.AseClient.AseCommand tmpVal = _CreateCommand();

            if (_tracer != null)
            {
                _tracer.OnTraceExitEvent(this, "CreateCommand", tmpVal);
            }

            return tmpVal;
        }

        /// <summary>
        /// Does not require an open connection. The command is bound to the outer connection and
        /// stamped with the current _connCount, -1 when closed.
        /// </summary>
        private Sybase.Data.AseClient.AseCommand _CreateCommand()
        {
            // According to MicroSoft's guidelines (MSDN), when a method is called and the object it 
            // operates on is disposed, then that should be
            // indicated by an ObjectDisposedException.
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }

            Sybase.Data.AseClient.AseCommand command;

            command = new Sybase.Data.AseClient.AseCommand();
            command.Connection = this.ThisConnection;
            command._connCount = _connCount;
            // Command encryption turns on only when the option parses to exactly 1. Any other
            // number leaves it off, and a non-numeric value such as "true" throws FormatException.
            string commEn = _connectionString.GetValue(ConnectionProperties._encryptCmd);
            if (commEn != null)
            {
                int enc = int.Parse(commEn);
                if (enc == 1)
                {
                    command.CommandEncryption = true;
                }
            }

            return (command);
        }

        #endregion // Implementation of IDbConnection

        /// <summary>
        /// Runs a constant query on this connection. It is true only when the scalar result is
        /// exactly 42; any exception or other result gives false.
        /// </summary>
        internal bool IsAlive
        {
            get
            {
                int result = 0;
                try
                {
                    using (Sybase.Data.AseClient.AseCommand command = new Sybase.Data.AseClient.AseCommand("select 42", this.ThisConnection))
                    {
                        result = (int)(command.ExecuteScalar());
                    }
                }
                catch (AseException e1)
                {
                    string temp = e1.Message;
                    result = -1;
                }
                catch (Exception e2)
                {
                    string temp = e2.Message;
                    result = -2;
                }

                return result == 42;
            }
        }

        /// <summary>
        /// A non-failover error gathers the server errors, calls Close for each error numbered
        /// 30046, then throws them all. A failover error throws AseFailoverException only when
        /// forOpen is false; during an open it falls through to the info check.
        /// </summary>
        internal void CheckResult(int res, bool forOpen)
        {
            if (Unmanaged.IsTdsError(res))
            {
                if (!Unmanaged.IsTdsFailover(res))
                {
                    AseErrorCollection ec = AseErrorCollection.GetErrors(_impl);
                    for (int i = 0; i < ec.errorList.Count; i++)
                    {
                        AseError err = (AseError)ec.errorList[i];
                        if (err.MessageNumber is 30046)
                        {
                            this.Close();
                        }
                    }

                    throw new AseException(ec);
                }
                else
                {
                    if (!forOpen)
                    {
                        throw new AseFailoverException(AseErrorCollection.GetErrors(this._impl));
                    }
                }
            }

            if (Unmanaged.IsTdsInfo(res) && InfoMessage != null)
            {
                // Raised only when someone has subscribed, with args built from the outer
                // connection.
                OnInfoMessage(AseInfoMessageEventArgs.Create(this.ThisConnection));
            }
        }

        internal void OnStateChange(ConnectionState originalState, ConnectionState currentState)
        {
            // The sender is this inner object; per the comment on the event, the outer connection
            // re-raises it as itself.
            if (StateChange != null)
            {
                StateChange(this, new StateChangeEventArgs(originalState, currentState));
            }
        }

        internal void OnInfoMessage(AseInfoMessageEventArgs args)
        {
            if (InfoMessage != null)
            {
                InfoMessage(this, args);
            }
        }

        /// <summary>
        /// Internal entry point used by other driver code; does nothing unless tracing is enabled.
        /// </summary>
        internal void OnTraceEnterEvent(Object source, String method, params object[] parameters)
        {
            if (_tracer != null)
            {
                _tracer.OnTraceEnterEvent(source, method, parameters);
            }
        }

        internal void OnTraceExitEvent(Object source, String method, Object returnValue)
        {
            if (_tracer != null)
            {
                _tracer.OnTraceExitEvent(source, method, returnValue);
            }
        }

        void ITracer.OnTraceEnterEvent(Object source, String method, params object[] parameters)
        {
            // Skips the event when no handler is attached or a trace event is already in progress,
            // and passes the outer connection as the event's connection.
            if (TraceEnter != null && !_inTrace)
            {
                _inTrace = true;
                TraceEnter(ThisConnection, source, method, parameters);
                _inTrace = false;
            }
        }

        void ITracer.OnTraceExitEvent(Object source, String method, Object returnValue)
        {
            if (TraceExit != null && !_inTrace)
            {
                _inTrace = true;
                TraceExit(ThisConnection, source, method, returnValue);
                _inTrace = false;
            }
        }

        #region Public Event Handler 

        // Driver raises the internal event whenever there is a state change and it gets it from unmanaged driver. This in turn package the event with the initiator
        // as this connection.
        // The Driver Wrapper (Sybase.Data.AseClient.AseConnection), gets this event notification, packages this with the intitaor as itself and raises the public event StateChange.
        public event StateChangeEventHandler StateChange;

        /// <summary>
        /// Raised by OnInfoMessage when CheckResult sees an informational result.
        /// </summary>
        public event AseInfoMessageEventHandler InfoMessage;

        /// <summary>
        /// EnableTracing subscribes the outer connection's handler here; applications may add or
        /// remove their own.
        /// </summary>
        public event TraceEnterEventHandler TraceEnter;

        public event TraceExitEventHandler TraceExit;

        #endregion

        internal Sybase.Data.AseClient.AseConnection GetSchemaConnection()
        {
            // Built once and cached until Dispose. An absent option or the alternate-connection
            // mode opens a second connection with the same string; any other value reuses the
            // outer connection itself.
            if (_schemaConnection == null)
            {
                string strConnBehavior = _connectionString.GetValue(ConnectionProperties._schemaTableConnectionNames);
                if (strConnBehavior == null || strConnBehavior.Equals(ConnectionProperties._schemaTableMode_AlernateConnection))
                {
                    _schemaConnection = new Sybase.Data.AseClient.AseConnection(_connectionString.FullString);
                    _schemaConnection.Open();
                }
                else
                    _schemaConnection = _thisConnection;
            }
            return _schemaConnection;
        }

        /// <summary>This method closes the connection without returning it to the pool.</summary>
        /// <exception cref="Sybase.Data.AseClient.AseException">Connection Setting or Connection State is not valid.</exception>
        public void CloseWithoutReturningToPool()
        {
            // Clearing the pool flag makes Close pass the implementation to LostConnection instead
            // of ReturnConnection; with no open implementation this is a plain Close.
            if (_impl != null) _impl.bPutBackToPool = false;
            Close();
        }
    }
}
