using System;
using System.IO;

namespace Evmeria.Framework.Messaging
{
	/// <summary>
	/// Turns an object into XML text and back, through System.Xml.Serialization.
	/// </summary>
	public class XmlSerializer
	{
		public static string Serialize(object value)
		{
			StringWriter writer = new StringWriter();
			new System.Xml.Serialization.XmlSerializer(value.GetType()).Serialize(writer, value);
			return writer.ToString();
		}

		public static object Deserialize(string xml, Type type)
		{
			return new System.Xml.Serialization.XmlSerializer(type).Deserialize(new StringReader(xml));
		}
	}
}
