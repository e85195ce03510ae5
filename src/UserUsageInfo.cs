/*
 * Holds three active-user counts filled by AuthHelper.GetUserUsage: users allowed to log in,
 * technicians and salespeople. Each count defaults to 0, and the counts can overlap.
 */
using DevExpress.Xpo;
using Expand.Data.Objects;
using Expand.Extensions;
using DevExpress.Xpo.DB;
using DevExpress.Data.Filtering;
using System.Diagnostics.Tracing;
using Microsoft.VisualBasic;
using DevExpress.Xpo.DB.Exceptions;

namespace Expand.Data
{
    public class UserUsageInfo
    {
        int fLoginUsers;
        int fTechUsers;
        int fSalesUsers;
        /// <summary>
        /// Counts users with AllowLogin set who are not inactive.
        /// </summary>
        public int LoginUsers
        {
            get
            {
                return fLoginUsers;
            }
            set
            {
                fLoginUsers = value;
            }
        }
        public int TechUsers
        {
            get
            {
                return fTechUsers;
            }
            set
            {
                fTechUsers = value;
            }
        }
        public int SalesUsers
        {
            get
            {
                return fSalesUsers;
            }
            set
            {
                fSalesUsers = value;
            }
        }
    }
}
