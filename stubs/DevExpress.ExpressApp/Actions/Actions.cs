// Stand-in for the framework's actions: SimpleAction, ParametrizedAction and SingleChoiceAction with their Execute events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Actions {
	public enum SelectionDependencyType { Independent, RequireSingleObject, RequireMultipleObjects }
	public enum ActionItemPaintStyle { Default, Caption, Image, CaptionAndImage }
	public enum SingleChoiceActionItemType { ItemIsMode, ItemIsOperation }

	public class ActionBaseEventArgs : EventArgs {
		public ActionBaseEventArgs(ActionBase action) { Action = action; ShowViewParameters = new ShowViewParameters(); }
		public ActionBase Action { get; private set; }
		public ShowViewParameters ShowViewParameters { get; private set; }
	}
	public class SimpleActionExecuteEventArgs : ActionBaseEventArgs {
		public SimpleActionExecuteEventArgs(ActionBase action, View view) : base(action) {
			CurrentObject = view != null ? view.CurrentObject : null;
			SelectedObjects = view != null ? view.SelectedObjects : new object[0];
		}
		public object CurrentObject { get; private set; }
		public IList SelectedObjects { get; private set; }
	}
	public class ParametrizedActionExecuteEventArgs : SimpleActionExecuteEventArgs {
		public ParametrizedActionExecuteEventArgs(ActionBase action, View view, object parameterCurrentValue) : base(action, view) {
			ParameterCurrentValue = parameterCurrentValue;
		}
		public object ParameterCurrentValue { get; private set; }
	}
	public class SingleChoiceActionExecuteEventArgs : SimpleActionExecuteEventArgs {
		public SingleChoiceActionExecuteEventArgs(ActionBase action, View view, ChoiceActionItem selectedChoiceActionItem) : base(action, view) {
			SelectedChoiceActionItem = selectedChoiceActionItem;
		}
		public ChoiceActionItem SelectedChoiceActionItem { get; private set; }
	}
	public delegate void SimpleActionExecuteEventHandler(object sender, SimpleActionExecuteEventArgs e);
	public delegate void ParametrizedActionExecuteEventHandler(object sender, ParametrizedActionExecuteEventArgs e);
	public delegate void SingleChoiceActionExecuteEventHandler(object sender, SingleChoiceActionExecuteEventArgs e);

	public abstract class ActionBase : Component {
		public const string ViewTypeKey = "View type";
		public const string ObjectTypeKey = "Object type";
		public const string SelectionKey = "Selection";
		readonly BoolList active = new BoolList();
		readonly BoolList enabled = new BoolList();
		Controller controller;
		string id;
		string caption;
		protected ActionBase() {
			active.Changed += (s, e) => OnChanged();
			enabled.Changed += (s, e) => OnChanged();
			TypeOfView = typeof(View);
			Category = "Unspecified";
		}
		protected ActionBase(IContainer container) : this() { if(container != null) container.Add(this); }
		protected ActionBase(Controller owner, string id, string category) : this() {
			this.id = id;
			if(category != null) Category = category;
			if(owner != null) owner.Actions.Add(this);
		}
		public string Id { get { return id ?? (Site != null ? Site.Name : GetType().Name); } set { id = value; } }
		public string Caption { get { return caption ?? Id; } set { caption = value; OnChanged(); } }
		public string Category { get; set; }
		public string ToolTip { get; set; }
		public string ImageName { get; set; }
		public string ConfirmationMessage { get; set; }
		public bool QuickAccess { get; set; }
		public string Shortcut { get; set; }
		public object Tag { get; set; }
		public ActionItemPaintStyle PaintStyle { get; set; }
		public Type TargetObjectType { get; set; }
		public ViewType TargetViewType { get; set; }
		public Nesting TargetViewNesting { get; set; }
		public string TargetViewId { get; set; }
		public string TargetObjectsCriteria { get; set; }
		public Type TypeOfView { get; set; }
		public SelectionDependencyType SelectionDependencyType { get; set; }
		public BoolList Active { get { return active; } }
		public BoolList Enabled { get { return enabled; } }
		public Controller Controller { get { return controller; } }
		public XafApplication Application { get { return controller != null ? controller.Application : null; } }
		internal void SetController(Controller owner) { controller = owner; }
		public Frame Frame { get { return controller != null ? controller.Frame : null; } }
		public View View { get { return Frame != null ? Frame.View : null; } }
		// The action applies when its controller is active and the frame's view fits its target view type, object type and selection.
		public bool IsActive {
			get {
				// TargetViewId and TargetViewNesting play no part in this stub, unlike XAF, where
				// they limit the action to views with that id or that nesting.
				if(!active.ResultValue || controller == null || !controller.IsActivated) return false;
				View view = View;
				if(view == null) return TargetViewType == ViewType.Any && TargetObjectType == null;
				if(TypeOfView != null && !TypeOfView.IsInstanceOfType(view)) return false;
				if(TargetViewType == ViewType.ListView && !(view is ListView)) return false;
				if(TargetViewType == ViewType.DetailView && !(view is DetailView)) return false;
				if(TargetObjectType != null && (view.ObjectTypeInfo == null || !TargetObjectType.IsAssignableFrom(view.ObjectTypeInfo.Type))) return false;
				return true;
			}
		}
		public bool IsEnabled {
			get {
				// TargetObjectsCriteria is never checked in this stub, unlike XAF, which disables
				// the action when the selected objects do not fit that criteria.
				if(!enabled.ResultValue) return false;
				View view = View;
				int count = view != null && view.SelectedObjects != null ? view.SelectedObjects.Count : 0;
				if(SelectionDependencyType == SelectionDependencyType.RequireSingleObject && count != 1) return false;
				if(SelectionDependencyType == SelectionDependencyType.RequireMultipleObjects && count < 1) return false;
				return true;
			}
		}
		public event CancelEventHandler Executing;
		public event EventHandler<ActionBaseEventArgs> Executed;
		public event EventHandler<ActionBaseEventArgs> ExecuteCompleted;
		public event EventHandler Changed;
		protected void OnChanged() { if(Changed != null) Changed(this, EventArgs.Empty); }
		// Runs the handler between Executing and Executed, then shows the view the handler asked for.
		protected void ExecuteCore(Action raise, ActionBaseEventArgs args) {
			var cancel = new CancelEventArgs();
			if(Executing != null) Executing(this, cancel);
			if(cancel.Cancel) return;
			raise();
			if(Executed != null) Executed(this, args);
			if(args.ShowViewParameters.CreatedView != null && Application != null)
				Application.ShowViewStrategy.ShowView(args.ShowViewParameters, new ShowViewSource(Frame, this));
			if(ExecuteCompleted != null) ExecuteCompleted(this, args);
		}
		public override string ToString() { return Id; }
	}

	public class SimpleAction : ActionBase {
		public SimpleAction() { }
		public SimpleAction(IContainer container) : base(container) { }
		public SimpleAction(Controller owner, string id, string category) : base(owner, id, category) { }
		public event SimpleActionExecuteEventHandler Execute;
		public void DoExecute() {
			var args = new SimpleActionExecuteEventArgs(this, View);
			ExecuteCore(() => { if(Execute != null) Execute(this, args); }, args);
		}
	}

	public class ParametrizedAction : ActionBase {
		object value;
		Type valueType = typeof(string);
		public ParametrizedAction() { }
		public ParametrizedAction(IContainer container) : base(container) { }
		public ParametrizedAction(Controller owner, string id, string category, Type valueType) : base(owner, id, category) { ValueType = valueType; }
		public Type ValueType { get { return valueType; } set { valueType = value ?? typeof(string); } }
		public string ShortCaption { get; set; }
		public string NullValuePrompt { get; set; }
		public object Value {
			get { return value; }
			set {
				this.value = value;
				if(ValueChanged != null) ValueChanged(this, EventArgs.Empty);
				OnChanged();
			}
		}
		public event EventHandler ValueChanged;
		public event ParametrizedActionExecuteEventHandler Execute;
		public void DoExecute() { DoExecute(value); }
		// The value is converted to ValueType, kept as the action's Value and passed on as ParameterCurrentValue.
		public void DoExecute(object parameterValue) {
			object converted = ConvertValue(parameterValue);
			Value = converted;
			var args = new ParametrizedActionExecuteEventArgs(this, View, converted);
			ExecuteCore(() => { if(Execute != null) Execute(this, args); }, args);
		}
		object ConvertValue(object input) {
			if(input == null || valueType.IsInstanceOfType(input)) return input;
			string text = input as string;
			if(text != null && text.Length == 0) return null;
			Type target = Nullable.GetUnderlyingType(valueType) ?? valueType;
			if(text != null) {
				if(target == typeof(DateTime)) return DateTime.Parse(text, CultureInfo.CurrentCulture);
				if(target == typeof(Guid)) return Guid.Parse(text);
				if(target.IsEnum) return Enum.Parse(target, text, true);
			}
			return Convert.ChangeType(input, target, CultureInfo.CurrentCulture);
		}
	}

	public class ChoiceActionItem {
		readonly ChoiceActionItemCollection items;
		public ChoiceActionItem() { items = new ChoiceActionItemCollection(this); Active = new BoolList(); Enabled = new BoolList(); }
		public ChoiceActionItem(string caption, object data) : this(caption, caption, data) { }
		public ChoiceActionItem(string id, string caption, object data) : this() { Id = id; Caption = caption; Data = data; }
		public string Id { get; set; }
		public string Caption { get; set; }
		public object Data { get; set; }
		public string ImageName { get; set; }
		public string ToolTip { get; set; }
		public BoolList Active { get; private set; }
		public BoolList Enabled { get; private set; }
		public ChoiceActionItem ParentItem { get; internal set; }
		public ChoiceActionItemCollection Items { get { return items; } }
		public override string ToString() { return Caption; }
	}
	public class ChoiceActionItemCollection : Collection<ChoiceActionItem> {
		readonly ChoiceActionItem owner;
		public ChoiceActionItemCollection() { }
		internal ChoiceActionItemCollection(ChoiceActionItem owner) { this.owner = owner; }
		public event EventHandler Changed;
		protected override void InsertItem(int index, ChoiceActionItem item) { base.InsertItem(index, item); item.ParentItem = owner; OnChanged(); }
		protected override void RemoveItem(int index) { base.RemoveItem(index); OnChanged(); }
		protected override void ClearItems() { base.ClearItems(); OnChanged(); }
		protected override void SetItem(int index, ChoiceActionItem item) { base.SetItem(index, item); OnChanged(); }
		void OnChanged() { if(Changed != null) Changed(this, EventArgs.Empty); }
		public ChoiceActionItem FindItemByID(string id) {
			foreach(ChoiceActionItem item in this) {
				if(item.Id == id) return item;
				ChoiceActionItem found = item.Items.FindItemByID(id);
				if(found != null) return found;
			}
			return null;
		}
		public ChoiceActionItem Find(object data) { return this.FirstOrDefault(i => Equals(i.Data, data)); }
	}

	public class SingleChoiceAction : ActionBase {
		readonly ChoiceActionItemCollection items = new ChoiceActionItemCollection();
		ChoiceActionItem selectedItem;
		public SingleChoiceAction() { items.Changed += (s, e) => OnChanged(); }
		public SingleChoiceAction(IContainer container) : base(container) { items.Changed += (s, e) => OnChanged(); }
		public SingleChoiceAction(Controller owner, string id, string category) : base(owner, id, category) { items.Changed += (s, e) => OnChanged(); }
		public ChoiceActionItemCollection Items { get { return items; } }
		public SingleChoiceActionItemType ItemType { get; set; }
		public bool ShowItemsOnClick { get; set; }
		public ChoiceActionItem SelectedItem {
			get { return selectedItem; }
			set { selectedItem = value; if(SelectedItemChanged != null) SelectedItemChanged(this, EventArgs.Empty); }
		}
		public int SelectedIndex { get { return selectedItem != null ? items.IndexOf(selectedItem) : -1; } }
		public event EventHandler SelectedItemChanged;
		public event SingleChoiceActionExecuteEventHandler Execute;
		public void DoExecute(ChoiceActionItem item) {
			if(ItemType == SingleChoiceActionItemType.ItemIsMode) SelectedItem = item;
			var args = new SingleChoiceActionExecuteEventArgs(this, View, item);
			ExecuteCore(() => { if(Execute != null) Execute(this, args); }, args);
		}
	}
}
