// Stand-in for the layout serializer: saves the [XtraSerializableProperty] properties of an object tree as XML and loads them back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace DevExpress.Utils.Serializing {
	public static class XmlLayoutSerializer {
		const string ItemName = "Item";
		const string TypeNameProperty = "TypeNameSerializable";
		public static void Save(object obj, Stream stream) {
			XElement root = new XElement("Layout");
			foreach(XtraPropertyInfo info in GetProperties(obj))
				root.Add(ToXml(info));
			root.Save(stream);
		}
		public static void Load(object obj, Stream stream) {
			SetProperties(obj, XElement.Load(stream).Elements().Select(FromXml).ToList());
		}
		static XElement ToXml(XtraPropertyInfo info) {
			XElement element = new XElement(info.Name, info.ChildProperties.Select(ToXml));
			if(info.Value != null)
				element.Value = (string)info.Value;
			return element;
		}
		static XtraPropertyInfo FromXml(XElement element) {
			XtraPropertyInfo info = new XtraPropertyInfo(element.Name.LocalName, element.HasElements ? null : element.Value);
			info.ChildProperties.AddRange(element.Elements().Select(FromXml));
			return info;
		}
		static List<XtraPropertyInfo> GetProperties(object obj) {
			List<XtraPropertyInfo> result = new List<XtraPropertyInfo>();
			foreach(PropertyInfo property in SerializableProperties(obj.GetType())) {
				object value = property.GetValue(obj, null);
				if(value == null || !ShouldSerialize(obj, property))
					continue;
				XtraPropertyInfo info = new XtraPropertyInfo(property.Name, null);
				if(!IsContent(property) && IsSimple(value.GetType()))
					info.Value = TypeDescriptor.GetConverter(value).ConvertToInvariantString(value);
				else if(value is IEnumerable && !(value is string)) {
					foreach(object item in (IEnumerable)value) {
						XtraPropertyInfo itemInfo = new XtraPropertyInfo(ItemName, null);
						itemInfo.ChildProperties.AddRange(GetProperties(item));
						info.ChildProperties.Add(itemInfo);
					}
				} else
					info.ChildProperties.AddRange(GetProperties(value));
				result.Add(info);
			}
			return result;
		}
		static void SetProperties(object obj, List<XtraPropertyInfo> infos) {
			Dictionary<string, PropertyInfo> properties = SerializableProperties(obj.GetType()).ToDictionary(p => p.Name);
			foreach(XtraPropertyInfo info in infos) {
				PropertyInfo property;
				if(!properties.TryGetValue(info.Name, out property))
					continue;
				bool writable = property.GetSetMethod() != null;
				if(property.PropertyType == typeof(object) || !IsContent(property) && IsSimple(property.PropertyType)) {
					if(writable && info.Value != null)
						property.SetValue(obj, ConvertFromString(property.PropertyType, (string)info.Value), null);
					continue;
				}
				object current = property.GetValue(obj, null);
				if(current is IList) {
					LoadCollection(obj, property, (IList)current, info);
					continue;
				}
				XtraPropertyInfo typeName = info[TypeNameProperty];
				object target = current;
				if(target == null || typeName != null && target.GetType().Name != (string)typeName.Value)
					target = CreateInstance(obj, property.PropertyType, typeName == null ? null : (string)typeName.Value);
				else if(writable && !IsContent(property))
					target = CreateInstance(obj, current.GetType(), null); // a saved value (a palette, say) is set anew, not written into the object the getter gives
				if(target == null)
					continue;
				SetProperties(target, info.ChildProperties);
				if(writable && target != current)
					property.SetValue(obj, target, null);
			}
		}
		static void LoadCollection(object owner, PropertyInfo property, IList list, XtraPropertyInfo info) {
			IXtraSupportDeserializeCollectionItem support = owner as IXtraSupportDeserializeCollectionItem;
			list.Clear();
			for(int i = 0; i < info.ChildProperties.Count; i++) {
				XtraPropertyInfo itemInfo = info.ChildProperties[i];
				XtraPropertyInfo typeName = itemInfo[TypeNameProperty];
				object item = support != null ? support.CreateCollectionItem(property.Name, new XtraItemEventArgs(owner, list, itemInfo, i))
					: CreateInstance(owner, ItemType(property.PropertyType), typeName == null ? null : (string)typeName.Value);
				if(item == null)
					continue;
				SetProperties(item, itemInfo.ChildProperties);
				itemInfo.Value = item;
				if(support != null)
					support.SetIndexCollectionItem(property.Name, new XtraSetItemIndexEventArgs(owner, list, itemInfo, i));
				else
					list.Add(item);
			}
		}
		static IEnumerable<PropertyInfo> SerializableProperties(Type type) {
			HashSet<string> names = new HashSet<string>();
			foreach(PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
				XtraSerializablePropertyAttribute attribute = GetAttribute(property);
				if(attribute != null && attribute.Visibility != XtraSerializationVisibility.Hidden && property.GetIndexParameters().Length == 0 && names.Add(property.Name))
					yield return property;
			}
		}
		static XtraSerializablePropertyAttribute GetAttribute(PropertyInfo property) {
			return (XtraSerializablePropertyAttribute)Attribute.GetCustomAttribute(property, typeof(XtraSerializablePropertyAttribute), true);
		}
		static bool IsContent(PropertyInfo property) {
			return GetAttribute(property).Visibility == XtraSerializationVisibility.Content;
		}
		static bool ShouldSerialize(object obj, PropertyInfo property) {
			MethodInfo method = FindMethod(obj.GetType(), "ShouldSerialize" + property.Name, Type.EmptyTypes);
			if(method != null)
				return (bool)method.Invoke(obj, null);
			method = FindMethod(obj.GetType(), "XtraShouldSerialize", new Type[] { typeof(string) });
			if(method != null && !(bool)method.Invoke(obj, new object[] { property.Name }))
				return false;
			DefaultValueAttribute defaultValue = (DefaultValueAttribute)Attribute.GetCustomAttribute(property, typeof(DefaultValueAttribute), true);
			return defaultValue == null || !Equals(defaultValue.Value, property.GetValue(obj, null));
		}
		static MethodInfo FindMethod(Type type, string name, Type[] parameters) {
			for(; type != null; type = type.BaseType) {
				MethodInfo method = type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
				if(method != null && method.ReturnType == typeof(bool))
					return method;
			}
			return null;
		}
		static bool IsSimple(Type type) {
			TypeConverter converter = TypeDescriptor.GetConverter(type);
			return type == typeof(string) || type != typeof(object) && converter.CanConvertFrom(typeof(string)) && converter.CanConvertTo(typeof(string));
		}
		static object ConvertFromString(Type type, string text) {
			if(type == typeof(object) || type == typeof(string))
				return text;
			return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
		}
		static Type ItemType(Type collectionType) {
			Type list = collectionType.IsGenericType && collectionType.GetGenericTypeDefinition() == typeof(IList<>) ? collectionType
				: collectionType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
			return list == null ? typeof(object) : list.GetGenericArguments()[0];
		}
		static object CreateInstance(object owner, Type baseType, string typeName) {
			Type type = baseType;
			if(typeName != null && baseType.Name != typeName)
				type = new Assembly[] { owner.GetType().Assembly, baseType.Assembly }.SelectMany(a => a.GetTypes())
					.FirstOrDefault(t => t.Name == typeName && baseType.IsAssignableFrom(t));
			if(type == null || type.IsAbstract || type.IsInterface)
				return null;
			return Activator.CreateInstance(type, true);
		}
	}
}
