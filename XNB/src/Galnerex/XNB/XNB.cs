/*
 * Declares two exception types that add no members of their own and only pass a message, an inner
 * exception or serialization data to Exception, so callers can tell the two failure kinds apart by
 * type alone.
 */
using Microsoft.Xna.Framework.Content;
using System;
using System.IO.Compression;
using Microsoft.Xna.Framework;

namespace Galnerex.XNB
{
    [System.Serializable]
    public class XNBParseException : Exception
    {
        public XNBParseException() { }
        public XNBParseException(string message) : base(message) { }
        public XNBParseException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// With the Serializable attribute, this protected constructor lets serialization rebuild
        /// the exception from SerializationInfo.
        /// </summary>
        protected XNBParseException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    [System.Serializable]
    public class XNBUnsupportedException : Exception
    {
        public XNBUnsupportedException() { }
        public XNBUnsupportedException(string message) : base(message) { }
        public XNBUnsupportedException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Same serialization constructor as in XNBParseException.
        /// </summary>
        protected XNBUnsupportedException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
