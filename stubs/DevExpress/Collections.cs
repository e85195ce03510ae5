// Stand-in for the DevExpress XPO collections and views (outside code not served here): the
// objects of a class that fit a criteria, sorted in memory, loaded on first use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public enum SortingDirection
    {
        Ascending
    }

    public class SortProperty
    {
        public SortProperty(CriteriaOperator property, SortingDirection direction)
        {
            // This stub drops the direction argument, and its SortingDirection has only Ascending,
            // unlike XPO, which also sorts descending.
            Property = property;
        }

        internal CriteriaOperator Property { get; }
    }

    public class SortingCollection : List<SortProperty>
    {
        internal IEnumerable<object> Sort(IEnumerable<object> objects)
        {
            var list = objects.ToList();
            // Ascending is the only direction. A stable sort, last key first, gives the order of all keys
            // together.
            foreach (var sort in Enumerable.Reverse(this))
                list = list.OrderBy(o => sort.Property.Evaluate(o), Comparer<object>.Create(CriteriaOperator.Compare)).ToList();
            return list;
        }
    }

    interface IAssociationCollection
    {
        void Sync(object item, bool add);
    }

    public class XPCollection<T> : IEnumerable<T>, IAssociationCollection
    {
        readonly Session session;
        readonly PersistentBase owner;
        readonly PropertyInfo backReference;
        List<T> items;
        CriteriaOperator criteria;

        public XPCollection(Session session)
        {
            this.session = session;
        }

        internal XPCollection(Session session, PersistentBase owner, PropertyInfo backReference)
        {
            this.session = session;
            this.owner = owner;
            this.backReference = backReference;
            criteria = new BinaryOperator(backReference.Name, owner);
        }

        public CriteriaOperator Criteria
        {
            get { return criteria; }
            set
            {
                criteria = value;
                items = null;
            }
        }

        public SortingCollection Sorting { get; } = new SortingCollection();

        public int TopReturnedObjects { get; set; }

        List<T> Items
        {
            get
            {
                if (items == null)
                {
                    var objects = Sorting.Sort(session.GetObjects(typeof(T), criteria));
                    items = (TopReturnedObjects > 0 ? objects.Take(TopReturnedObjects) : objects).Cast<T>().ToList();
                }
                items.RemoveAll(o => ((PersistentBase)(object)o).IsDeleted);
                return items;
            }
        }

        public int Count => Items.Count;

        public T this[int index] => Items[index];

        // In an association, setting the item's reference to the owner puts it into this collection.
        public void Add(T item)
        {
            if (owner != null)
                backReference.SetValue(item, owner);
            else
                Items.Add(item);
        }

        void IAssociationCollection.Sync(object item, bool add)
        {
            if (items == null)
                return;
            if (!add)
                items.Remove((T)item);
            else if (!items.Contains((T)item))
                items.Add((T)item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ViewProperty
    {
        public ViewProperty(string name, CriteriaOperator property)
        {
            Name = name;
            Property = property;
        }

        public string Name { get; }

        public CriteriaOperator Property { get; }

        public bool Fetch { get; set; } = true;
    }

    public class ViewPropertiesCollection : List<ViewProperty>
    {
    }

    public class ViewRecord
    {
        readonly object[] values;

        internal ViewRecord(object[] values)
        {
            this.values = values;
        }

        public object this[int index] => values[index];
    }

    public class XPView : IEnumerable, IDisposable
    {
        readonly Type objectType;
        List<ViewRecord> records;
        CriteriaOperator criteria;
        CriteriaOperator filter;

        public XPView(Session session, Type objType)
        {
            Session = session;
            objectType = objType;
        }

        public Session Session { get; }

        public XPClassInfo ObjectClassInfo => Session.Dictionary.GetClassInfo(objectType);

        public ViewPropertiesCollection Properties { get; } = new ViewPropertiesCollection();

        public SortingCollection Sorting { get; } = new SortingCollection();

        public CriteriaOperator Criteria
        {
            get { return criteria; }
            set
            {
                criteria = value;
                records = null;
            }
        }

        public CriteriaOperator Filter
        {
            get { return filter; }
            set
            {
                filter = value;
                records = null;
            }
        }

        public void AddProperty(ViewProperty property)
        {
            Properties.Add(property);
            records = null;
        }

        List<ViewRecord> Records
        {
            get
            {
                if (records == null)
                {
                    var fetched = Properties.Where(p => p.Fetch).ToList();
                    records = Sorting.Sort(Session.GetObjects(objectType, new GroupOperator(criteria, filter)))
                        .Select(o => new ViewRecord(fetched.Select(p => p.Property.Evaluate(o)).ToArray())).ToList();
                }
                return records;
            }
        }

        // Loads on a worker thread and calls back through the caller's synchronization context,
        // as a form's thread would get it.
        public bool LoadAsync(Action<ICollection[], Exception> callback)
        {
            var context = SynchronizationContext.Current ?? new SynchronizationContext();
            records = null;
            Task.Run(() =>
            {
                Exception error = null;
                try
                {
                    _ = Records;
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                context.Post(_ => callback(error == null ? new ICollection[] { records } : null, error), null);
            });
            return true;
        }

        public IEnumerator GetEnumerator()
        {
            return Records.GetEnumerator();
        }

        public void Dispose()
        {
            records = null;
        }
    }
}
