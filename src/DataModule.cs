using System;

namespace Expand.Data
{
    public static class DataModule
    {
        /// <summary>
        /// Creates a session for the given user id; set by the DbLayer once its data layer is built.
        /// </summary>
        public static Func<int, ExpandSession> OnCreateSession { get; set; }
    }
}
