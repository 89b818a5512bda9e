using System;

namespace RemoteServer.Objects
{
    /// <summary>
    /// One type covers every stream-reading failure; the cases differ only by message and inner
    /// exception, with no subclass or code to tell them apart.
    /// </summary>
    public class ObjectsException : Exception
    {
        public ObjectsException(String message)
            : base(message) { }

        public ObjectsException(String message, Exception ex)
            : base(message, ex) { }

        internal static ObjectsException EndOfStream(Exception ex)
        {
            return new ObjectsException("Unexpected end of stream.", ex);
        }

        internal static ObjectsException UnknownIO(Exception ex)
        {
            return new ObjectsException("Unknown IO exception.", ex);
        }

        internal static ObjectsException String(Exception ex)
        {
            return new ObjectsException("Exception occured while reading string.", ex);
        }

        /// <summary>
        /// This takes no cause, so the error carries no inner exception.
        /// </summary>
        internal static ObjectsException UnknownToken()
        {
            return new ObjectsException("Unknown token type.");
        }
    }
}
