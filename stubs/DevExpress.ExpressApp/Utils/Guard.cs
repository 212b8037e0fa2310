// Stand-in for the framework's argument checks (Guard) and reflection/caption helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DevExpress.ExpressApp.DC;

namespace DevExpress.ExpressApp {
	// The same checks under the name that code in the DevExpress.ExpressApp namespaces finds first.
	public sealed class Guard : Utils.Guard {
		Guard() { }
	}
}

namespace DevExpress.ExpressApp.Utils {
	public class Guard {
		protected Guard() { }
		public static void ArgumentNotNull(object value, string name) {
			if(value == null) throw new ArgumentNullException(name);
		}
		public static void ArgumentNotNullOrEmpty(string value, string name) {
			if(string.IsNullOrEmpty(value)) throw new ArgumentException("The '" + name + "' argument is null or empty.", name);
		}
		public static ArgumentOutOfRangeException CreateArgumentOutOfRangeException(object value, string name) {
			return new ArgumentOutOfRangeException(name, value, null);
		}
		public static void TypeArgumentIs(Type expectedType, Type actualType, string name) {
			if(actualType == null || !expectedType.IsAssignableFrom(actualType))
				throw new ArgumentException("The '" + name + "' type (" + (actualType == null ? "null" : actualType.FullName) + ") does not derive from " + expectedType.FullName + ".", name);
		}
		public static void CheckObjectFromObjectSpace(IObjectSpace objectSpace, object obj) {
			if(obj != null && objectSpace != null && !objectSpace.Contains(obj))
				throw new ArgumentException("The object does not belong to the object space.");
		}
	}
}

namespace DevExpress.ExpressApp.Utils.Reflection {
	public static class TypeHelper {
		public static object CreateInstance(Type type, params object[] args) {
			return Activator.CreateInstance(type, args);
		}
		public static Type GetType(string typeName) { return ReflectionHelper.GetType(typeName); }
	}
}

namespace DevExpress.ExpressApp.Utils {

	public static class ReflectionHelper {
		public static Type FindType(string typeName) {
			if(string.IsNullOrEmpty(typeName)) return null;
			Type type = Type.GetType(typeName, false);
			if(type != null) return type;
			foreach(var assembly in AppDomain.CurrentDomain.GetAssemblies()) {
				type = assembly.GetType(typeName, false);
				if(type != null) return type;
			}
			return null;
		}
		public static Type GetType(string typeName) {
			Type type = FindType(typeName);
			if(type == null) throw new TypeLoadException("Cannot find the '" + typeName + "' type.");
			return type;
		}
	}

	public enum CompoundNameConvertStyle { SplitAndCapitalization, DoNotCovert }

	public static partial class CaptionHelper {
		public static string ConvertCompoundName(string name) {
			if(string.IsNullOrEmpty(name)) return name;
			var result = new StringBuilder();
			for(int i = 0; i < name.Length; i++) {
				char c = name[i];
				if(i > 0 && char.IsUpper(c) && (char.IsLower(name[i - 1]) || (i + 1 < name.Length && char.IsLower(name[i + 1]) && char.IsUpper(name[i - 1]))))
					result.Append(' ');
				result.Append(i == 0 ? char.ToUpper(c) : c);
			}
			return result.ToString().Replace('_', ' ');
		}
		public static string GetMemberCaption(IMemberInfo memberInfo) {
			return memberInfo == null ? string.Empty : memberInfo.DisplayName;
		}
		public static string GetMemberCaption(Type type, string memberName) {
			IMemberInfo member = XafTypesInfo.Instance.FindTypeInfo(type).FindMember(memberName);
			return member != null ? GetMemberCaption(member) : ConvertCompoundName(memberName);
		}
		public static string GetClassCaption(string typeName) {
			ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(typeName);
			return typeInfo != null ? ConvertCompoundName(typeInfo.Name) : typeName;
		}
		public static string GetLocalizedText(string groupPath, string itemName) { return FindLocalizedText(groupPath, itemName) ?? ConvertCompoundName(itemName); }
		/// <summary>
		/// This overload skips the localization lookup that the two-argument overload makes and
		/// always formats the split item name, whereas the framework's looks the text up in the
		/// localization group before formatting it.
		/// </summary>
		public static string GetLocalizedText(string groupPath, string itemName, params object[] args) {
			return string.Format(ConvertCompoundName(itemName), args);
		}
	}

	public static class EnumDescriptor {
		// Adds one localization item (caption) per value of the enumeration to the group node.
		public static void GenerateDefaultCaptions(Model.IModelLocalizationGroup group, Type enumType, CompoundNameConvertStyle style) {
			foreach(string name in Enum.GetNames(enumType)) {
				if(group[name] != null) continue;
				var item = group.AddNode<Model.IModelLocalizationItem>(name);
				item.Value = style == CompoundNameConvertStyle.DoNotCovert ? name : CaptionHelper.ConvertCompoundName(name);
			}
		}
		/// <summary>
		/// Only splits the value's name into words. The framework's version also takes captions
		/// from the application model's localization and from display-name attributes on the
		/// enumeration values.
		/// </summary>
		public static string GetCaption(object value) {
			return value == null ? string.Empty : CaptionHelper.ConvertCompoundName(value.ToString());
		}
	}
}

namespace DevExpress.ExpressApp.Localization {
	public interface IXafResourceManagerParameters {
		string Name { get; }
		string BaseName { get; }
		string Prefix { get; }
		System.Reflection.Assembly Assembly { get; }
	}
	public class XafResourceManagerParameters : IXafResourceManagerParameters {
		public XafResourceManagerParameters(string name, string baseName, string prefix, System.Reflection.Assembly assembly) {
			Name = name; BaseName = baseName; Prefix = prefix; Assembly = assembly;
		}
		public string Name { get; private set; }
		public string BaseName { get; private set; }
		public string Prefix { get; private set; }
		public System.Reflection.Assembly Assembly { get; private set; }
	}
	// Texts come from the resource named by the parameters when it exists; otherwise the item name, split into words.
	public abstract class XafResourceLocalizer<TEnum> where TEnum : struct {
		System.Resources.ResourceManager manager;
		bool managerLoaded;
		protected abstract IXafResourceManagerParameters GetXafResourceManagerParameters();
		public string GetLocalizedString(TEnum id) {
			string name = id.ToString();
			if(!managerLoaded) {
				managerLoaded = true;
				IXafResourceManagerParameters parameters = GetXafResourceManagerParameters();
				if(parameters != null && parameters.Assembly != null && parameters.Assembly.GetManifestResourceInfo(parameters.BaseName + ".resources") != null)
					manager = new System.Resources.ResourceManager(parameters.BaseName, parameters.Assembly);
			}
			string text = manager != null ? manager.GetString(name) : null;
			return text ?? GetDefaultString(id);
		}
		protected virtual string GetDefaultString(TEnum id) { return Utils.CaptionHelper.ConvertCompoundName(id.ToString()); }
		public string GetLocalizedString(TEnum id, params object[] args) {
			return string.Format(GetLocalizedString(id), args);
		}
	}
	public static class ExceptionLocalizerTemplate<TLocalizer, TId> where TId : struct {
		public static string GetExceptionMessage(TId id) {
			var localizer = typeof(TLocalizer).IsAbstract ? null : Activator.CreateInstance(typeof(TLocalizer), true) as XafResourceLocalizer<TId>;
			return localizer != null ? localizer.GetLocalizedString(id) : Utils.CaptionHelper.ConvertCompoundName(id.ToString());
		}
		/// <summary>
		/// The arguments are added after the message, joined by commas, instead of being formatted
		/// into it as the framework's version does.
		/// </summary>
		public static string GetExceptionMessage(TId id, params object[] args) {
			string message = GetExceptionMessage(id);
			return args == null || args.Length == 0 ? message : message + " " + string.Join(", ", args);
		}
	}
}
