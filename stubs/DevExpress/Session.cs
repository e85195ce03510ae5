// Stand-in for the DevExpress XPO sessions and persistent objects (outside code not served here):
// an identity map over the tables of the persistent classes, criteria evaluated in memory,
// changes written by CommitChanges in one transaction.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public abstract class PersistentBase
    {
        protected PersistentBase(Session session)
        {
            Session = session;
            IsLoading = session.IsLoadingObject;
            if (!IsLoading)
            {
                session.RegisterNew(this);
                AfterConstruction();
            }
        }

        public Session Session { get; }

        internal bool IsLoading { get; set; }

        internal bool IsDeleted { get; set; }

        protected virtual void AfterConstruction()
        {
        }

        protected virtual void OnSaving()
        {
        }

        internal void RaiseSaving()
        {
            OnSaving();
        }

        /// <summary>
        /// No change notification is raised here, unlike XPO, which calls OnChanged for each change
        /// it accepts. The only side effects are registering the object and syncing the association
        /// collections.
        /// </summary>
        protected bool SetPropertyValue<T>(string propertyName, ref T field, T newValue)
        {
            if (EqualityComparer<T>.Default.Equals(field, newValue))
                return false;
            object old = field;
            field = newValue;
            if (!IsLoading)
            {
                Session.RegisterChanged(this);
                // Setting the reference side of an association moves the object between the
                // owners' loaded collections.
                string association = Session.Dictionary.GetClassInfo(GetType()).GetMember(propertyName)?.AssociationName;
                if (association != null)
                {
                    (old as PersistentBase)?.FindCollection(association)?.Sync(this, false);
                    (newValue as PersistentBase)?.FindCollection(association)?.Sync(this, true);
                }
            }
            return true;
        }

        readonly Dictionary<string, IAssociationCollection> collections = new Dictionary<string, IAssociationCollection>();

        IAssociationCollection FindCollection(string association)
        {
            return collections.TryGetValue(association, out var collection) ? collection : null;
        }

        protected XPCollection<T> GetCollection<T>(string propertyName)
        {
            var ci = Session.Dictionary.GetClassInfo(GetType());
            string association = ci.GetMember(propertyName).AssociationName;
            if (!collections.TryGetValue(association, out var collection))
            {
                var backReference = Session.Dictionary.GetClassInfo(typeof(T)).Members.First(m => m.AssociationName == association && m.ReferenceType != null);
                collection = new XPCollection<T>(Session, this, backReference.Property);
                collections.Add(association, collection);
            }
            return (XPCollection<T>)collection;
        }

        public virtual void Delete()
        {
            IsDeleted = true;
            Session.RegisterChanged(this);
        }
    }

    public class XPObjectType
    {
        internal XPObjectType(int oid)
        {
            Oid = oid;
        }

        public int Oid { get; }
    }

    public class Session : IDisposable
    {
        const string DateFormat = "yyyy-MM-dd HH:mm:ss.FFFFFFF";
        readonly Dictionary<(Type, int), PersistentBase> identityMap = new Dictionary<(Type, int), PersistentBase>();
        readonly List<PersistentBase> newObjects = new List<PersistentBase>();
        readonly List<PersistentBase> changedObjects = new List<PersistentBase>();

        public Session(IDataLayer layer)
        {
            DataLayer = layer;
        }

        internal IDataLayer DataLayer { get; }

        internal XPDictionary Dictionary => DataLayer.Dictionary;

        internal bool IsLoadingObject { get; private set; }

        ConnectionProviderSql Provider => (ConnectionProviderSql)DataLayer.ConnectionProvider;

        internal void RegisterNew(PersistentBase obj)
        {
            newObjects.Add(obj);
        }

        internal void RegisterChanged(PersistentBase obj)
        {
            if (!changedObjects.Contains(obj))
                changedObjects.Add(obj);
        }

        public bool IsNewObject(object obj)
        {
            return newObjects.Contains(obj);
        }

        public XPClassInfo GetClassInfo<T>()
        {
            return Dictionary.GetClassInfo(typeof(T));
        }

        public void BeginTransaction()
        {
            // No database transaction is opened here, unlike XPO. This only checks that the schema
            // exists when it may not be created, and CommitChanges later writes in a transaction
            // of its own.
            if (Provider.AutoCreateOption == AutoCreateOption.None && !TableExists("XPObjectType"))
                throw new SchemaCorrectionNeededException("Table 'XPObjectType' not found");
        }

        public void RollbackTransaction()
        {
            newObjects.Clear();
            changedObjects.Clear();
        }

        public void DropIdentityMap()
        {
            identityMap.Clear();
        }

        public void Dispose()
        {
            identityMap.Clear();
        }

        public T FindObject<T>(CriteriaOperator criteria)
        {
            return (T)(object)GetObjects(typeof(T), criteria).FirstOrDefault();
        }

        public T GetObjectByKey<T>(object key)
        {
            return (T)(object)GetObjectByKey(typeof(T), Convert.ToInt32(key));
        }

        public object Evaluate<T>(CriteriaOperator expression, CriteriaOperator criteria)
        {
            // Only an AggregateOperand works as the expression here, and it gives a count, whereas
            // XPO's Evaluate takes any expression, such as sums or plain property values.
            return ((AggregateOperand)expression).Aggregate(GetObjects(typeof(T), criteria));
        }

        public XPObjectType GetObjectType(XPClassInfo classInfo)
        {
            CreateObjectTypeRecords(classInfo.ClassType);
            return new XPObjectType(ObjectTypeId(classInfo.ClassType).Value);
        }

        public void UpdateSchema(params Assembly[] assemblies)
        {
            // Tables and columns are only ever added, and always in SQLite syntax, whereas XPO
            // writes the schema statements for whichever database its provider serves.
            var commands = new List<string> { "CREATE TABLE IF NOT EXISTS [XPObjectType] ([OID] INTEGER PRIMARY KEY AUTOINCREMENT, [TypeName] NVARCHAR(254) UNIQUE, [AssemblyName] NVARCHAR(254))" };
            foreach (var ci in XPDictionary.PersistentTypes(assemblies).Where(t => !t.IsAbstract).Select(Dictionary.GetClassInfo))
            {
                var columns = ci.PersistentProperties.Where(m => !m.IsKey).Select(m => m.MappingField).Append("ObjectType");
                if (!TableExists(ci.TableName))
                {
                    commands.Add($"CREATE TABLE [{ci.TableName}] ([{ci.KeyProperty.MappingField}] INTEGER PRIMARY KEY AUTOINCREMENT, "
                        + string.Join(", ", columns.Select(c => $"[{c}] {ColumnType(ci, c)}")) + ")");
                    continue;
                }
                var existing = Query($"PRAGMA table_info([{ci.TableName}])").Select(r => (string)r[1]).ToList();
                foreach (var column in columns.Where(c => !existing.Contains(c, StringComparer.OrdinalIgnoreCase)))
                    commands.Add($"ALTER TABLE [{ci.TableName}] ADD COLUMN [{column}] {ColumnType(ci, column)}");
            }
            foreach (string sql in commands)
                ExecuteNonQuery(sql);
        }

        static string ColumnType(XPClassInfo ci, string column)
        {
            return column == "ObjectType" ? "INT" : XPMemberInfo.SqlType(ci.GetMember(column).Property.PropertyType);
        }

        public void CreateObjectTypeRecords(params Assembly[] assemblies)
        {
            foreach (var type in XPDictionary.PersistentTypes(assemblies).Where(t => !t.IsAbstract))
                CreateObjectTypeRecords(type);
        }

        void CreateObjectTypeRecords(Type type)
        {
            Execute(c => c.ExecuteNonQuery(), "INSERT INTO [XPObjectType] ([TypeName], [AssemblyName]) SELECT @p0, @p1 WHERE NOT EXISTS (SELECT * FROM [XPObjectType] WHERE [TypeName] = @p0)",
                type.FullName, type.Assembly.GetName().Name);
        }

        int? ObjectTypeId(Type type)
        {
            var rows = Query("SELECT [OID] FROM [XPObjectType] WHERE [TypeName] = @p0", type.FullName);
            return rows.Count == 0 ? null : Convert.ToInt32(rows[0][0]);
        }

        bool TableExists(string table)
        {
            return Query("SELECT name FROM sqlite_master WHERE type = 'table' AND name = @p0", table).Count > 0;
        }

        public int ExecuteNonQuery(string sql)
        {
            return (int)Execute(c => c.ExecuteNonQuery(), sql);
        }

        public object ExecuteScalar(string sql)
        {
            return ExecuteQuery(sql).ResultSet.FirstOrDefault()?.Rows.FirstOrDefault()?.Values[0];
        }

        public SelectedData ExecuteQuery(string sql)
        {
            return Read(sql);
        }

        SelectedData Read(string sql, params object[] parameters)
        {
            return (SelectedData)Execute(command =>
            {
                var results = new List<SelectStatementResult>();
                using (var reader = command.ExecuteReader())
                {
                    do
                    {
                        var rows = new List<SelectStatementResultRow>();
                        while (reader.Read())
                        {
                            var values = new object[reader.FieldCount];
                            for (int i = 0; i < values.Length; i++)
                                values[i] = FromDeclaredType(reader.GetValue(i), reader.GetDataTypeName(i));
                            rows.Add(new SelectStatementResultRow(values));
                        }
                        results.Add(new SelectStatementResult(rows.ToArray()));
                    } while (reader.NextResult());
                }
                return new SelectedData(results.ToArray());
            }, sql, parameters);
        }

        // SQLite hands back 64-bit integers; a value is given in its column's declared type.
        static object FromDeclaredType(object value, string declaredType)
        {
            if (value is long l)
            {
                string type = declaredType.ToUpperInvariant();
                if (type == "BIT")
                    return l != 0;
                if (type.Contains("INT") && !type.Contains("BIGINT"))
                    return (int)l;
            }
            return value;
        }

        object Execute(Func<DbCommand, object> action, string sql, params object[] parameters)
        {
            using (var connection = Provider.Open())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                AddParameters(command, parameters);
                return action(command);
            }
        }

        List<object[]> Query(string sql, params object[] parameters)
        {
            return Read(sql, parameters).ResultSet[0].Rows.Select(r => r.Values).ToList();
        }

        static void AddParameters(DbCommand command, object[] parameters)
        {
            for (int i = 0; i < parameters.Length; i++)
            {
                var p = command.CreateParameter();
                p.ParameterName = "@p" + i;
                p.Value = parameters[i] ?? DBNull.Value;
                command.Parameters.Add(p);
            }
        }

        internal List<object> GetObjects(Type type, CriteriaOperator criteria)
        {
            var ci = Dictionary.GetClassInfo(type);
            var objects = new List<object>();
            // Every row of the table is read and the criteria is applied in memory, where XPO puts
            // it into the SQL query. Uncommitted new objects of exactly this type are added after
            // the stored rows.
            foreach (var row in Query(Select(ci) + $" ORDER BY [{ci.KeyProperty.MappingField}]"))
                objects.Add(Load(ci, row));
            objects.AddRange(newObjects.Where(o => o.GetType() == type));
            return objects.Where(o => o != null && !((PersistentBase)o).IsDeleted && (criteria is null || criteria.Fit(o))).ToList();
        }

        PersistentBase GetObjectByKey(Type type, int key)
        {
            if (identityMap.TryGetValue((type, key), out PersistentBase obj))
                return obj.IsDeleted ? null : obj;
            var ci = Dictionary.GetClassInfo(type);
            var rows = Query(Select(ci) + $" WHERE [{ci.KeyProperty.MappingField}] = @p0", key);
            return rows.Count == 0 ? null : Load(ci, rows[0]);
        }

        static string Select(XPClassInfo ci)
        {
            return "SELECT " + string.Join(", ", Columns(ci).Select(m => $"[{m.MappingField}]")) + $" FROM [{ci.TableName}]";
        }

        // The key first, then the other persistent members.
        static List<XPMemberInfo> Columns(XPClassInfo ci)
        {
            return ci.PersistentProperties.Where(m => !m.IsKey).Prepend(ci.KeyProperty).ToList();
        }

        // Builds the object of a stored row, or gives the one this session already holds.
        PersistentBase Load(XPClassInfo ci, object[] row)
        {
            int key = Convert.ToInt32(row[0]);
            if (identityMap.TryGetValue((ci.ClassType, key), out PersistentBase obj))
                return obj;
            IsLoadingObject = true;
            try
            {
                obj = (PersistentBase)Activator.CreateInstance(ci.ClassType, this);
            }
            finally
            {
                IsLoadingObject = false;
            }
            identityMap[(ci.ClassType, key)] = obj;
            var columns = Columns(ci);
            for (int i = 0; i < columns.Count; i++)
                columns[i].Property.SetValue(obj, FromColumn(columns[i], row[i]));
            obj.IsLoading = false;
            return obj;
        }

        object FromColumn(XPMemberInfo m, object value)
        {
            Type type = Nullable.GetUnderlyingType(m.Property.PropertyType) ?? m.Property.PropertyType;
            if (value == null || value == DBNull.Value)
                return type.IsValueType && Nullable.GetUnderlyingType(m.Property.PropertyType) == null ? Activator.CreateInstance(type) : null;
            if (m.ReferenceType != null)
                return GetObjectByKey(type, Convert.ToInt32(value));
            if (type.IsEnum)
                return Enum.ToObject(type, Convert.ToInt64(value));
            if (type == typeof(DateTime))
                return DateTime.ParseExact((string)value, DateFormat, CultureInfo.InvariantCulture);
            if (type == typeof(Guid))
                return Guid.Parse((string)value);
            if (type == typeof(decimal))
                return decimal.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture);
            if (type == typeof(bool))
                return Convert.ToInt64(value) != 0;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        static object ToColumn(object value)
        {
            switch (value)
            {
                case null:
                    return DBNull.Value;
                case PersistentBase reference:
                    return Key(reference);
                case Enum e:
                    return Convert.ToInt64(e);
                case DateTime d:
                    return d.ToString(DateFormat, CultureInfo.InvariantCulture);
                case decimal m:
                    return m.ToString(CultureInfo.InvariantCulture);
                case Guid g:
                    return g.ToString();
                default:
                    return value;
            }
        }

        static object Key(PersistentBase obj)
        {
            var ci = obj.Session.Dictionary.GetClassInfo(obj.GetType());
            return ci.KeyProperty.Property.GetValue(obj);
        }

        public void CommitChanges()
        {
            foreach (var obj in newObjects.Concat(changedObjects).Where(o => !o.IsDeleted).ToList())
                obj.RaiseSaving();
            var inserts = newObjects.Where(o => !o.IsDeleted).ToList();
            // Objects that others refer to are inserted first, so that their keys can be stored.
            var ordered = new List<PersistentBase>();
            while (inserts.Count > 0)
            {
                var next = inserts.FirstOrDefault(o => !References(o).Any(r => r != o && inserts.Contains(r))) ?? inserts[0];
                inserts.Remove(next);
                ordered.Add(next);
            }
            var typeIds = ordered.Select(o => o.GetType()).Distinct().ToDictionary(t => t, ObjectTypeId);
            using (var connection = Provider.Open())
            using (var transaction = connection.BeginTransaction())
            {
                foreach (var obj in ordered)
                    Insert(connection, obj, typeIds[obj.GetType()]);
                foreach (var obj in changedObjects.Where(o => !newObjects.Contains(o)))
                {
                    var ci = Dictionary.GetClassInfo(obj.GetType());
                    var members = ci.PersistentProperties.Where(m => !m.IsKey).ToList();
                    string sql = obj.IsDeleted
                        ? $"DELETE FROM [{ci.TableName}] WHERE [{ci.KeyProperty.MappingField}] = @p{members.Count}"
                        : $"UPDATE [{ci.TableName}] SET " + string.Join(", ", members.Select((m, i) => $"[{m.MappingField}] = @p{i}")) + $" WHERE [{ci.KeyProperty.MappingField}] = @p{members.Count}";
                    Run(connection, sql, members.Select(m => ToColumn(m.Property.GetValue(obj))).Append(Key(obj)).ToArray());
                }
                transaction.Commit();
            }
            foreach (var obj in changedObjects.Where(o => o.IsDeleted))
                identityMap.Remove((obj.GetType(), Convert.ToInt32(Key(obj))));
            newObjects.Clear();
            changedObjects.Clear();
        }

        IEnumerable<PersistentBase> References(PersistentBase obj)
        {
            return Dictionary.GetClassInfo(obj.GetType()).PersistentProperties.Where(m => m.ReferenceType != null)
                .Select(m => m.Property.GetValue(obj) as PersistentBase).Where(r => r != null);
        }

        void Insert(DbConnection connection, PersistentBase obj, int? objectType)
        {
            var ci = Dictionary.GetClassInfo(obj.GetType());
            var members = ci.PersistentProperties.Where(m => !m.IsKey).ToList();
            var values = members.Select(m => ToColumn(m.Property.GetValue(obj))).Append(objectType).ToArray();
            string sql = $"INSERT INTO [{ci.TableName}] (" + string.Join(", ", members.Select(m => $"[{m.MappingField}]").Append("[ObjectType]"))
                + ") VALUES (" + string.Join(", ", values.Select((v, i) => "@p" + i)) + "); SELECT last_insert_rowid()";
            int key = Convert.ToInt32(Run(connection, sql, values));
            obj.IsLoading = true;
            ci.KeyProperty.Property.SetValue(obj, key);
            obj.IsLoading = false;
            identityMap[(obj.GetType(), key)] = obj;
        }

        static object Run(DbConnection connection, string sql, object[] values)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                AddParameters(command, values);
                return command.ExecuteScalar();
            }
        }
    }

    /// <summary>
    /// This behaves exactly as Session here, since every session of this stub holds changes until
    /// CommitChanges. In XPO, that deferral is what sets UnitOfWork apart from a plain Session,
    /// which saves objects one by one.
    /// </summary>
    public class UnitOfWork : Session
    {
        public UnitOfWork(IDataLayer layer) : base(layer)
        {
        }
    }
}
