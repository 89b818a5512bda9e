/*
 * Writes an object as indented UTF-8 XML by turning Traverser events into XmlTextWriter calls.
 * Serialize opens the writer on the stream, and the base walk then fires Begin (document and root
 * element), BeginDeep and EndDeep around nested elements, Value for leaf elements, and End to
 * close the document. Values that are not strings get a type attribute holding their runtime type
 * name.
 */
using System;
using System.IO;
using System.Xml;

namespace RemoteServer.Serialization
{
	public class XmlSerializer : Serializer
	{
		/// <summary>
		/// Set only while Serialize runs; every event handler writes through it, so they depend on
		/// Serialize having opened it first.
		/// </summary>
		XmlTextWriter xml;

		public XmlSerializer(Traverser traverser)
			: base(traverser)
		{
			traverser.Begin += new Action(traverser_Begin);
			traverser.End += new Action(traverser_End);
			traverser.BeginDeep += new Action<string, object>(traverser_BeginDeep);
			traverser.EndDeep += new Action<string, object>(traverser_EndDeep);
			traverser.Value += new Action<string, object>(traverser_Value);
			traverser.BeginEnumerableEntry += new Action(traverser_BeginEnumerableEntry);
			traverser.EndEnumerableEntry += new Action(traverser_EndEnumerableEntry);
		}

		public override void Serialize(Stream stream, object o)
		{
			using (xml = new XmlTextWriter(stream, System.Text.Encoding.UTF8))
			{				
				xml.Formatting = Formatting.Indented;

				base.Serialize(stream, o);
			}
		}

		void traverser_EndEnumerableEntry()
		{
		}

		void traverser_BeginEnumerableEntry()
		{
		}

		void traverser_BeginDeep(string name, object value)
		{
			xml.WriteStartElement(name);
			if (!(value is string))
				xml.WriteAttributeString("type", value.GetType().ToString());
		}

		void traverser_EndDeep(string name, object value)
		{
			xml.WriteEndElement();
		}

		void traverser_Value(string name, object value)
		{
			xml.WriteStartElement(name);

			if (!(value is string))
				xml.WriteAttributeString("type", value.GetType().ToString());

			xml.WriteString(value.ToString());
			xml.WriteEndElement();
		}

		void traverser_End()
		{
			xml.WriteEndDocument();
		}

		void traverser_Begin()
		{
			xml.WriteStartDocument();
			xml.WriteStartElement("root");
		}
	}
}
