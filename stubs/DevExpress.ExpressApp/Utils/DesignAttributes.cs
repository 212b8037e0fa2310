// Stand-in for the framework's design-time helpers: help-exclusion attribute and the business-class type converter.
using System;
using System.ComponentModel;
using System.Globalization;

namespace System.ComponentModel {
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public sealed class DXHelpExcludeAttribute : Attribute {
		public DXHelpExcludeAttribute(bool exclude) { Exclude = exclude; }
		public bool Exclude { get; private set; }
	}
}

namespace DevExpress.ExpressApp.Design {
	// Converts between a business class and its full type name.
	public class BusinessClassTypeConverter<T> : TypeConverter {
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) { return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType); }
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
			string name = value as string;
			if(name == null) return base.ConvertFrom(context, culture, value);
			if(name.Length == 0) return null;
			Type type = Utils.ReflectionHelper.GetType(name);
			if(!typeof(T).IsAssignableFrom(type)) throw new ArgumentException(name + " is not a " + typeof(T).Name + ".");
			return type;
		}
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
			if(destinationType == typeof(string)) return value is Type ? ((Type)value).FullName : string.Empty;
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
