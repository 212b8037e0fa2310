/*
 * Looks values up by keys whose runtime type may differ from the stored keys. The first stored
 * key's type stands for all keys. When that type and the incoming key type differ, both sides are
 * converted to decimal if both are numeric, or to string if either is a string. Otherwise keys are
 * left unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace DevExpress.DashboardCommon.Viewer {
	public class ConvertibleDictionary<TKey, TValue> {
		readonly Dictionary<object, TValue> dict;
		readonly Type changeIncomingKeyType;
		public ConvertibleDictionary(IDictionary<TKey, TValue> values, Type incomingKeyType) {
			dict = new Dictionary<object, TValue>();
			Type keyType = values.Keys.Count > 0 ? values.Keys.First().GetType() : null;
			Type keyValueType = incomingKeyType;
			Type typeForAddedKeys = keyType, typeForGetMethod = keyValueType;
			if(keyType != null && keyValueType != null && keyType != keyValueType) {
				if(BothNumericTypes(keyType, keyValueType)) {
					typeForAddedKeys = typeForGetMethod = typeof(decimal);
				} else if(keyType == typeof(string) || keyValueType == typeof(string)) {
					typeForAddedKeys = typeForGetMethod = typeof(string);
				}
			}
			foreach(var valuePair in values) {
				// Keys are converted only when their type differs from the chosen common type.
				var newKey = keyType == typeForAddedKeys ? valuePair.Key : Convert.ChangeType(valuePair.Key, typeForAddedKeys);
				dict.Add(newKey, valuePair.Value);
			}
			// Incoming keys are converted only when their own type differs from the common type.
			// For example, with int keys 1 and 2 and double lookups, both sides become decimal, so
			// GetValue(2.0) finds the entry for 2.
			if(keyValueType != null && keyValueType != typeForGetMethod) {
				changeIncomingKeyType = typeForGetMethod;
			}
		}
		public TValue GetValue(object key) {
			var actualKey = changeIncomingKeyType != null ? Convert.ChangeType(key, changeIncomingKeyType) : key;
			TValue res;
			// A null key or a missing entry gives default(TValue) rather than throwing.
			if(actualKey != null && dict.TryGetValue(actualKey, out res))
				return res;
			return default(TValue);
		}
		bool BothNumericTypes(Type type1, Type type2) {
			var numericTypes = new[] { typeof(byte), typeof(sbyte), typeof(short), typeof(int), typeof(long), typeof(ushort), typeof(uint), typeof(ulong), typeof(float), typeof(double), typeof(decimal)};
			return numericTypes.Contains(type1) && numericTypes.Contains(type2);
		}
	}
}
