// Stand-in for the ORM's helpers: type lookup by name, value conversion for the store, reference comparison.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace DevExpress.Xpo.Helpers {
    public static class TypeResolver {
        static readonly Dictionary<string, Type> cache = new Dictionary<string, Type>();
        // Finds a loaded type by its full name (types in the store are identified by full type name).
        public static Type FindType(string fullName) {
            if(string.IsNullOrEmpty(fullName)) return null;
            lock(cache) {
                Type result;
                if(cache.TryGetValue(fullName, out result) && result != null) return result;
                result = Type.GetType(fullName, false);
                if(result == null) {
                    foreach(Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
                        try { result = assembly.GetType(fullName, false); } catch { result = null; }
                        if(result != null) break;
                    }
                }
                if(result != null) cache[fullName] = result;
                return result;
            }
        }
    }

    internal sealed class ReferenceComparer : IEqualityComparer<object> {
        public static readonly ReferenceComparer Instance = new ReferenceComparer();
        public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
        public int GetHashCode(object obj) { return RuntimeHelpers.GetHashCode(obj); }
    }

    // An insertion-ordered set compared by reference.
    internal sealed class ObjectSet : IEnumerable<object> {
        readonly List<object> items = new List<object>();
        readonly HashSet<object> set = new HashSet<object>(ReferenceComparer.Instance);
        public bool Add(object item) { if(!set.Add(item)) return false; items.Add(item); return true; }
        public bool Remove(object item) { if(!set.Remove(item)) return false; items.RemoveAt(items.FindIndex(o => ReferenceEquals(o, item))); return true; }
        public bool Contains(object item) { return item != null && set.Contains(item); }
        public int Count { get { return items.Count; } }
        public void Clear() { items.Clear(); set.Clear(); }
        public List<object> ToList() { return new List<object>(items); }
        public IEnumerator<object> GetEnumerator() { return items.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    // Converts member values to the plain values kept in the store and back.
    public static class ValueConversion {
        static readonly HashSet<Type> simpleTypes = new HashSet<Type> {
            typeof(string), typeof(bool), typeof(byte), typeof(sbyte), typeof(short), typeof(ushort), typeof(int), typeof(uint), typeof(long), typeof(ulong),
            typeof(float), typeof(double), typeof(decimal), typeof(char), typeof(DateTime), typeof(TimeSpan), typeof(Guid), typeof(byte[])
        };
        public static bool IsSimple(Type type) {
            return simpleTypes.Contains(type);
        }
        public static bool IsStorable(Type type) {
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            if(IsSimple(underlying) || underlying.IsEnum || underlying == typeof(Type)) return true;
            if(underlying == typeof(object) || underlying.IsInterface || typeof(System.Collections.IEnumerable).IsAssignableFrom(underlying)) return false;
            TypeConverter converter = TypeDescriptor.GetConverter(underlying);
            return converter.CanConvertTo(typeof(string)) && converter.CanConvertFrom(typeof(string)) && converter.GetType() != typeof(TypeConverter);
        }
        public static object ToStoreValue(object value) {
            if(value == null || value is DBNull) return null;
            Type type = value.GetType();
            if(IsSimple(type)) return value;
            if(value is Enum) return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            if(value is Type) return ((Type)value).FullName;
            TypeConverter converter = TypeDescriptor.GetConverter(type);
            return converter.ConvertToInvariantString(value);
        }
        public static object FromStoreValue(Type targetType, object value) {
            if(value == null) return null;
            Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if(type.IsInstanceOfType(value) && type != typeof(object)) return value;
            if(type == typeof(object)) return value;
            var culture = CultureInfo.InvariantCulture;
            if(type.IsEnum) {
                if(value is string) return Enum.Parse(type, (string)value);
                return Enum.ToObject(type, Convert.ToInt64(value, culture));
            }
            if(type == typeof(Type)) return TypeResolver.FindType(Convert.ToString(value, culture));
            if(type == typeof(Guid)) return value is Guid ? value : Guid.Parse(Convert.ToString(value, culture));
            if(type == typeof(TimeSpan)) return value is TimeSpan ? value : TimeSpan.Parse(Convert.ToString(value, culture), culture);
            if(type == typeof(DateTime) && value is string) return DateTime.Parse((string)value, culture, DateTimeStyles.RoundtripKind);
            if(type == typeof(byte[]) && value is string) return Convert.FromBase64String((string)value);
            if(value is IConvertible && (type.IsPrimitive || type == typeof(decimal) || type == typeof(string) || type == typeof(DateTime))) return Convert.ChangeType(value, type, culture);
            TypeConverter converter = TypeDescriptor.GetConverter(type);
            return converter.ConvertFromInvariantString(Convert.ToString(value, culture));
        }
    }
}
