/*
 * Byte-backed type tags, END being 0 and NUMBER 9, so each fits one byte.
 */
namespace RemoteServer.Objects.Binary
{
    internal enum Token : byte
    {
       END=0,
       ROOT=1,
       DICTIONARY=2,
       INTEGER=3,
       BOOLEAN=4,
       STRING=5,
       ARRAY=6,
       BINARY=7,
       BYTE=8,
       NUMBER=9
    }
}
