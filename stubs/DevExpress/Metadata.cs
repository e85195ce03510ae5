// Stand-in for the DevExpress XPO metadata classes (outside code not served here): class and
// member information read by reflection from the persistent classes and their attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DevExpress.Data.Filtering;

namespace DevExpress.Xpo
{
    /// <summary>
    /// Only classes take this attribute here, and MappingField never reads it, so a column always
    /// has its property's name. XPO also lets [Persistent] on a property give the column another
    /// name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PersistentAttribute : Attribute
    {
        public PersistentAttribute(string mapTo)
        {
            MapTo = mapTo;
        }

        public string MapTo { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
        /// <summary>
        /// autoGenerate is ignored, because Session creates every key column as AUTOINCREMENT and
        /// sets the key from the insert. In XPO, false leaves the key to the caller.
        /// </summary>
        public KeyAttribute(bool autoGenerate)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class)]
    public class NonPersistentAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class AssociationAttribute : Attribute
    {
        public AssociationAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PersistentAliasAttribute : Attribute
    {
        public PersistentAliasAttribute(string aliasExpression)
        {
            AliasExpression = aliasExpression;
        }

        public string AliasExpression { get; }
    }
}

namespace DevExpress.Xpo.Metadata
{
    public enum MapInheritanceType
    {
        OwnTable,
        ParentTable
    }

    public abstract class XPDictionary
    {
        readonly Dictionary<Type, XPClassInfo> classes = new Dictionary<Type, XPClassInfo>();

        public ICollection Classes
        {
            get
            {
                lock (classes)
                    return classes.Values.ToList();
            }
        }

        public XPClassInfo GetClassInfo(Type type)
        {
            lock (classes)
            {
                if (!classes.TryGetValue(type, out XPClassInfo ci))
                {
                    ci = new XPClassInfo(this, type);
                    classes.Add(type, ci);
                }
                return ci;
            }
        }

        public object GetDataStoreSchema(params Assembly[] assemblies)
        {
            // This gives the table names as a string array, where XPO gives table descriptions
            // (DBTable objects).
            return PersistentTypes(assemblies).Select(t => GetClassInfo(t).TableName).ToArray();
        }

        internal static IEnumerable<Type> PersistentTypes(Assembly[] assemblies)
        {
            return assemblies.SelectMany(a => a.GetTypes())
                .Where(t => t.IsClass && !t.IsGenericTypeDefinition && t.IsSubclassOf(typeof(PersistentBase)));
        }
    }

    public class ReflectionDictionary : XPDictionary
    {
    }

    public class XPTypeInfo
    {
        public bool IsPersistent { get; protected set; }
    }

    public class XPClassInfo : XPTypeInfo
    {
        readonly XPDictionary dictionary;
        List<XPMemberInfo> members;

        internal XPClassInfo(XPDictionary dictionary, Type type)
        {
            this.dictionary = dictionary;
            ClassType = type;
            IsPersistent = type.IsSubclassOf(typeof(PersistentBase)) && type.GetCustomAttribute<NonPersistentAttribute>() == null;
        }

        public Type ClassType { get; }

        public string FullName => ClassType.FullName;

        public bool IsAbstract => ClassType.IsAbstract;

        public string TableName => ClassType.GetCustomAttribute<PersistentAttribute>()?.MapTo ?? ClassType.Name;

        // Every persistent class keeps its own table; abstract bases lend their columns to it.
        public MapInheritanceType TableMapType => MapInheritanceType.OwnTable;

        public XPClassInfo BaseClass => ClassType.BaseType.IsSubclassOf(typeof(PersistentBase)) ? dictionary.GetClassInfo(ClassType.BaseType) : null;

        public XPMemberInfo KeyProperty => Members.First(m => m.IsKey);

        public IEnumerable ObjectProperties => PersistentProperties.Where(m => m.ReferenceType != null).ToList();

        public Attribute FindAttributeInfo(Type attributeType)
        {
            return ClassType.GetCustomAttribute(attributeType, true);
        }

        public XPMemberInfo GetMember(string memberName)
        {
            return Members.FirstOrDefault(m => m.Name == memberName);
        }

        internal IEnumerable<XPMemberInfo> PersistentProperties => Members.Where(m => m.IsPersistent);

        internal List<XPMemberInfo> Members
        {
            get
            {
                if (members == null)
                {
                    var list = new List<XPMemberInfo>();
                    for (Type t = ClassType; t != typeof(PersistentBase) && t != null; t = t.BaseType)
                    {
                        foreach (var p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                        {
                            if (p.GetIndexParameters().Length == 0 && !list.Any(m => m.Name == p.Name))
                                list.Add(new XPMemberInfo(dictionary, p));
                        }
                    }
                    members = list;
                }
                return members;
            }
        }
    }

    public class XPMemberInfo
    {
        readonly XPDictionary dictionary;

        internal XPMemberInfo(XPDictionary dictionary, PropertyInfo property)
        {
            this.dictionary = dictionary;
            Property = property;
        }

        internal PropertyInfo Property { get; }

        internal string Name => Property.Name;

        public string MappingField => Property.Name;

        public bool IsAliased => Property.GetCustomAttribute<PersistentAliasAttribute>() != null;

        public XPClassInfo ReferenceType => Property.PropertyType.IsSubclassOf(typeof(PersistentBase)) ? dictionary.GetClassInfo(Property.PropertyType) : null;

        public Type StorageType => ReferenceType?.KeyProperty.StorageType ?? Nullable.GetUnderlyingType(Property.PropertyType) ?? Property.PropertyType;

        internal bool IsKey => Property.GetCustomAttribute<KeyAttribute>() != null;

        internal string AssociationName => Property.GetCustomAttribute<AssociationAttribute>()?.Name;

        internal bool IsPersistent => Property.CanRead && Property.CanWrite && !IsAliased
            && Property.GetCustomAttribute<NonPersistentAttribute>() == null
            && (ReferenceType != null || SqlType(Property.PropertyType) != null);

        public Attribute GetAttributeInfo(Type attributeType)
        {
            return Property.GetCustomAttribute(attributeType, true);
        }

        internal static string SqlType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type.IsEnum || type == typeof(int) || type == typeof(short) || type == typeof(byte) || type.IsSubclassOf(typeof(PersistentBase)))
                return "INT";
            if (type == typeof(long))
                return "BIGINT";
            if (type == typeof(bool))
                return "BIT";
            if (type == typeof(double) || type == typeof(float))
                return "FLOAT";
            if (type == typeof(DateTime))
                return "DATETIME";
            if (type == typeof(Guid))
                return "UNIQUEIDENTIFIER";
            // Decimals are kept as text so that they come back exactly.
            if (type == typeof(string) || type == typeof(decimal))
                return "TEXT";
            return null;
        }
    }
}

namespace DevExpress.Xpo.Metadata.Helpers
{
    public static class CriteriaTypeResolver
    {
        public static Type ResolveType(XPClassInfo objectInfo, CriteriaOperator criteria)
        {
            Type type = objectInfo.ClassType;
            // Only a property path is resolved here. Any other criteria fails the cast, and a name
            // with no matching property fails on null, whereas XPO resolves the type of any
            // criteria.
            foreach (string part in ((OperandProperty)criteria).PropertyName.Split('.'))
                type = CriteriaOperator.FindProperty(type, part).PropertyType;
            return type;
        }
    }
}
