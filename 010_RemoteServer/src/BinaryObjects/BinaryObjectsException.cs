using System;

namespace RemoteServer.BinaryObjects
{
    /// <summary>
    /// One type covers every stream-reading failure; the cases differ only by message and inner
    /// exception, with no subclass or code to tell them apart.
    /// </summary>
    public class BinaryObjectsException : Exception
    {
        public BinaryObjectsException(String message)
            : base(message) { }

        public BinaryObjectsException(String message, Exception ex)
            : base(message, ex) { }

        internal static BinaryObjectsException EndOfStream(Exception ex)
        {
            return new BinaryObjectsException("Unexpected end of stream.", ex);
        }

        internal static BinaryObjectsException UnknownIO(Exception ex)
        {
            return new BinaryObjectsException("Unknown IO exception.", ex);
        }

        internal static BinaryObjectsException String(Exception ex)
        {
            return new BinaryObjectsException("Exception occured while reading string.", ex);
        }

        /// <summary>
        /// This takes no cause, so the error carries no inner exception.
        /// </summary>
        internal static BinaryObjectsException UnknownToken()
        {
            return new BinaryObjectsException("Unknown token type.");
        }
    }
}
