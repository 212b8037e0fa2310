// Stand-in for framework pieces that secured data access uses: the nonsecured object space contract, a member's display value with its CustomGetValue hook, default values and marker types.
using System;
using DevExpress.ExpressApp.DC;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;

namespace DevExpress.ExpressApp {
	public interface INonsecuredObjectSpaceProvider {
		IObjectSpace CreateNonsecuredObjectSpace();
	}
	public enum SchemaUpdateMode { DatabaseAndSchema, None }
	// A row of a data view (values, no object); type tests only.
	public class XafDataViewRecord { }
}

namespace DevExpress.ExpressApp.Xpo {
	public static class XpoDataStoreProviderExtensions {
		// The store under the provider's data layer; the in-memory store needs nothing disposed with it.
		public static IDataStore CreateWorkingStore(this IXpoDataStoreProvider provider, out IDisposable[] disposableObjects) {
			disposableObjects = new IDisposable[0];
			return provider.CreateDataLayer().ConnectionProvider;
		}
	}
}

namespace DevExpress.ExpressApp.Utils {
	public static class DefaultValuesHelper {
		public static object GetDefaultValue(ITypeInfo typeInfo) {
			Type type = typeInfo != null ? typeInfo.Type : null;
			return type != null && type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
		}
	}
}

namespace DevExpress.ExpressApp.DC.ClassGeneration {
	public interface IDCIntermediateObject {
		object LeftObject { get; }
		object RightObject { get; }
	}
	public interface ISharedPart {
		object Entity { get; }
	}
	public interface IPersistentInterfaceData<T> { }
}

namespace DevExpress.Persistent.AuditTrail {
	// The namespace is imported by the middle tier's server; nothing of it is used.
	static class AuditTrailNamespace { }
}

namespace DevExpress.Persistent.Base {
	public class CustomGetValueEventArgs : EventArgs {
		public CustomGetValueEventArgs(object obj, string memberPath, object value) {
			Object = obj;
			MemberPath = memberPath;
			Value = value;
		}
		public object Object { get; private set; }
		public string MemberPath { get; private set; }
		public object Value { get; set; }
		public bool Handled { get; set; }
	}
	// The value of an object's member as it is shown; a CustomGetValue handler may show another one instead.
	public static class ObjectFormatter {
		public static event EventHandler<CustomGetValueEventArgs> CustomGetValue;
		public static object GetMemberValue(object obj, string memberPath) {
			IMemberInfo member = obj == null ? null : DevExpress.ExpressApp.XafTypesInfo.Instance.FindTypeInfo(obj.GetType()).FindMember(memberPath);
			var args = new CustomGetValueEventArgs(obj, memberPath, member != null ? member.GetValue(obj) : null);
			if(CustomGetValue != null) CustomGetValue(null, args);
			return args.Value;
		}
	}
}

namespace DevExpress.ExpressApp.Editors {
	public static class EditorsFactory {
		public static string ProtectedContentDefaultText { get { return "*******"; } }
	}
}
