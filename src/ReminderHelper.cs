using System.Collections.Generic;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace Expand.Data
{
    public static class ReminderHelper
    {
        /// <summary>
        /// The note columns shown in a reminder view.
        /// </summary>
        public static IEnumerable<ViewProperty> GetViewProperties()
        {
            foreach (string name in new[] { "ReminderDue", "Subject", "Description" })
            {
                yield return new ViewProperty(name, new OperandProperty(name));
            }
        }
    }
}
