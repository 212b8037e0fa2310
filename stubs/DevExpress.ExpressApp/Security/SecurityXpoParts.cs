// Stand-in for the security module's permission-matrix types and the middle tier's serializer setting for its contracts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel.Description;

namespace DevExpress.ExpressApp.Security {
	public enum UsedExportedTypes { Regular, Custom }
}

namespace DevExpress.ExpressApp.Security.Strategy.PermissionMatrix {
	// A row of the type permission matrix; the ORM security module makes Id its key.
	public class TypePermissionMatrixItem {
		public Guid Id { get; set; }
		public Type TargetType { get; set; }
	}
	public class ListViewProcessMatrixTypePermissionObjectController : ViewController { }
	public class PermissionMatrixGrantDenyController : ViewController { }
	public class MemberPermissionsViewItemStateController : ViewController { }
	public class MembersPermissionMatrixDisableLinkUnlinkController : ViewController { }
	public class ObjectsPermissionMatrixDisableLinkUnlinkController : ViewController { }
}

namespace DevExpress.ExpressApp.MiddleTier {
	public static class SetMaxItemsInObjectGraphAttribute {
		// Every operation of the contract serializes object graphs of any size.
		public static void SetDataContractSerializerBehavior(ContractDescription contract) {
			foreach(OperationDescription operation in contract.Operations) {
				var old = operation.Behaviors.Find<DataContractSerializerOperationBehavior>();
				if(old != null) operation.Behaviors.Remove(old);
				operation.Behaviors.Add(new SerializerBehavior(operation));
			}
		}
		// Also hands the operation's known types to its serializers: Mono's formatter leaves them out for synchronous operations.
		class SerializerBehavior : DataContractSerializerOperationBehavior {
			readonly OperationDescription operation;
			public SerializerBehavior(OperationDescription operation) : base(operation) {
				this.operation = operation;
				MaxItemsInObjectGraph = int.MaxValue;
			}
			IList<Type> KnownTypes(IList<Type> knownTypes) { return (knownTypes ?? new Type[0]).Concat(operation.KnownTypes).Distinct().ToList(); }
			public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes) {
				return base.CreateSerializer(type, name, ns, KnownTypes(knownTypes));
			}
			public override XmlObjectSerializer CreateSerializer(Type type, System.Xml.XmlDictionaryString name, System.Xml.XmlDictionaryString ns, IList<Type> knownTypes) {
				return base.CreateSerializer(type, name, ns, KnownTypes(knownTypes));
			}
		}
	}
}
