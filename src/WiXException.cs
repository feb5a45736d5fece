/*
 * A distinct exception type that callers can catch separately; the protected constructor lets the
 * serializable type be rebuilt from serialized data.
 */
using System;

namespace RennoNia
{
    [Serializable]
    public class WiXException : Exception
    {
        public WiXException() { }
        public WiXException(string message) : base(message) { }
        public WiXException(string message, Exception innerException) : base(message, innerException) { }
        protected WiXException(
            System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
