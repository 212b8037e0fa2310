// Stand-in for the layout serializer's helpers: recreate a saved collection item by its type name, check a stream holds XML.
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using DevExpress.Utils.Serializing;

namespace DevExpress.Utils.Serializing.Helpers {
	public static class XtraSerializingUtils {
		public static object GetContentPropertyInstance(XtraItemEventArgs e, Assembly assembly, string publicNamespace) {
			XtraPropertyInfo typeName = e.Item == null ? null : e.Item["TypeNameSerializable"];
			if(typeName == null || string.IsNullOrEmpty(typeName.Value as string))
				return null;
			Type type = assembly.GetType(publicNamespace + "." + typeName.Value, false);
			return type == null ? null : Activator.CreateInstance(type, true);
		}
	}
}

namespace DevExpress.Utils {
	public static class XtraSerializingHelper {
		public static bool IsValidXml(Stream stream) {
			try {
				using(XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { CloseInput = false }))
					while(reader.Read()) { }
				return true;
			} catch(XmlException) {
				return false;
			}
		}
	}
}
