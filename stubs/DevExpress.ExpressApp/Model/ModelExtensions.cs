// Stand-in for the framework's model extension: model interfaces, interfaces modules add to them, node updaters, and node classes made at run time to implement them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp {
	/// <summary>
	/// Builds model nodes for model interfaces at run time. CreateNode joins an interface with the
	/// extenders that modules register in a static table, and that table is shared by every
	/// ModelInterfaceExtenders instance. GetNodeType emits, once per interface set and cached under
	/// their joined assembly-qualified names, a ModelNode subclass whose property accessors either
	/// call ModelNode's own property of the same name and type or read and write the node's value
	/// table through GetPropertyValue and SetPropertyValue. GetChildNode finds or makes a child by
	/// id, and when interfaces were registered after that child was made it puts a new node in its
	/// place that copies the child's values and children. SetupEditorsAndModel registers a module's
	/// editors, then its extenders, then points CaptionHelper at the application model, and runs
	/// node updaters last. The registrator applies each updater at once to the matching nodes
	/// already in the tree and keeps no updater, so nodes added afterwards are not updated.
	/// </summary>
	public enum MasterDetailMode { ListViewOnly, ListViewAndDetailView }
}

namespace DevExpress.ExpressApp.Model {
	public interface IModelOptions : IModelNode { }
	public interface IModelAction : IModelNode { new string Id { get; set; } }
	public interface IModelActionLink : IModelNode { string ActionId { get; set; } }
	public interface IModelMember : IModelNode { IMemberInfo MemberInfo { get; set; } }
	public interface IModelMemberViewItem : IModelNode {
		string PropertyName { get; set; }
		IModelMember ModelMember { get; set; }
		Type PropertyEditorType { get; set; }
	}
	public interface IModelPropertyEditor : IModelMemberViewItem { }
	public interface IModelColumn : IModelMemberViewItem { }
	public interface IModelListView : IModelView { MasterDetailMode MasterDetailMode { get; set; } }

	// Tells whether a model property is shown for a node ([ModelBrowsable]).
	public interface IModelIsVisible { bool IsVisible(IModelNode node, string propertyName); }
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Interface)]
	public sealed class ModelBrowsableAttribute : Attribute {
		public ModelBrowsableAttribute(Type visibilityCalculatorType) { VisibilityCalculatorType = visibilityCalculatorType; }
		public Type VisibilityCalculatorType { get; private set; }
	}
	public static class ModelPropertyEditorCalculator {
		public static Type GetPropertyEditorType(IModelNode node) {
			IModelMemberViewItem item = node as IModelMemberViewItem;
			return item != null ? item.PropertyEditorType : null;
		}
	}

	// Registers model interfaces that a module adds to the nodes of another interface; every node made afterwards implements them.
	public sealed class ModelInterfaceExtenders {
		static readonly Dictionary<Type, List<Type>> extenders = new Dictionary<Type, List<Type>>();
		public void Add<TExtendedInterface, TExtenderInterface>() { Add(typeof(TExtendedInterface), typeof(TExtenderInterface)); }
		public void Add(Type extendedInterface, Type extenderInterface) {
			lock(extenders) {
				List<Type> list;
				if(!extenders.TryGetValue(extendedInterface, out list)) extenders.Add(extendedInterface, list = new List<Type>());
				if(!list.Contains(extenderInterface)) list.Add(extenderInterface);
			}
		}
		// The extenders of the interface and of the interfaces it derives from.
		public static IList<Type> GetExtenders(Type interfaceType) {
			lock(extenders) {
				var result = new List<Type>();
				foreach(Type type in new[] { interfaceType }.Concat(interfaceType.GetInterfaces())) {
					List<Type> list;
					if(extenders.TryGetValue(type, out list)) result.AddRange(list.Where(t => !result.Contains(t)));
				}
				return result;
			}
		}
	}

	public abstract partial class ModelNodesGeneratorBase {
		// An image member: an Image, or a byte[] shown with an image editor.
		public static bool IsBinaryImage(IMemberInfo memberInfo) {
			if(memberInfo == null) return false;
			if(typeof(Image).IsAssignableFrom(memberInfo.MemberType)) return true;
			return memberInfo.MemberType == typeof(byte[]) && memberInfo.FindAttribute<ImageEditorAttribute>() != null;
		}
	}
}

namespace DevExpress.ExpressApp.Model.Core {
	public interface IModelNodeUpdater<T> where T : IModelNode {
		void UpdateNode(T node, IModelApplication application);
	}
	public interface IModelNodeUpdaterRegistrator {
		void AddUpdater<T>(IModelNodeUpdater<T> updater) where T : IModelNode;
	}
	// Runs each updater on every node of its type that the model holds (the loaded model differences).
	public class ModelNodeUpdaterRegistrator : IModelNodeUpdaterRegistrator {
		readonly ModelNode model;
		public ModelNodeUpdaterRegistrator(ModelNode model) { this.model = model; }
		public void AddUpdater<T>(IModelNodeUpdater<T> updater) where T : IModelNode {
			foreach(ModelNode node in Walk(model).ToList())
				if(node is T) updater.UpdateNode((T)(object)node, model);
		}
		static IEnumerable<ModelNode> Walk(ModelNode node) {
			yield return node;
			foreach(ModelNode child in node.Nodes.ToList())
				foreach(ModelNode item in Walk(child)) yield return item;
		}
	}
	public abstract class VisibilityCalculatorBase { }

	public partial class ModelNode {
		static readonly Dictionary<string, Type> nodeTypes = new Dictionary<string, Type>();
		static ModuleBuilder moduleBuilder;
		public IModelOptions Options { get { return (IModelOptions)GetChildNode(typeof(IModelOptions), "Options"); } }

		// A node of the interface with its extenders: a ModelNode, or a class made for them whose properties keep their values in the node.
		public static ModelNode CreateNode(Type interfaceType) {
			List<Type> interfaces = new[] { interfaceType }.Concat(ModelInterfaceExtenders.GetExtenders(interfaceType))
				.Where(t => !t.IsAssignableFrom(typeof(ModelNode))).ToList();
			if(interfaces.Count == 0) return new ModelNode();
			return (ModelNode)Activator.CreateInstance(GetNodeType(interfaces));
		}
		// The child with this id; made, or remade with the same values and children, when it lacks an interface registered since.
		public ModelNode GetChildNode(Type interfaceType, string childId) {
			ModelNode existing = this[childId];
			if(existing != null && interfaceType.IsInstanceOfType(existing) && ModelInterfaceExtenders.GetExtenders(interfaceType).All(t => t.IsInstanceOfType(existing))) return existing;
			ModelNode node = (ModelNode)typeof(ModelNode).GetMethods().First(m => m.Name == "AddNode" && m.GetParameters().Length == 1)
				.MakeGenericMethod(interfaceType).Invoke(this, new object[] { childId });
			if(existing != null) {
				foreach(KeyValuePair<string, object> value in existing.values) node.values[value.Key] = value.Value;
				foreach(ModelNode child in existing.nodes) { child.Parent = node; node.nodes.Add(child); }
				nodes.Remove(node);
				nodes[nodes.IndexOf(existing)] = node;
			}
			return node;
		}
		// Value of a model property: the one set, else a child node for a node-typed property, else its [DefaultValue], else the type's default.
		public object GetPropertyValue(Type declaringInterface, string name) {
			object value;
			if(values.TryGetValue(name, out value)) return value;
			PropertyInfo property = declaringInterface.GetProperty(name);
			if(typeof(IModelNode).IsAssignableFrom(property.PropertyType)) return GetChildNode(property.PropertyType, name);
			DefaultValueAttribute defaultValue = (DefaultValueAttribute)Attribute.GetCustomAttribute(property, typeof(DefaultValueAttribute));
			if(defaultValue != null) return defaultValue.Value;
			return property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null;
		}
		public void SetPropertyValue(string name, object value) { values[name] = value; }

		// The node of a member shown in a view: Views/<view>/Items/<member>, with its BOModel member node; [ModelDefault] values apply.
		public static IModelPropertyEditor GetPropertyEditorNode(ModelNode application, string viewId, IMemberInfo member) {
			ModelNode memberNode = application.GetChildNode(typeof(IModelNode), "BOModel").GetChildNode(typeof(IModelNode), member.Owner.FullName).GetChildNode(typeof(IModelMember), member.Name);
			ModelNode viewNode = ((ModelNode)application.Views).GetChildNode(typeof(IModelView), viewId);
			var item = (IModelPropertyEditor)viewNode.GetChildNode(typeof(IModelNode), "Items").GetChildNode(typeof(IModelPropertyEditor), member.Name);
			((IModelMember)memberNode).MemberInfo = member;
			item.PropertyName = member.Name;
			item.ModelMember = (IModelMember)memberNode;
			foreach(ModelDefaultAttribute modelDefault in member.FindAttributes<ModelDefaultAttribute>())
				foreach(ModelNode node in new[] { memberNode, (ModelNode)item }) {
					Type type = node.GetType().GetInterfaces().Select(i => i.GetProperty(modelDefault.PropertyName)).Where(p => p != null).Select(p => p.PropertyType).FirstOrDefault();
					if(type != null) node.values[modelDefault.PropertyName] = type.IsEnum ? Enum.Parse(type, modelDefault.PropertyValue) : Convert.ChangeType(modelDefault.PropertyValue, type, System.Globalization.CultureInfo.InvariantCulture);
				}
			return item;
		}

		static Type GetNodeType(List<Type> interfaces) {
			string key = string.Join(";", interfaces.Select(t => t.AssemblyQualifiedName));
			lock(nodeTypes) {
				Type type;
				if(nodeTypes.TryGetValue(key, out type)) return type;
				if(moduleBuilder == null)
					moduleBuilder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("ModelNodeTypes"), AssemblyBuilderAccess.Run).DefineDynamicModule("ModelNodeTypes");
				TypeBuilder builder = moduleBuilder.DefineType("ModelNode" + nodeTypes.Count + "_" + interfaces[0].Name, TypeAttributes.Public | TypeAttributes.Class, typeof(ModelNode));
				var all = interfaces.Concat(interfaces.SelectMany(i => i.GetInterfaces())).Distinct().Where(i => !i.IsAssignableFrom(typeof(ModelNode))).ToList();
				foreach(Type face in all) {
					builder.AddInterfaceImplementation(face);
					foreach(PropertyInfo property in face.GetProperties()) ImplementProperty(builder, face, property);
				}
				type = builder.CreateType();
				nodeTypes.Add(key, type);
				return type;
			}
		}
		// A property of ModelNode with the same name and type is used; any other keeps its value in the node.
		static void ImplementProperty(TypeBuilder builder, Type face, PropertyInfo property) {
			PropertyInfo own = typeof(ModelNode).GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
			if(own != null && own.PropertyType != property.PropertyType) own = null;
			const MethodAttributes attributes = MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName;
			MethodInfo getter = property.GetGetMethod();
			if(getter != null) {
				MethodBuilder method = builder.DefineMethod(face.Name + ".get_" + property.Name, attributes, property.PropertyType, Type.EmptyTypes);
				ILGenerator il = method.GetILGenerator();
				il.Emit(OpCodes.Ldarg_0);
				if(own != null && own.GetGetMethod() != null) il.Emit(OpCodes.Call, own.GetGetMethod());
				else {
					il.Emit(OpCodes.Ldtoken, face);
					il.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
					il.Emit(OpCodes.Ldstr, property.Name);
					il.Emit(OpCodes.Call, typeof(ModelNode).GetMethod("GetPropertyValue"));
					il.Emit(property.PropertyType.IsValueType ? OpCodes.Unbox_Any : OpCodes.Castclass, property.PropertyType);
				}
				il.Emit(OpCodes.Ret);
				builder.DefineMethodOverride(method, getter);
			}
			MethodInfo setter = property.GetSetMethod();
			if(setter != null) {
				MethodBuilder method = builder.DefineMethod(face.Name + ".set_" + property.Name, attributes, typeof(void), new[] { property.PropertyType });
				ILGenerator il = method.GetILGenerator();
				il.Emit(OpCodes.Ldarg_0);
				if(own != null && own.GetSetMethod() != null) {
					il.Emit(OpCodes.Ldarg_1);
					il.Emit(OpCodes.Call, own.GetSetMethod());
				}
				else {
					il.Emit(OpCodes.Ldstr, property.Name);
					il.Emit(OpCodes.Ldarg_1);
					if(property.PropertyType.IsValueType) il.Emit(OpCodes.Box, property.PropertyType);
					il.Emit(OpCodes.Call, typeof(ModelNode).GetMethod("SetPropertyValue"));
				}
				il.Emit(OpCodes.Ret);
				builder.DefineMethodOverride(method, setter);
			}
		}
	}
}

namespace DevExpress.ExpressApp.Utils {
	public static partial class CaptionHelper {
		static IModelApplication applicationModel;
		public static IModelApplication ApplicationModel { get { return applicationModel; } }
		public static void Setup(IModelApplication model) { applicationModel = model; }
		// The text of Localization/<group>/<item> in the application model, when it has one.
		static string FindLocalizedText(string groupPath, string itemName) {
			IModelNode node = applicationModel != null ? applicationModel.GetNode("Localization") : null;
			foreach(string part in (groupPath ?? string.Empty).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
				node = node != null ? node.GetNode(part) : null;
			var item = node != null ? node.GetNode(itemName) as IModelLocalizationItem : null;
			return item != null ? item.Value : null;
		}
	}
}

namespace DevExpress.Persistent.Base {
	// A byte[] member that holds an image.
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class ImageEditorAttribute : Attribute { }
}

namespace DevExpress.ExpressApp {
	public partial class ModuleBase {
		public virtual void AddModelNodeUpdaters(IModelNodeUpdaterRegistrator updaterRegistrator) { }
		public virtual void ExtendModelInterfaces(ModelInterfaceExtenders extenders) { }
		protected virtual void RegisterEditorDescriptors(EditorDescriptorsFactory editorDescriptorsFactory) { }
		// Called from Setup: the module's editors, model interfaces and node updaters join the application.
		void SetupEditorsAndModel(XafApplication application) {
			RegisterEditorDescriptors(application.EditorDescriptors);
			ExtendModelInterfaces(new ModelInterfaceExtenders());
			CaptionHelper.Setup(application.Model);
			AddModelNodeUpdaters(new ModelNodeUpdaterRegistrator((ModelNode)application.Model));
		}
	}
}
