/*
 * Exception type with no fields of its own; every constructor passes its arguments unchanged to
 * Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Expand.Data.Objects
{
    [Serializable]
    public class CommissionClawbackExistsException : Exception
    {
        public CommissionClawbackExistsException()
        {
        }

        public CommissionClawbackExistsException(string message) : base(message)
        {
        }

        public CommissionClawbackExistsException(string message, Exception innerException) : base(message,
            innerException)
        {
        }

        /// <summary>
        /// Serialization constructor for the Serializable pattern; the base class restores the
        /// message and inner exception from info.
        /// </summary>
        protected CommissionClawbackExistsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
