// Stand-in for the framework's editor plumbing: property editors that make their own control, editor descriptors by alias, nested items and list editors.
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Editors {
	// A view item the framework's print action can print (see the desktop host's PrintingController).
	public interface IPrintableViewItem { }

	public abstract partial class ViewItem {
		protected ViewItem(Type objectType, string id) { ObjectType = objectType; Id = id; }
		public Type ObjectType { get; private set; }
		internal void SetView(View view) { View = view; }
		// Makes the item's control once: CreateControlCore, then OnControlCreated, then the ControlCreated event.
		public void CreateControl() {
			if(Control != null) return;
			Control = CreateControlCore();
			OnControlCreated();
			if(ControlCreated != null) ControlCreated(this, EventArgs.Empty);
		}
		protected virtual object CreateControlCore() { return null; }
		protected virtual void OnControlCreated() { }
		public virtual void BreakLinksToControl(bool unwireEventsOnly) { if(!unwireEventsOnly) Control = null; }
		public event EventHandler<EventArgs> ControlCreated;
	}

	public partial class PropertyEditor {
		object currentObject;
		// An editor built from its model node (the editor descriptors' way): it reads the value into its own control and writes it back.
		public PropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model != null ? model.PropertyName : null) {
			Guard.ArgumentNotNull(model, "model");
			Model = model;
			memberInfo = model.ModelMember != null && model.ModelMember.MemberInfo != null ? model.ModelMember.MemberInfo : XafTypesInfo.Instance.FindTypeInfo(objectType).FindMember(model.PropertyName);
			if(memberInfo == null) throw new ArgumentException("The " + objectType + " type has no '" + model.PropertyName + "' member.", "model");
			Caption = memberInfo.DisplayName;
			allowEdit.SetItemValue("MemberIsNotReadOnly", !memberInfo.IsReadOnly);
			allowEdit.ResultValueChanged += (s, e) => OnAllowEditChanged();
		}
		public IModelMemberViewItem Model { get; private set; }
		public override object CurrentObject {
			get { return currentObject; }
			set {
				if(ReferenceEquals(currentObject, value)) return;
				currentObject = value;
				if(CurrentObjectChanged != null) CurrentObjectChanged(this, EventArgs.Empty);
				if(Model != null && Control != null) ReadValue();
			}
		}
		public void ReadValue() { if(Control != null) ReadValueCore(); }
		// The control's value goes to the member of the current object.
		public void WriteValue() {
			if(Control == null || CurrentObject == null) return;
			object value = GetControlValueCore();
			OnValueStoring(value);
			PropertyValue = value;
		}
		protected virtual void ReadValueCore() { }
		protected virtual object GetControlValueCore() { return null; }
		protected virtual void OnValueStoring(object newValue) { }
		protected virtual void OnAllowEditChanged() { }
		// The object counts as changed from the first edit on, before the value is written.
		protected virtual void OnControlValueChanged() {
			if(View != null && View.ObjectSpace != null && CurrentObject != null) View.ObjectSpace.SetModified(CurrentObject);
			if(ControlValueChanged != null) ControlValueChanged(this, EventArgs.Empty);
		}
		public event EventHandler CurrentObjectChanged;
		public event EventHandler ControlValueChanged;
	}

	// A nested list view shown inside a detail view.
	public class ListPropertyEditor : PropertyEditor {
		public ListPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
		public ListView ListView { get; set; }
	}
	// A nested detail view (with its own frame) shown inside a detail view.
	public class DetailPropertyEditor : PropertyEditor {
		public DetailPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
		public Frame Frame { get; set; }
	}

	// The control that shows a list view's objects.
	public abstract class ListEditor {
		public object Control { get; protected set; }
	}

	public class PropertyEditorDescriptor {
		public PropertyEditorDescriptor(string alias, Type elementType, Type editorType, bool isDefaultEditor) {
			Alias = alias; ElementType = elementType; EditorType = editorType; IsDefaultEditor = isDefaultEditor;
		}
		public string Alias { get; private set; }
		public Type ElementType { get; private set; }
		public Type EditorType { get; private set; }
		public bool IsDefaultEditor { get; private set; }
	}
	// Property editors by alias and member type, as the modules register them.
	public class EditorDescriptorsFactory {
		readonly List<PropertyEditorDescriptor> propertyEditors = new List<PropertyEditorDescriptor>();
		public IList<PropertyEditorDescriptor> PropertyEditors { get { return propertyEditors.AsReadOnly(); } }
		public void RegisterPropertyEditor(string alias, Type elementType, Type editorType, bool isDefaultEditor) {
			Guard.TypeArgumentIs(typeof(PropertyEditor), editorType, "editorType");
			propertyEditors.RemoveAll(d => d.Alias == alias && d.ElementType == elementType);
			propertyEditors.Add(new PropertyEditorDescriptor(alias, elementType, editorType, isDefaultEditor));
		}
		// The editor of this alias for the member type; without an alias, the default editor of the type; else null.
		public Type FindPropertyEditorType(string alias, Type memberType) {
			PropertyEditorDescriptor descriptor = alias != null
				? propertyEditors.FirstOrDefault(d => d.Alias == alias && d.ElementType == memberType) ?? propertyEditors.FirstOrDefault(d => d.Alias == alias && d.ElementType.IsAssignableFrom(memberType))
				: propertyEditors.FirstOrDefault(d => d.IsDefaultEditor && d.ElementType == memberType);
			return descriptor != null ? descriptor.EditorType : null;
		}
	}
}

namespace DevExpress.ExpressApp {
	public partial class DetailView {
		// The editor registered for the member's [EditorAlias] and type, made from the view's model node; else the plain editor.
		PropertyEditor CreatePropertyEditor(IMemberInfo member) {
			XafApplication application = Frame != null ? Frame.Application : null;
			EditorAliasAttribute alias = member.FindAttribute<EditorAliasAttribute>();
			Type editorType = application != null ? application.EditorDescriptors.FindPropertyEditorType(alias != null ? alias.Alias : null, member.MemberType) : null;
			if(editorType == null) return new PropertyEditor(this, member);
			IModelPropertyEditor model = ModelNode.GetPropertyEditorNode((ModelNode)application.Model, Id, member);
			model.PropertyEditorType = editorType;
			var editor = (PropertyEditor)Activator.CreateInstance(editorType, ObjectTypeInfo.Type, model);
			JoinItem(editor);
			return editor;
		}
		void JoinItem(PropertyEditor editor) {
			editor.SetView(this);
			editor.CurrentObject = CurrentObject;
			EventHandler<EventArgs> update = (s, e) => editor.AllowEdit.SetItemValue("ViewAllowEdit", AllowEdit.ResultValue && ViewEditMode == ViewEditMode.Edit);
			update(null, EventArgs.Empty);
			AllowEdit.ResultValueChanged += update;
		}
		// Adds a nested item (a list or detail property editor) to the view.
		public void AddItem(PropertyEditor item) {
			if(Items.Contains(item)) return;
			items.Add(item);
			JoinItem(item);
		}
	}

	public partial class ListView {
		IModelListView model;
		public IModelListView Model {
			get { if(model == null) { model = (IModelListView)ModelNode.CreateNode(typeof(IModelListView)); ((ModelNode)model).Id = Id; } return model; }
			set { model = value; }
		}
		// The frame of the detail view shown beside the list (master-detail mode).
		public Frame EditFrame { get; set; }
		public DetailView EditView { get { return EditFrame != null ? EditFrame.View as DetailView : null; } }
		public ListEditor Editor { get; set; }
	}
}
