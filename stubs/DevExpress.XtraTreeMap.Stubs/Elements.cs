// Stand-in for the treemap library's element tree: owners, change propagation and the collections elements hold.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using DevExpress.TreeMap;
using DevExpress.XtraPrinting;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DevExpress.XtraTreeMap")]

namespace DevExpress.XtraTreeMap.Native {
	public enum UpdateType { Appearance, Layout, Data }

	public interface ISupportPropertyChanged {
		void PropertyChanged(UpdateType updateType);
		void PropertyChanging();
	}
	public interface IOwnedElement {
		HierarchicalElement Owner { get; set; }
	}
	public interface IItemsHolder<T> where T : class, IHierarchicalItem {
		HierarchicalItemCollectionBase<T> Items { get; }
	}
	public interface IFlatDataAdapter {
		IList<IHierarchicalItem> Items { get; }
		IHierarchicalItem CreateItem(double value, object label, object tag);
		IHierarchicalItem CreateGroupItem(int level, object label, object tag);
		void UpdateData();
		IEnumerable<string> Groups { get; }
	}
	public interface IDataSourceProvider {
		object DataSource { get; }
		string DataMember { get; }
	}
	public interface IGroupValueProvider { }
	public interface IRenderer { }
	public interface ITreeMapEventsListener {
		void OnSelectionChanged(SelectionChangedEventArgs e);
	}
	public interface ITreeMapContainer {
		void Changing();
		void Changed();
		void Invalidate();
		bool IsSkinActive { get; }
		ITreeMapEventsListener EventsListener { get; }
		bool DesignMode { get; }
		Rectangle ClientRectangle { get; }
		ComponentExporter CreateComponentExporter();
		IServiceProvider ServiceProvider { get; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class NonTestablePropertyAttribute : Attribute { }

	// An element knows its owner; a change is passed up the owner chain to the control, which repaints.
	public abstract class HierarchicalElement : IOwnedElement {
		HierarchicalElement owner;
		protected HierarchicalElement() { }
		protected HierarchicalElement(HierarchicalElement owner) {
			this.owner = owner;
		}
		protected internal HierarchicalElement Owner { get { return owner; } }
		HierarchicalElement IOwnedElement.Owner {
			get { return owner; }
			set {
				if(owner == value)
					return;
				HierarchicalElement oldOwner = owner;
				owner = value;
				OnOwnerChanged(oldOwner, value);
			}
		}
		protected virtual void OnOwnerChanged(HierarchicalElement oldOwner, HierarchicalElement newOwner) { }
		protected internal virtual void ApplyPropertyChanging() {
			if(owner != null)
				owner.ApplyPropertyChanging();
		}
		protected internal virtual void ProcessChanged(UpdateType updateType) {
			if(owner != null)
				owner.ProcessChanged(updateType);
		}
		protected void ApplyPropertyChanged() {
			ProcessChanged(UpdateType.Appearance);
		}
		protected void SetValue<T>(ref T field, T value, UpdateType updateType) {
			if(EqualityComparer<T>.Default.Equals(field, value))
				return;
			ApplyPropertyChanging();
			field = value;
			ProcessChanged(updateType);
		}
		protected virtual bool XtraShouldSerialize(string propertyName) {
			return true;
		}
		protected internal virtual bool ShouldSerialize() {
			return true;
		}
		protected virtual HierarchicalElement CreateObjectForCloneCore() {
			return null;
		}
	}
	public abstract class SunburstElement : HierarchicalElement {
		protected SunburstElement() { }
		protected SunburstElement(HierarchicalElement owner) : base(owner) { }
		protected abstract SunburstElement CreateObjectForClone();
		protected override HierarchicalElement CreateObjectForCloneCore() {
			return CreateObjectForClone();
		}
		public virtual void Assign(SunburstElement obj) { }
	}
	public abstract class TreeMapElement : HierarchicalElement {
		protected TreeMapElement() { }
		protected abstract TreeMapElement CreateObjectForClone();
		protected override HierarchicalElement CreateObjectForCloneCore() {
			return CreateObjectForClone();
		}
		public virtual void Assign(TreeMapElement obj) { }
	}

	// Items of an adapter or of a group item: they take the collection's owner; every change raises CollectionChanged.
	public class HierarchicalItemCollectionBase<T> : Collection<IHierarchicalItem>, IEnumerable<T>, IOwnedElement where T : class, IHierarchicalItem {
		HierarchicalElement owner;
		public event EventHandler CollectionChanged;
		public new T this[int index] {
			get { return (T)base[index]; }
			set { base[index] = value; }
		}
		HierarchicalElement IOwnedElement.Owner {
			get { return owner; }
			set {
				owner = value;
				foreach(IHierarchicalItem item in this)
					SetOwner(item, value);
			}
		}
		static void SetOwner(IHierarchicalItem item, HierarchicalElement value) {
			IOwnedElement ownedElement = item as IOwnedElement;
			if(ownedElement != null)
				ownedElement.Owner = value;
		}
		void RaiseCollectionChanged() {
			if(CollectionChanged != null)
				CollectionChanged(this, EventArgs.Empty);
		}
		protected override void InsertItem(int index, IHierarchicalItem item) {
			base.InsertItem(index, (T)item);
			SetOwner(item, owner);
			RaiseCollectionChanged();
		}
		protected override void SetItem(int index, IHierarchicalItem item) {
			SetOwner(this[index], null);
			base.SetItem(index, (T)item);
			SetOwner(item, owner);
			RaiseCollectionChanged();
		}
		protected override void RemoveItem(int index) {
			SetOwner(this[index], null);
			base.RemoveItem(index);
			RaiseCollectionChanged();
		}
		protected override void ClearItems() {
			foreach(IHierarchicalItem item in this)
				SetOwner(item, null);
			base.ClearItems();
			RaiseCollectionChanged();
		}
		IEnumerator<T> IEnumerable<T>.GetEnumerator() {
			foreach(IHierarchicalItem item in this)
				yield return (T)item;
		}
	}

	// A list that can be written as one string (items joined by Separator) and read back from it.
	public abstract class TreeMapNotificationCollection<T> : Collection<T> {
		public const char Separator = ';';
		public event EventHandler CollectionChanged;
		protected TreeMapNotificationCollection() { }
		protected TreeMapNotificationCollection(string str) {
			if(!string.IsNullOrEmpty(str))
				CreateCollection(str, Separator);
		}
		protected IList<T> InnerList { get { return Items; } }
		protected abstract void CreateCollection(string str, char separator);
		internal void Parse(string str) {
			Items.Clear();
			if(!string.IsNullOrEmpty(str))
				CreateCollection(str, Separator);
			RaiseCollectionChanged();
		}
		void RaiseCollectionChanged() {
			if(CollectionChanged != null)
				CollectionChanged(this, EventArgs.Empty);
		}
		public override string ToString() {
			return string.Join(Separator.ToString(), this);
		}
		protected override void InsertItem(int index, T item) {
			base.InsertItem(index, item);
			RaiseCollectionChanged();
		}
		protected override void SetItem(int index, T item) {
			base.SetItem(index, item);
			RaiseCollectionChanged();
		}
		protected override void RemoveItem(int index) {
			base.RemoveItem(index);
			RaiseCollectionChanged();
		}
		protected override void ClearItems() {
			base.ClearItems();
			RaiseCollectionChanged();
		}
	}
}
