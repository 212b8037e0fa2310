// Stand-in for the framework's views: list views over a collection source whose Criteria are ANDed and applied, and detail views with property editors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp {
	public enum ViewType { Any, ListView, DetailView, DashboardView }

	public abstract class View : IDisposable {
		readonly BoolList allowEdit = new BoolList();
		readonly BoolList allowNew = new BoolList();
		readonly BoolList allowDelete = new BoolList();
		protected View(bool isRoot) { IsRoot = isRoot; }
		public string Id { get; set; }
		public string Caption { get; set; }
		public bool IsRoot { get; private set; }
		public Frame Frame { get; internal set; }
		public object Control { get; protected set; }
		public virtual IObjectSpace ObjectSpace { get { return null; } }
		public virtual ITypeInfo ObjectTypeInfo { get { return null; } }
		public virtual object CurrentObject { get { return null; } set { } }
		public virtual IList SelectedObjects { get { object current = CurrentObject; return current != null ? new object[] { current } : new object[0]; } }
		public BoolList AllowEdit { get { return allowEdit; } }
		public BoolList AllowNew { get { return allowNew; } }
		public BoolList AllowDelete { get { return allowDelete; } }
		public bool IsControlCreated { get; private set; }
		public bool IsDisposed { get; private set; }
		// The host calls this once its controls for the view exist; controllers then get OnViewControlsCreated.
		public void CreateControls() {
			// No control is built in this stub: the call only sets IsControlCreated, once, and
			// raises ControlsCreated, whereas XAF's View creates its control when this is called.
			if(IsControlCreated) return;
			IsControlCreated = true;
			if(ControlsCreated != null) ControlsCreated(this, EventArgs.Empty);
		}
		public void SetControl(object control) { Control = control; }
		public virtual void Refresh() { }
		public bool Close() {
			var args = new CancelEventArgs();
			if(Closing != null) Closing(this, args);
			if(args.Cancel) return false;
			if(Closed != null) Closed(this, EventArgs.Empty);
			Dispose();
			return true;
		}
		protected void OnCurrentObjectChanged() { if(CurrentObjectChanged != null) CurrentObjectChanged(this, EventArgs.Empty); }
		protected void OnSelectionChanged() { if(SelectionChanged != null) SelectionChanged(this, EventArgs.Empty); }
		public event EventHandler ControlsCreated;
		public event EventHandler CurrentObjectChanged;
		public event EventHandler SelectionChanged;
		public event CancelEventHandler Closing;
		public event EventHandler Closed;
		public event EventHandler Disposing;
		public virtual void Dispose() {
			if(IsDisposed) return;
			IsDisposed = true;
			if(Disposing != null) Disposing(this, EventArgs.Empty);
		}
		public override string ToString() { return Id; }

		// Text shown for a value: a business object by its default member, other values by their string form.
		public static string GetDisplayText(object value) {
			if(value == null) return string.Empty;
			if(value is DateTime) return ((DateTime)value).ToString(CultureInfo.CurrentCulture);
			if(value is string || value.GetType().IsPrimitive || value is decimal || value is Guid || value is Enum) return Convert.ToString(value, CultureInfo.CurrentCulture);
			ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(value.GetType());
			IMemberInfo defaultMember = typeInfo.DefaultMember;
			if(defaultMember != null) {
				object text = DevExpress.Persistent.Base.ObjectFormatter.GetMemberValue(value, defaultMember.Name);
				if(text != null && !string.IsNullOrEmpty(text.ToString())) return text.ToString();
			}
			string own = value.ToString();
			if(own != value.GetType().FullName) return own;
			IMemberInfo key = typeInfo.KeyMember;
			return typeInfo.Name + (key != null ? " " + Convert.ToString(key.GetValue(value), CultureInfo.InvariantCulture) : string.Empty);
		}
	}

	public abstract class ObjectView : View {
		readonly IObjectSpace objectSpace;
		readonly ITypeInfo objectTypeInfo;
		protected ObjectView(IObjectSpace objectSpace, ITypeInfo objectTypeInfo, bool isRoot) : base(isRoot) {
			this.objectSpace = objectSpace;
			this.objectTypeInfo = objectTypeInfo;
			Caption = CaptionHelper.ConvertCompoundName(objectTypeInfo.Name);
		}
		public override IObjectSpace ObjectSpace { get { return objectSpace; } }
		public override ITypeInfo ObjectTypeInfo { get { return objectTypeInfo; } }
		public override void Dispose() {
			if(IsDisposed) return;
			base.Dispose();
			if(IsRoot && objectSpace != null) objectSpace.Dispose();
		}
	}

	public class CriteriaDictionary : IEnumerable<KeyValuePair<string, CriteriaOperator>> {
		readonly Dictionary<string, CriteriaOperator> items = new Dictionary<string, CriteriaOperator>();
		public CriteriaOperator this[string key] {
			get { CriteriaOperator value; return items.TryGetValue(key, out value) ? value : null; }
			set { items[key] = value; OnChanged(); }
		}
		public void Add(string key, CriteriaOperator value) { items.Add(key, value); OnChanged(); }
		public bool Remove(string key) { bool removed = items.Remove(key); if(removed) OnChanged(); return removed; }
		public void Clear() { items.Clear(); OnChanged(); }
		public bool ContainsKey(string key) { return items.ContainsKey(key); }
		public int Count { get { return items.Count; } }
		public ICollection<string> Keys { get { return items.Keys; } }
		public ICollection<CriteriaOperator> Values { get { return items.Values; } }
		public event EventHandler Changed;
		void OnChanged() { if(Changed != null) Changed(this, EventArgs.Empty); }
		public IEnumerator<KeyValuePair<string, CriteriaOperator>> GetEnumerator() { return items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	// The objects of one type from an object space, filtered by the AND of every criterion in Criteria; reloaded when they change.
	public abstract class CollectionSourceBase : IDisposable {
		readonly IObjectSpace objectSpace;
		readonly CriteriaDictionary criteria = new CriteriaDictionary();
		IList list;
		protected CollectionSourceBase(IObjectSpace objectSpace) {
			this.objectSpace = objectSpace;
			criteria.Changed += (s, e) => Reload();
			objectSpace.Reloaded += ObjectSpace_Changed;
			objectSpace.Committed += ObjectSpace_Changed;
			objectSpace.ObjectDeleted += ObjectSpace_ObjectDeleted;
		}
		public IObjectSpace ObjectSpace { get { return objectSpace; } }
		public abstract ITypeInfo ObjectTypeInfo { get; }
		public CriteriaDictionary Criteria { get { return criteria; } }
		public CriteriaOperator GetTotalCriteria() {
			var parts = criteria.Values.Where(c => !ReferenceEquals(c, null)).ToArray();
			if(parts.Length == 0) return null;
			return parts.Length == 1 ? parts[0] : CriteriaOperator.And(parts);
		}
		public IList List {
			get {
				if(list == null) list = objectSpace.GetObjects(ObjectTypeInfo.Type, GetTotalCriteria());
				return list;
			}
		}
		public object Collection { get { return List; } }
		public void Reload() {
			list = null;
			if(CollectionChanged != null) CollectionChanged(this, EventArgs.Empty);
		}
		public void Add(object obj) { if(obj != null && !List.Contains(obj)) { List.Add(obj); if(CollectionChanged != null) CollectionChanged(this, EventArgs.Empty); } }
		public void Remove(object obj) { if(obj != null && List.Contains(obj)) { List.Remove(obj); if(CollectionChanged != null) CollectionChanged(this, EventArgs.Empty); } }
		void ObjectSpace_Changed(object sender, EventArgs e) { Reload(); }
		void ObjectSpace_ObjectDeleted(object sender, ObjectsManipulatingEventArgs e) {
			if(list == null) return;
			foreach(object obj in e.Objects) list.Remove(obj);
			if(CollectionChanged != null) CollectionChanged(this, EventArgs.Empty);
		}
		public event EventHandler CollectionChanged;
		public bool IsDisposed { get; private set; }
		public virtual void Dispose() {
			if(IsDisposed) return;
			IsDisposed = true;
			objectSpace.Reloaded -= ObjectSpace_Changed;
			objectSpace.Committed -= ObjectSpace_Changed;
			objectSpace.ObjectDeleted -= ObjectSpace_ObjectDeleted;
		}
	}
	public class CollectionSource : CollectionSourceBase {
		readonly ITypeInfo objectTypeInfo;
		public CollectionSource(IObjectSpace objectSpace, Type objectType) : base(objectSpace) {
			objectTypeInfo = objectSpace.TypesInfo.FindTypeInfo(objectType);
		}
		/// <summary>
		/// isServerMode is ignored in this stub, so the source always loads a plain list; in XAF,
		/// passing true makes the collection source load data in server mode.
		/// </summary>
		public CollectionSource(IObjectSpace objectSpace, Type objectType, bool isServerMode) : this(objectSpace, objectType) { }
		public override ITypeInfo ObjectTypeInfo { get { return objectTypeInfo; } }
	}

	public partial class ListView : ObjectView {
		readonly CollectionSourceBase collectionSource;
		readonly List<object> selected = new List<object>();
		public ListView(CollectionSourceBase collectionSource, bool isRoot) : base(collectionSource.ObjectSpace, collectionSource.ObjectTypeInfo, isRoot) {
			this.collectionSource = collectionSource;
			Id = collectionSource.ObjectTypeInfo.Name + "_ListView";
			collectionSource.CollectionChanged += (s, e) => {
				if(selected.RemoveAll(o => !collectionSource.List.Contains(o)) > 0) OnSelectionChanged();
				if(CollectionChanged != null) CollectionChanged(this, EventArgs.Empty);
			};
		}
		public CollectionSourceBase CollectionSource { get { return collectionSource; } }
		public IList Items { get { return collectionSource.List; } }
		// Members shown as columns: visible, not collections, not hidden with [VisibleInListView(false)].
		public IList<IMemberInfo> Columns { get { return GetColumns(ObjectTypeInfo); } }
		public static IList<IMemberInfo> GetColumns(ITypeInfo typeInfo) {
			return typeInfo.Members.Where(m => m.IsVisible && !m.IsList && m.MemberType != typeof(byte[])
				&& (m.FindAttribute<VisibleInListViewAttribute>() == null || m.FindAttribute<VisibleInListViewAttribute>().Value)).ToList();
		}
		public override object CurrentObject {
			get { return selected.Count > 0 ? selected[0] : null; }
			set { SetSelection(value == null ? new object[0] : new[] { value }); }
		}
		public override IList SelectedObjects { get { return selected.ToList(); } }
		public void SetSelection(IEnumerable objects) {
			selected.Clear();
			foreach(object obj in objects) if(obj != null) selected.Add(obj);
			OnSelectionChanged();
			OnCurrentObjectChanged();
		}
		public override void Refresh() { collectionSource.Reload(); }
		public event EventHandler CollectionChanged;
		public override void Dispose() {
			if(IsDisposed) return;
			collectionSource.Dispose();
			base.Dispose();
		}
	}

	public partial class DetailView : ObjectView {
		object currentObject;
		object savedKey;
		List<PropertyEditor> items;
		public DetailView(IObjectSpace objectSpace, object obj, bool isRoot) : this(objectSpace, obj, objectSpace.TypesInfo.FindTypeInfo(obj.GetType()), isRoot) { }
		public DetailView(IObjectSpace objectSpace, object obj, ITypeInfo objectTypeInfo, bool isRoot) : base(objectSpace, objectTypeInfo, isRoot) {
			Id = objectTypeInfo.Name + "_DetailView";
			currentObject = obj;
			ViewEditMode = ViewEditMode.Edit;
			// After a refresh or rollback of the object space the object is read again by its key.
			objectSpace.Refreshing += (s, e) => savedKey = currentObject != null && !objectSpace.IsNewObject(currentObject) ? objectSpace.GetKeyValue(currentObject) : null;
			objectSpace.RollingBack += (s, e) => savedKey = currentObject != null && !objectSpace.IsNewObject(currentObject) ? objectSpace.GetKeyValue(currentObject) : null;
			objectSpace.Reloaded += (s, e) => {
				if(savedKey != null) CurrentObject = objectSpace.GetObjectByKey(ObjectTypeInfo.Type, savedKey);
				savedKey = null;
			};
		}
		public ViewEditMode ViewEditMode { get; set; }
		public override object CurrentObject {
			get { return currentObject; }
			set {
				if(ReferenceEquals(currentObject, value)) return;
				currentObject = value;
				if(items != null) foreach(PropertyEditor editor in items) editor.CurrentObject = value;
				OnCurrentObjectChanged();
			}
		}
		// One property editor per visible member that is not a collection and not hidden with [VisibleInDetailView(false)].
		public IList<PropertyEditor> Items {
			get {
				if(items == null) {
					items = ObjectTypeInfo.Members.Where(m => m.IsVisible && !m.IsList
						&& (m.FindAttribute<VisibleInDetailViewAttribute>() == null || m.FindAttribute<VisibleInDetailViewAttribute>().Value))
						.Select(m => CreatePropertyEditor(m)).ToList();
				}
				return items.AsReadOnly();
			}
		}
		public IList<T> GetItems<T>() { return Items.OfType<T>().ToList(); }
		public ViewItem FindItem(string id) { return Items.FirstOrDefault(i => i.Id == id); }
		public PropertyEditor FindPropertyEditor(string propertyName) { return Items.FirstOrDefault(i => i.PropertyName == propertyName); }
		public override void Refresh() { if(items != null) foreach(PropertyEditor editor in items) editor.Refresh(); }
	}
}

namespace DevExpress.ExpressApp.Editors {
	public enum ViewEditMode { View, Edit }

	public interface IObjectPropertyEditor { }

	public abstract partial class ViewItem {
		protected ViewItem(View view, string id) { View = view; Id = id; }
		public string Id { get; private set; }
		public string Caption { get; set; }
		public View View { get; private set; }
		public object Control { get; set; }
		public virtual object CurrentObject { get; set; }
		public virtual void Refresh() { }
	}

	// Reads and writes one member of the detail view's current object; text input is converted to the member's type.
	public partial class PropertyEditor : ViewItem {
		readonly IMemberInfo memberInfo;
		readonly BoolList allowEdit = new BoolList();
		public PropertyEditor(DetailView view, IMemberInfo memberInfo) : base(view, memberInfo.Name) {
			this.memberInfo = memberInfo;
			Caption = memberInfo.DisplayName;
			CurrentObject = view.CurrentObject;
		}
		public IMemberInfo MemberInfo { get { return memberInfo; } }
		public string PropertyName { get { return memberInfo.Name; } }
		public Type PropertyType { get { return memberInfo.MemberType; } }
		public BoolList AllowEdit { get { return allowEdit; } }
		public bool ImmediatePostData {
			get { ImmediatePostDataAttribute attribute = memberInfo.FindAttribute<ImmediatePostDataAttribute>(); return attribute != null && attribute.Value; }
		}
		// Read-only also where the security does not let the current object's member be written, or read.
		public bool IsReadOnly {
			get {
				DetailView detailView = View as DetailView;
				return memberInfo.IsReadOnly || !allowEdit.ResultValue || (detailView != null && (detailView.ViewEditMode == ViewEditMode.View || !detailView.AllowEdit.ResultValue))
					|| IsProtected || (CurrentObject != null && !DataManipulationRight.CanEdit(View.ObjectTypeInfo.Type, PropertyName, CurrentObject, View.ObjectSpace));
			}
		}
		// The security does not let the current object's member be read: the editor shows the protected content text.
		public bool IsProtected {
			get { return CurrentObject != null && !DataManipulationRight.CanRead(View.ObjectTypeInfo.Type, PropertyName, CurrentObject, View.ObjectSpace); }
		}
		public bool IsReference { get { return !memberInfo.IsList && XafTypesInfo.Instance.FindTypeInfo(memberInfo.MemberType).IsDomainComponent && memberInfo.MemberType.IsClass && memberInfo.MemberType != typeof(string); } }
		public object PropertyValue {
			get { return CurrentObject == null ? null : memberInfo.GetValue(CurrentObject); }
			set {
				if(CurrentObject == null) return;
				memberInfo.SetValue(CurrentObject, ConvertValue(value, memberInfo.MemberType));
				if(ValueStored != null) ValueStored(this, EventArgs.Empty);
			}
		}
		// Objects a reference editor offers: the [DataSourceProperty] list when given, else every object of the member's type.
		public IList GetLookupObjects() {
			DataSourcePropertyAttribute dataSource = memberInfo.FindAttribute<DataSourcePropertyAttribute>();
			if(dataSource != null && CurrentObject != null) {
				IMemberInfo sourceMember = XafTypesInfo.Instance.FindTypeInfo(CurrentObject.GetType()).FindMember(dataSource.DataSourceProperty);
				IEnumerable values = sourceMember != null ? sourceMember.GetValue(CurrentObject) as IEnumerable : null;
				if(values != null) return values.Cast<object>().ToList();
			}
			return View.ObjectSpace != null ? View.ObjectSpace.GetObjects(memberInfo.MemberType) : new object[0];
		}
		public static object ConvertValue(object value, Type type) {
			Type target = Nullable.GetUnderlyingType(type) ?? type;
			if(value == null || (value is string && ((string)value).Length == 0 && target != typeof(string)))
				return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
			if(target.IsInstanceOfType(value)) return value;
			string text = value as string;
			if(text != null) {
				if(target == typeof(Guid)) return Guid.Parse(text);
				if(target.IsEnum) return Enum.Parse(target, text, true);
				if(target == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.CurrentCulture);
				if(target == typeof(TimeSpan)) return TimeSpan.Parse(text, CultureInfo.CurrentCulture);
			}
			if(target.IsEnum) return Enum.ToObject(target, value);
			return Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
		}
		public event EventHandler ValueStored;
	}
}
