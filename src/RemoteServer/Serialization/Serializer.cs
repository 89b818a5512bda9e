/*
 * Base for serializers: holds a Traverser, and Serialize only walks the object, so output comes
 * from subclasses.
 */
using System.IO;

namespace RemoteServer.Serialization
{
	public abstract class Serializer
	{
		protected Traverser traverser;

		public Serializer(Traverser traverser)
		{
			this.traverser = traverser;
		}

		public virtual void Serialize(Stream stream, object o)
		{
			traverser.Traverse(o);
		}
	}
}
