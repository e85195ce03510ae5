/*
 * Manages one database through XPO. It lazily builds a datastore and a thread-safe data layer from
 * the connection string, hands out sessions over that layer, and runs version-based upgrades.
 * Initialize probes the database through GetConnection, which also stores the version read from
 * tblSettings in CurrentVersion, and compares it with the application's version. From that it
 * returns DbUpgradeRequired, upgrades itself when AutoUpgrade is set, or starts up. UpgradeDb lets
 * each VersionUpgradeBase subclass register commands, runs the pre commands, rebuilds the data
 * layer so the schema is updated, runs the post commands and then writes the new version. The
 * Execute helpers log each SQL statement and let a caller's filter decide whether an exception is
 * swallowed.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using Expand;
using Expand.Core;
using Expand.Data;
using Expand.Data.Db;
using Expand.Extensions;
using Expand.My;
using Expand.Data.Objects;
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Expand.Data.Db
{
    public class DbLayer : IDisposable, ISessionCreator, IUpgrader
    {
        public const string BmsSystemUserName = "bms.system";
        public const string STR_NoSuchIndex = "Cannot drop the index";

        /// <summary>
        /// When true, Initialize runs UpgradeDb itself instead of returning DbUpgradeRequired to
        /// the caller.
        /// </summary>
        private bool _autoUpgrade = false;
        /// <summary>
        /// Post-start commands, added through AddPostCommand and run by UpgradeDb after the data
        /// layer has been rebuilt.
        /// </summary>
        List<DbUpgradeBaseCommand> fCommands = new List<DbUpgradeBaseCommand>();
        /// <summary>
        /// Pre-start commands, added through AddPreCommand and run by UpgradeDb before the data
        /// layer is rebuilt.
        /// </summary>
        List<DbUpgradeBaseCommand> fPreCommands = new List<DbUpgradeBaseCommand>();

        /// <summary>
        /// The constructor fills this through AddClassInfos&lt;BaseObject&gt;, and DataLayer builds
        /// each layer from it.
        /// </summary>
        public ExpandDictionary DataObjectDictionary = new ExpandDictionary();

        /// <summary>
        /// Application version from CommonModule.GetVersionNumber; Initialize and UpgradeDb set it,
        /// and UpdateDbVersion writes it to tblSettings.
        /// </summary>
        private long AppVersion;

        /// <summary>
        /// Version last read from tblSettings by GetConnection, the only place that assigns it: 0
        /// when the value cannot be read or is null, -1 when it is not an int. AddPreCommand and
        /// AddPostCommand filter against it.
        /// </summary>
        private int CurrentVersion;
        private bool disposedValue = false; // To detect redundant calls


        public event LogInfoEventHandler LogInfo;

        public delegate void LogInfoEventHandler(string Message);

        private string fConnectionString;

        /// <summary>
        /// Built on first DataLayer access and cleared by ResetDatastore, so the next access builds
        /// a new one.
        /// </summary>
        private ThreadSafeDataLayer fDataLayer;
        private IDataStore fDatastore;
        private string fLastError;
        private Exception fLastException;
        /// <summary>
        /// When false, DataLayer skips the schema update and the object type records but still runs
        /// the data initializer.
        /// </summary>
        private bool fUpdateSchema = true;

        private User fUser;

        private ScheduledTaskManager ScheduledTaskManager;

        public bool AutoUpgrade
        {
            get
            {
                return this._autoUpgrade;
            }
            set
            {
                this._autoUpgrade = value;
            }
        }

        public List<DbUpgradeBaseCommand> Commands
        {
            get
            {
                return fCommands;
            }
        }

        public string ConnectionString
        {
            get
            {
                return fConnectionString;
            }
        }

        public ThreadSafeDataLayer DataLayer
        {
            get
            {
                // First access builds the layer, updates the schema from BaseObject's assembly
                // when fUpdateSchema is set, runs the data initializer and points
                // DataModule.OnCreateSession at GetSession. Later accesses return the cached layer
                // until ResetDatastore clears it.
                if (fDataLayer == null)
                {
                    fDataLayer = DatalayerHelper.GetDataLayer(Datastore, DataObjectDictionary);
                    using (UnitOfWork us = new UnitOfWork(fDataLayer))
                    {
                        if (fUpdateSchema)
                        {
                            us.UpdateSchema(typeof(BaseObject).Assembly);
                            us.CreateObjectTypeRecords(typeof(BaseObject).Assembly);
                        }
                        DbDataInitializer.InitializeDB(us, null);
                        DataModule.OnCreateSession = (UserId) => GetSession();
                    }
                }
                return fDataLayer;
            }
        }

        public IDataStore Datastore
        {
            get
            {
                if (fDatastore == null)
                {
                    fDatastore = GetDatastore();
                }
                return fDatastore;
            }
        }

        /// <summary>
        /// Error from connecting / checking schema collections.
        /// </summary>
        /// <returns></returns>
        public string LastError
        {
            // fLastError is null until SetError runs, so with nothing recorded this returns only
            // the separator text.
            get
            {
                // The exception part is empty when no exception has been recorded.
                return fLastError + ", error: " + fLastException?.Message;
            }
        }

        public Exception LastException
        {
            get
            {
                return fLastException;
            }
        }

        /// <summary>
        /// Pre startup upgrade commands.
        /// </summary>
        /// <returns></returns>
        public List<DbUpgradeBaseCommand> PreCommands
        {
            get
            {
                return fPreCommands;
            }
        }

        public DbLayer Upgrader
        {
            get { return this; }
        }

        public DbLayer(string ConnectionString, bool UpdateSchema = true, bool AutoUpgrade = false)
        {
            fConnectionString = ConnectionString;
            fUpdateSchema = UpdateSchema;
            DataObjectDictionary.AddClassInfos<BaseObject>();
            this.AutoUpgrade = AutoUpgrade;
        }

        public AuthenticateUserResult AuthenticateUser(string Username, string Password)
        {
            return AuthHelper.AuthenticateUser(GetSession(), Username, Password);
        }

        public AuthenticateUserResult AuthenticateUser(string Username, string Password, string UserHardwareId, int UserSessionId)
        {
            return AuthHelper.AuthenticateUser(GetSession(), Username, Password, UserHardwareId, UserSessionId);
        }

        public AuthenticateUserResult DisconnectUser(string username, string UserHardwareId, int UserSessionId)
        {
            // The username must hold a number: Conversions.ToInteger turns it into the user id
            // passed on, and throws on text that is not numeric.
            return AuthHelper.DisconnectUser(GetSession(), Conversions.ToInteger(username), UserHardwareId, UserSessionId);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public IDataStore GetDatastore(AutoCreateOption SchemaType = AutoCreateOption.DatabaseAndSchema)
        {
            // Each call makes a new provider, and only Datastore caches one. The pool string wraps
            // the connection string with a pool size of 8 and at most 10 connections.
            return XpoDefault.GetConnectionProvider(XpoDefault.GetConnectionPoolString(ConnectionString, 8, 10), SchemaType);
        }

        /// <summary>
        /// Gets the current number of connected dealer users.
        /// </summary>
        /// <returns></returns>
        public int GetDealerUsage()
        {
            using (ExpandSession us = GetSession())
            {
                return AuthHelper.GetDealerUsage(us);
            }
        }

        /// <summary>
        /// Gets a Dal session with to run data queries
        /// </summary>
        /// <returns></returns>
        public ExpandSession GetSession()
        {
            return GetSession(-1);
        }

        /// <summary>
        /// Gets a Dal session with to run data queries
        /// </summary>
        /// <returns></returns>
        public ExpandSession GetSession(int UserId)
        {
            // Each call returns a new session over the shared DataLayer, so the first call also
            // triggers the schema update and data initialization. The caller owns and disposes the
            // session.
            return new ExpandSession(UserId, DataLayer);
        }

        /// <summary>
        /// Initialize function
        /// </summary>
        /// <returns>Requires DbUpdate or OK</returns>
        public eXpandDbInitializeResultEnum Initialize()
        {
            // Connect
            RaiseLogInfo("Initializing Upgrade Provider");
            // BadValue stays the result unless an upgrade is found to be needed; a database that
            // needs none still reaches the OK return below.
            eXpandDbInitializeResultEnum result = eXpandDbInitializeResultEnum.BadValue;
            UnitOfWork us = GetConnection();
            // GetConnection returns null once its attempts are used up or on an error it does not
            // retry; LastError and LastException hold the cause when one was recorded.
            if (us == null)
                return eXpandDbInitializeResultEnum.BadValue;
            RaiseLogInfo("Current Db Version: " + CurrentVersion);
            AppVersion = CommonModule.GetVersionNumber<DbLayer>();
            // Check version and see if an upgrade is required
            if (DbVersionMapper.DbVersionMax.ContainsKey(CurrentVersion))
            {
                if (AppVersion > DbVersionMapper.DbVersionMax[CurrentVersion])
                {
                    RaiseLogInfo("Upgrade Required");
                    result = eXpandDbInitializeResultEnum.DbUpgradeRequired;
                }
            }
            else if (CurrentVersion == 0) // Cannot connect to DB
            {
                RaiseLogInfo("Contact your system administrator, Db Version = 0");
                us.Dispose();
                return eXpandDbInitializeResultEnum.BadValue;
            }
            else if (CurrentVersion < AppVersion)
            {
                RaiseLogInfo("Upgrade Required");
                result = eXpandDbInitializeResultEnum.DbUpgradeRequired;
            }

            if (result == eXpandDbInitializeResultEnum.DbUpgradeRequired)
            {
                // With AutoUpgrade the upgrade runs here and startup continues; without it the
                // caller gets DbUpgradeRequired and nothing is started.
                if (AutoUpgrade)
                {
                    UpgradeDb();
                }
                else
                {
                    us.Dispose();
                    return result;
                }
            }

            // Prepare for startup
            RaiseLogInfo("Starting DB Layer");
            us.Dispose();
            // Dropping the probe session and the cached layer makes the next DataLayer access
            // rebuild against the current schema.
            ResetDatastore();

            // Start up the DB layer
            us = new ExpandSession(DataLayer);
            us.Dispose();
            // Scheduled reports
            RaiseLogInfo("Starting Scheduled Task Manager");
            // Created only once the data layer is ready, and given this instance.
            ScheduledTaskManager = new ScheduledTaskManager(this);
            RaiseLogInfo("DB Layer intitialised and ready");
            return eXpandDbInitializeResultEnum.OK;
        }

        public void RaiseLogInfo(string Message)
        {
            // Messages are dropped when nothing is subscribed.
            if (LogInfo != null)
                LogInfo.Invoke(Message);
        }

        public bool UpgradeDb()
        {
            // Commands are registered first, so AddPreCommand and AddPostCommand keep only builds
            // above CurrentVersion as it stands at this point.
            InitializeCommands();
            AppVersion = CommonModule.GetVersionNumber<DbLayer>();
            // Check DB Version
            UnitOfWork us = GetConnection();
            if (us == null)
                return false;
            us.Dispose();
            RaiseLogInfo(string.Format("Performing Pre-Start Upgrade Commands any commands > {0}", CurrentVersion));
            {
                // Perform Pre-start upgrade
                PreCommands.Sort();
                foreach (DbUpgradeBaseCommand cmd in PreCommands)
                {
                    // Only builds newer than the stored version run. GetConnection re-reads
                    // CurrentVersion for each command, but tblSettings is written only at the end
                    // of UpgradeDb, so the threshold stays the same through both loops.
                    if (cmd.Build > CurrentVersion)
                    {
                        // Each command gets its own UnitOfWork, which its nested commands share
                        // and which is disposed before the next command runs.
                        using (UnitOfWork uow = GetConnection())
                        {
                            cmd.ExecuteCommand(uow, this);
                            ExecuteInnerCommands(uow, cmd);
                        }
                    }
                }
            }
            RaiseLogInfo(string.Format("Performing DB Update to {0}", CurrentVersion));
            us.Dispose();
            // Rebuilding the layer after the pre commands runs the XPO schema update on top of
            // their changes, and the session below forces that rebuild before the post commands
            // start.
            ResetDatastore();

            us = new ExpandSession(DataLayer);
            us.Dispose();
            RaiseLogInfo(string.Format("Performing Post-Start Upgrade Commands any commands > {0}", CurrentVersion));
            {
                // Perform Main upgrade
                Commands.Sort();
                foreach (DbUpgradeBaseCommand cmd in Commands)
                {
                    if (cmd.Build > CurrentVersion)
                    {
                        // When no schema creation was needed, GetConnection returns a UnitOfWork
                        // on a separate SimpleDataLayer, not on DataLayer.
                        using (UnitOfWork uow = GetConnection())
                        {
                            cmd.ExecuteCommand(uow, this);
                            ExecuteInnerCommands(uow, cmd);
                        }
                    }
                }
            }

            // Update the DB
            using (var uow = new ExpandSession(DataLayer))
            {
                UpdateDbVersion(uow);
            }
            return true;
        }

        internal void AddPostCommand(int Build, int Priority, params DbUpgradeBaseCommand[] Commands)
        {
            // Builds at or below the stored version are dropped; for example, with CurrentVersion
            // 512, build 510 is ignored and build 515 is kept and stamped with its build and
            // priority.
            if (Build <= CurrentVersion)
                return;
            foreach (DbUpgradeBaseCommand Cmd in Commands)
            {
                this.Commands.Add(Cmd);
                Cmd.SetBuild(Build, Priority);
            }
        }

        internal void AddPreCommand(int Build, int Priority, params DbUpgradeBaseCommand[] Commands)
        {
            // Uses the same filter as AddPostCommand, for the list that runs before the data layer
            // is rebuilt.
            if (Build <= CurrentVersion)
                return;
            foreach (DbUpgradeBaseCommand Cmd in Commands)
            {
                PreCommands.Add(Cmd);
                Cmd.SetBuild(Build, Priority);
            }
        }

        internal int ExecuteDbCommandNonQuery(UnitOfWork Session, string SqlCommand, Func<Exception, bool> ExceptionHandler)
        {
            try
            {
                RaiseLogInfo("Executing NQ: " + SqlCommand);
                int Result = Session.ExecuteNonQuery(SqlCommand);
                // Each statement is committed at once, so earlier statements of an upgrade stay
                // applied if a later one fails.
                Session.CommitChanges();
                return Result;
            }
            catch (Exception ex)
            {
                // A filter returning true turns the failure into a result of 0; with no filter, or
                // a false result, the exception goes back to the caller.
                if (ExceptionHandler != null && ExceptionHandler.Invoke(ex))
                {
                    // Just pass the error
                    return 0;
                }
                else
                {
                    // Throw the error
                    throw ex;
                }
            }
        }

        internal SelectedData ExecuteDbCommandQuery(UnitOfWork Session, string SqlCommand, Func<Exception, bool> ExceptionHandler)
        {
            try
            {
                RaiseLogInfo("Executing Q: " + SqlCommand);
                SelectedData Result = Session.ExecuteQuery(SqlCommand);
                return Result;
            }
            catch (Exception ex)
            {
                // A swallowed failure returns null, so callers that pass a filter must check for
                // null.
                if (ExceptionHandler != null && ExceptionHandler.Invoke(ex))
                {
                    // Just pass the error
                    return null;
                }
                else
                {
                    // Throw the error
                    throw ex;
                }
            }
        }

        internal object ExecuteDbCommandScalar(UnitOfWork Session, string SqlCommand, Func<Exception, bool> ExceptionHandler)
        {
            try
            {
                RaiseLogInfo("Executing S: " + SqlCommand);
                object Result = Session.ExecuteScalar(SqlCommand);
                return Result;
            }
            catch (Exception ex)
            {
                // As with the query helper, a swallowed failure yields null.
                if (ExceptionHandler != null && ExceptionHandler.Invoke(ex))
                {
                    // Just pass the error
                    return null;
                }
                else
                {
                    // Throw the error
                    throw ex;
                }
            }
        }

        internal int GetDbVersion(UnitOfWork Session)
        {
            return GetDbVersion(Session, Beta: false);
        }

        internal int GetDbVersion(UnitOfWork Session, bool Beta)
        {
            try
            {
                object o = null;
                // Any failure of the query itself, such as a missing table or column, counts as no
                // version and gives 0.
                try
                {
                    string q;
                    if (Beta)
                    {
                        q = "SELECT DBBetaVersion FROM tblSettings WHERE ID=1";
                    }
                    else
                    {
                        q = "SELECT DBVersion FROM tblSettings WHERE ID=1";
                    }
                    o = Session.ExecuteScalar(q);
                }
                catch (Exception ex)
                {
                    o = null;
                }

                if (o != null && o != DBNull.Value)
                {
                    // The unboxing cast needs an int; a value stored as another type throws
                    // InvalidCastException, which the outer handler logs before returning -1.
                    return (int)o;
                }
                else
                {
                    return 0;
                }
            }
            catch (DevExpress.Xpo.DB.Exceptions.SchemaCorrectionNeededException x)
            {
                throw x;
            }
            catch (Exception ex)
            {
                RaiseLogInfo("Error Occurred: " + ex.ToFullMessage());
            }

            // Error
            return -1;
        }

        internal void UpdateDbVersion(UnitOfWork Session)
        {
            string sql = string.Format("UPDATE tblSettings SET DBVersion='{0}' WHERE ID=1", AppVersion);
            // The beta version is raised only when it is behind; for example, app 530 with beta
            // 525 sets both columns, while beta 540 leaves the beta column alone. An unreadable
            // beta value counts as 0 or -1 and so is raised.
            if (AppVersion > GetDbVersion(Session, true))
            {
                sql += string.Format(";UPDATE tblSettings SET DBBetaVersion='{0}' WHERE ID=1", AppVersion);
            }
            // Both statements are sent in one batch through DbBasicUpgradeCommand.
            var cmd = new DbBasicUpgradeCommand(sql);
            cmd.ExecuteCommand(Session, this);
            RaiseLogInfo(string.Format("Db Version updated to {0}", AppVersion));
        }


        // IDisposable
        protected virtual void Dispose(bool disposing)
        {
            // The data layer is disposed at most once, and only when disposing is true.
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (fDataLayer != null)
                        fDataLayer.Dispose();
                }
            }
            disposedValue = true;
        }

        private void ExecuteInnerCommands(UnitOfWork Session, DbUpgradeBaseCommand Cmd)
        {
            // Nested commands run depth-first after their parent, in the parent's session, with no
            // Build check.
            if (Cmd.Commands.Count > 0)
            {
                foreach (DbUpgradeBaseCommand icmd in Cmd.Commands)
                {
                    icmd.ExecuteCommand(Session, this);
                    ExecuteInnerCommands(Session, icmd);
                }
            }
        }

        private UnitOfWork GetConnection()
        {
            // The loop allows four attempts (Tries 1 to 4); after the fourth failure with a
            // retried error, the method returns null.
            int Tries = 0;
            AutoCreateOption autoCreateOption = AutoCreateOption.None;
            UnitOfWork us = null;
            while (Tries <= 3)
            {
                Tries += 1;
                try
                {
                    // Open a connection
                    IDataLayer dataLayer;
                    // After error 4060 or a schema correction error, the next attempt goes through
                    // DataLayer, whose datastore is created with DatabaseAndSchema and so can
                    // create the database and schema.
                    if (autoCreateOption == AutoCreateOption.DatabaseAndSchema)
                    {
                        dataLayer = DataLayer;
                    }
                    else
                    {
                        dataLayer = new SimpleDataLayer(GetDatastore(autoCreateOption));
                    }
                    us = new UnitOfWork(dataLayer);
                    us.BeginTransaction();
                    us.RollbackTransaction();
                    CurrentVersion = GetDbVersion(us);
                }
                catch (DevExpress.Xpo.DB.Exceptions.UnableToOpenDatabaseException ex)
                {
                    // The inner exception is cast to SqlException, and its Number picks the
                    // message recorded.
                    var DBex = (SqlException)ex.InnerException;
                    switch (DBex.Number)
                    {
                        case 2: // Attempted to open root directory
                        case 53:
                            {
                                SetError("Unable to connect to server", DBex);
                                break;
                            }

                        case 547: // Cannot insert duplicate key row
                        case 2601: // Cannot insert duplicate key row in object
                        case 2627: // Cannot insert duplicate key
                            {
                                SetError(new System.Exception("Sql Server Error Occurred", DBex));
                                break;
                            }

                        case 4060: // Cannot open database {0} requested by the login, may not exist
                            {
                                autoCreateOption = AutoCreateOption.DatabaseAndSchema;
                                break;
                            }

                        case 10054:
                            {
                                SetError("Connection Refused", DBex);
                                break;
                            }

                        case 18452: // Bad undefined username and password
                        case 18456:
                            {
                                SetError("Invalid login credentials", DBex);
                                break;
                            }

                        default:
                            {
                                SetError("Unknown error with SQL Server", DBex);
                                break;
                            }
                    }

                    // Each of these errors leads to another attempt, up to the limit; only 4060
                    // changes how that attempt connects.
                    continue;
                }
                catch (DevExpress.Xpo.DB.Exceptions.SchemaCorrectionNeededException x)
                {
                    // Create the DB
                    autoCreateOption = AutoCreateOption.DatabaseAndSchema;
                    continue;
                }
                catch (DevExpress.Xpo.DB.Exceptions.UnableToCreateDBObjectException ex)
                {
                    // A failure to create the database, and any other exception, ends the attempts
                    // at once with null.
                    SetError("Cannot create database", ex);
                    return null;
                }
                catch (Exception ex)
                {
                    SetError("An Error Occurred", ex);
                    return null;
                }

                return us;
            }

            if (Tries > 3)
            {
                return null;
            }

            return us;
        }

        private void InitializeCommands()
        {
            // Each non-abstract type in VersionUpgradeBase's assembly that derives from it,
            // directly or through another class, is created with its parameterless constructor and
            // given this layer in Initialise.
            foreach (Type t in (from type in typeof(VersionUpgradeBase).Assembly.GetTypes()
                                where type.IsSubclassOf(typeof(VersionUpgradeBase))
                                select type).ToList())
            {
                if (!t.IsAbstract)
                {
                    var init = (VersionUpgradeBase)Activator.CreateInstance(t);
                    init.Initialise(this);
                }
            }
        }


        private void ResetDatastore()
        {
            // The next DataLayer access then builds a new datastore and layer, including the
            // schema update.
            fDataLayer?.Dispose();
            fDatastore = null;
            fDataLayer = null;
        }

        private void SetError(Exception Ex)
        {
            // Records the error without logging it, unlike the overload that takes a message.
            fLastError = "Failed";
            fLastException = Ex;
        }

        private void SetError(string Message, Exception Ex)
        {
            RaiseLogInfo(Message + ", Exception: " + Ex.Message);
            fLastError = Message;
            fLastException = Ex;
        }
        // ISessionCreator
        ExpandSession ISessionCreator.CreateSession()
        {
            return this.GetSession();
        }

        ExpandSession ISessionCreator.CreateSession(int UserId)
        {
            return this.GetSession(UserId);
        }
    }
}
