/*
 * Exception type with no extra state; it differs from CommissionClawbackExistsException only in
 * its type, so callers can catch the two cases in separate handlers.
 */
using System;
using System.Runtime.Serialization;

namespace Expand.Data.Objects
{
    [Serializable]
    public class CommissionClawbackInvalidTypeException : Exception
    {
        public CommissionClawbackInvalidTypeException()
        {
        }

        public CommissionClawbackInvalidTypeException(string message) : base(message)
        {
        }

        public CommissionClawbackInvalidTypeException(string message, Exception innerException) : base(message,
            innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data; the base class reads the stored message and
        /// inner exception.
        /// </summary>
        protected CommissionClawbackInvalidTypeException(SerializationInfo info, StreamingContext context) : base(
            info, context)
        {
        }
    }
}
