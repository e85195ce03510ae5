using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Expand.Data
{
    /// <summary>
    /// Read-only bindable list that joins the rows of several XPViews with matching properties into
    /// one list, exposing the first view's columns through ITypedList.
    /// </summary>
    public class ExpandViewUnion : BindingList<ViewRecord>, ITypedList, IDisposable
    {
        private List<XPView> views = new List<XPView>();
        /// <summary>
        /// Every view must have the same property count and names, in the same order, as the first
        /// view, so that records from all views line up by index.
        /// </summary>
        public void AddView(XPView view)
        {
            if (views.Count > 0)
            {
                if (view.Properties.Count != views[0].Properties.Count)
                {
                    throw new Exception("New views property count doesn't match");
                }
                else
                {
                    foreach (ViewProperty prop in view.Properties)
                    {
                        bool exists = false;
                        foreach (ViewProperty prop2 in views[0].Properties)
                        {

                            if ((prop.Name ?? "") == (prop2.Name ?? "") && view.Properties.IndexOf(prop) == views[0].Properties.IndexOf(prop2))
                            {
                                exists = true;
                            }
                        }

                        if (!exists)
                        {
                            throw new Exception("New view contains property not in current view");
                        }
                    }
                }
            }

            views.Add(view);
        }

        int LoadingCount;
        bool IsLoading;
        Exception LoadError;
        /// <summary>
        /// Raised with AsyncCompletedEventArgs, whose Error is the first failed load's exception.
        /// </summary>
        public event EventHandler LoadDataCompleted;

        /// <summary>
        /// Starts an async load for every view. IsLoading stops completions from finishing the
        /// union before every load has been started.
        /// </summary>
        private void LoadViews()
        {
            this.Clear();
            LoadError = null;
            // Here we issue asynchronous
            IsLoading = true;
            foreach (XPView view in this.views)
            {
                try
                {                    
                    LoadingCount += 1;
                    if (!view.LoadAsync(LoadViews_Complete))
                    {
                        // When LoadAsync returns false no callback will come, so the count is
                        // taken back.
                        LoadingCount -= 1;
                    }
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // The start loop counts as one more load, finished here, so loads that completed or
            // sent no callback while it ran still complete the union.
            LoadingCount += 1;
            IsLoading = false;
            LoadViews_Complete(null, null);
        }

        private void LoadViews_Complete(System.Collections.ICollection[] result, Exception ex)
        {
            // Records are copied only after the last pending load finishes, in the order the views
            // were added, and only when no load failed.
            LoadingCount -= 1;
            LoadError = LoadError ?? ex;
            if (!IsLoading & LoadingCount == 0)
            {
                if (LoadError == null)
                    foreach (XPView view in this.views)
                    {
                        foreach (ViewRecord record in view)
                        {
                            this.Add(record);
                        }
                    }

                LoadDataCompleted?.Invoke(this, new AsyncCompletedEventArgs(LoadError, false, null));
            }
        }

        public void LoadUnion()
        {
            LoadViews();
        }
        /// <summary>
        /// The Filter of every view: it narrows each view's own Criteria.
        /// </summary>
        public DevExpress.Data.Filtering.CriteriaOperator Criteria
        {
            get
            {
                if (views.Count > 0)
                {
                    return views[0].Filter;
                }
                return null;
            }
            set
            {
                foreach (XPView view in views)
                {
                    view.Filter = value;
                }
            }
        }

        private bool disposedValue; // To detect redundant calls

        /// <summary>
        /// Disposes each view's Session as well as the view, so views added here must not share a
        /// session that is still used elsewhere.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    foreach (XPView view in views)
                    {
                        view.Session.Dispose();
                        view.Dispose();
                    }
                }

                views = null;
                this.Clear();
            }
            disposedValue = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reads a column by its position in the ViewRecord. Nullable types are reported as their
        /// underlying type, for example int? as int.
        /// </summary>
        public sealed class ViewPropertyDescriptor : PropertyDescriptor
        {
            readonly int index;
            readonly Type reportedType;
            public ViewPropertyDescriptor(string name, Type type, int index) : base(name, new Attribute[0])
            {
                this.index = index;
                this.reportedType = Nullable.GetUnderlyingType(type);
                if (reportedType == null) reportedType = type;
            }

            public override bool IsReadOnly { get { return true; } }
            public override object GetValue(object component)
            {
                return ((ViewRecord)component)[index];
            }
            public override bool CanResetValue(object component)
            {
                return false;
            }
            public override void ResetValue(object component)
            {
            }
            public override void SetValue(object component, object value)
            {
                throw new NotSupportedException();
            }
            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
            public override Type PropertyType { get { return reportedType; } }
            public override Type ComponentType { get { return typeof(object[]); } }
        }

        /// <summary>
        /// Throws when no view has been added. Properties whose type cannot be resolved are skipped,
        /// but still use up their index.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            PropertyDescriptorCollection result = new PropertyDescriptorCollection(null);

            int index = 0;

            foreach (ViewProperty prop in views[0].Properties)
            {
                if (prop.Fetch)
                {
                    try
                    {
                        Type tp = DevExpress.Xpo.Metadata.Helpers.CriteriaTypeResolver.ResolveType(views[0].ObjectClassInfo, prop.Property);
                        result.Add(new ViewPropertyDescriptor(prop.Name, tp, index));
                    }
                    catch (Exception)
                    {
                    }
                    index += 1;
                }
            }

            return result;
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return "XPViewUnion";
        }
    }
}
