/*
 * Declares a delegate that maps any object to an integer hash.
 */
namespace RemoteServer
{
    public delegate int HasherFunction(object o);
}
