// Stand-in for the framework's application model: a small tree of nodes (views, navigation items, localization) and its attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.Model.Core;

namespace DevExpress.ExpressApp.Model {
	public interface IModelNode {
		string Id { get; }
		IModelNode Parent { get; }
		IModelApplication Application { get; }
		int? Index { get; set; }
		int NodeCount { get; }
		IModelNode GetNode(string id);
		IModelNode GetNode(int index);
		T AddNode<T>(string id) where T : IModelNode;
		T AddNode<T>() where T : IModelNode;
	}
	public interface IModelList<T> : IEnumerable<T> where T : IModelNode {
		T this[string id] { get; }
		int Count { get; }
	}
	public interface IModelView : IModelNode {
		string Caption { get; set; }
		Type ObjectType { get; set; }
	}
	public interface IModelViews : IModelNode, IModelList<IModelView> { }
	public interface IModelNavigationItems : IModelNode, IModelList<IModelNavigationItem> { }
	public interface IModelNavigationItem : IModelNode {
		IModelNavigationItems Items { get; }
		IModelView View { get; set; }
		string Caption { get; set; }
		string ImageName { get; set; }
		string ObjectKey { get; set; }
	}
	public interface IModelLocalizationItem : IModelNode { string Value { get; set; } }
	public interface IModelLocalizationGroup : IModelNode {
		IModelLocalizationItem this[string name] { get; }
	}
	public interface IModelApplication : IModelNode {
		string Title { get; set; }
		string ProtectedContentText { get; set; }
		IModelViews Views { get; }
		IModelNavigationItems NavigationItems { get; }
		IModelOptions Options { get; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
	public sealed class ModelDefaultAttribute : Attribute {
		public ModelDefaultAttribute(string propertyName, string propertyValue) { PropertyName = propertyName; PropertyValue = propertyValue; }
		public string PropertyName { get; private set; }
		public string PropertyValue { get; private set; }
	}
	[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Property)]
	public sealed class ModelPersistentNameAttribute : Attribute {
		public ModelPersistentNameAttribute(string name) { Name = name; }
		public string Name { get; private set; }
	}

	public abstract partial class ModelNodesGeneratorBase {
		/// <summary>
		/// Generates no nodes in this stub. The framework's generators fill the node they are
		/// given; ModelViewsNodesGenerator, for one, creates the views.
		/// </summary>
		public virtual void GenerateNodes(ModelNode node) { }
	}
	public interface IModelNodesGeneratorUpdater {
		Type GeneratorType { get; }
		void UpdateNode(ModelNode node);
	}
	public abstract class ModelNodesGeneratorUpdater<T> : IModelNodesGeneratorUpdater where T : ModelNodesGeneratorBase {
		public Type GeneratorType { get { return typeof(T); } }
		public abstract void UpdateNode(ModelNode node);
	}
	// The updaters that modules register; each runs on the nodes that its generator made.
	public class ModelNodesGeneratorUpdaters : List<IModelNodesGeneratorUpdater> {
		public void Update<T>(ModelNode node) where T : ModelNodesGeneratorBase {
			foreach(IModelNodesGeneratorUpdater updater in this.Where(u => u.GeneratorType == typeof(T)).ToList()) updater.UpdateNode(node);
		}
	}
}

namespace DevExpress.ExpressApp.Model.NodeGenerators {
	public class ModelLocalizationGroupGenerator : ModelNodesGeneratorBase { }
	public class ModelViewsNodesGenerator : ModelNodesGeneratorBase { }
}

namespace DevExpress.ExpressApp.Model.Core {
	// A model node: an id, a parent, child nodes by id, and a value per property name.
	public partial class ModelNode : IModelNode, IModelView, IModelViews, IModelNavigationItems, IModelNavigationItem, IModelLocalizationItem, IModelLocalizationGroup, IModelApplication {
		static readonly Dictionary<Type, Func<ModelNode>> factories = new Dictionary<Type, Func<ModelNode>>();
		readonly List<ModelNode> nodes = new List<ModelNode>();
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		string id, generatedId;
		Type nodeType;
		public ModelNode() { }
		public ModelNode(string id) { Id = id; }
		public static void RegisterNodeType(Type interfaceType, Func<ModelNode> create) { factories[interfaceType] = create; }
		// A node added without an id takes the id of its view (a navigation item), else a generated one.
		public string Id { get { return id ?? (View != null ? View.Id : generatedId); } set { id = value; } }
		public ModelNode Parent { get; private set; }
		IModelNode IModelNode.Parent { get { return Parent; } }
		public ModelNode Root { get { ModelNode node = this; while(node.Parent != null) node = node.Parent; return node; } }
		public IModelApplication Application { get { return Root; } }
		public string Path { get { return Parent == null ? Id : Parent.Path + "/" + Id; } }
		public int? Index { get { return GetValue<int?>("Index"); } set { SetValue("Index", value); } }
		public int NodeCount { get { return nodes.Count; } }
		public int Count { get { return nodes.Count; } }
		public ModelNode this[string id] { get { return nodes.FirstOrDefault(n => n.Id == id); } }
		IModelView IModelList<IModelView>.this[string id] { get { return this[id]; } }
		IModelNavigationItem IModelList<IModelNavigationItem>.this[string id] { get { return this[id]; } }
		IModelLocalizationItem IModelLocalizationGroup.this[string name] { get { return this[name]; } }
		public IModelNode GetNode(string id) { return this[id]; }
		public IModelNode GetNode(int index) { return nodes[index]; }
		public IEnumerable<ModelNode> Nodes { get { return nodes; } }
		public T GetValue<T>(string name) { object value; return values.TryGetValue(name, out value) && value is T ? (T)value : default(T); }
		public void SetValue<T>(string name, T value) { values[name] = value; }
		// A navigation item's child items go to its Items list.
		public T AddNode<T>(string id) where T : IModelNode {
			if(typeof(T) == typeof(IModelNavigationItem) && nodeType == typeof(IModelNavigationItem)) return Items.AddNode<T>(id);
			Func<ModelNode> create;
			ModelNode node = factories.TryGetValue(typeof(T), out create) ? create() : CreateNode(typeof(T));
			// When the node made for T is not a T, this stub throws. The framework's model can
			// create a node for any node interface in its schema.
			if(!(node is T)) throw new NotSupportedException("The stand-in model cannot create a " + typeof(T).Name + " node.");
			node.id = id;
			node.generatedId = typeof(T).Name + nodes.Count;
			node.nodeType = typeof(T);
			node.Parent = this;
			nodes.Add(node);
			return (T)(object)node;
		}
		public T AddNode<T>() where T : IModelNode { return AddNode<T>(null); }
		public void Remove() { if(Parent != null) Parent.nodes.Remove(this); Parent = null; }
		public string Caption { get { return GetValue<string>("Caption") ?? Id; } set { SetValue("Caption", value); } }
		public string ImageName { get { return GetValue<string>("ImageName"); } set { SetValue("ImageName", value); } }
		public string Value { get { return GetValue<string>("Value"); } set { SetValue("Value", value); } }
		public string Title { get { return GetValue<string>("Title"); } set { SetValue("Title", value); } }
		public string ProtectedContentText { get { return GetValue<string>("ProtectedContentText") ?? "*******"; } set { SetValue("ProtectedContentText", value); } }
		public IModelView View { get { return GetValue<IModelView>("View"); } set { SetValue("View", value); } }
		public Type ObjectType { get { return GetValue<Type>("ObjectType"); } set { SetValue("ObjectType", value); } }
		public string ObjectKey { get { return GetValue<string>("ObjectKey"); } set { SetValue("ObjectKey", value); } }
		public IModelNavigationItems Items { get { return this["Items"] ?? AddNode<IModelNavigationItems>("Items"); } }
		public IModelViews Views { get { return this["Views"] ?? AddNode<IModelViews>("Views"); } }
		public IModelNavigationItems NavigationItems { get { return this["NavigationItems"] ?? AddNode<IModelNavigationItems>("NavigationItems"); } }
		IEnumerator<IModelView> IEnumerable<IModelView>.GetEnumerator() { return nodes.Cast<IModelView>().GetEnumerator(); }
		IEnumerator<IModelNavigationItem> IEnumerable<IModelNavigationItem>.GetEnumerator() { return nodes.Cast<IModelNavigationItem>().GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return nodes.GetEnumerator(); }
		public override string ToString() { return Path; }
	}
}
