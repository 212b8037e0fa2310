// Stand-in for the framework's controllers and frames: activation of controllers by view type, object type and window type.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Utils {
	// A list of named conditions; the result is true when every condition is true.
	public class BoolList {
		readonly Dictionary<string, bool> items = new Dictionary<string, bool>();
		public bool this[string key] {
			get { bool value; return !items.TryGetValue(key, out value) || value; }
			set { SetItemValue(key, value); }
		}
		public void SetItemValue(string key, bool value) {
			items[key] = value;
			OnChanged();
		}
		public void RemoveItem(string key) { if(items.Remove(key)) OnChanged(); }
		public void Clear() { items.Clear(); OnChanged(); }
		public bool Contains(string key) { return items.ContainsKey(key); }
		public IEnumerable<string> GetKeys() { return items.Keys.ToList(); }
		public int Count { get { return items.Count; } }
		public bool ResultValue { get { return items.Values.All(v => v); } }
		public event EventHandler<EventArgs> ResultValueChanged;
		public event EventHandler<EventArgs> Changed;
		bool lastResult = true;
		void OnChanged() {
			if(Changed != null) Changed(this, EventArgs.Empty);
			if(lastResult != ResultValue) {
				lastResult = ResultValue;
				if(ResultValueChanged != null) ResultValueChanged(this, EventArgs.Empty);
			}
		}
		public static implicit operator bool(BoolList list) { return list.ResultValue; }
		public override string ToString() { return ResultValue.ToString(); }
	}
}

namespace DevExpress.ExpressApp {
	public enum WindowType { Any, Main, Child }
	public enum TargetWindow { Default, Current, NewWindow, NewModalWindow }
	public enum InformationType { Success, Info, Warning, Error }
	public enum Nesting { Any, Root, Nested }

	public struct TemplateContext {
		readonly string name;
		public TemplateContext(string name) { this.name = name; }
		public string Name { get { return name ?? string.Empty; } }
		public static readonly TemplateContext Undefined = new TemplateContext("");
		public static readonly TemplateContext ApplicationWindow = new TemplateContext("ApplicationWindow");
		public static readonly TemplateContext View = new TemplateContext("View");
		public static readonly TemplateContext PopupWindow = new TemplateContext("PopupWindow");
		public static readonly TemplateContext LookupControl = new TemplateContext("LookupControl");
		public static readonly TemplateContext LogonWindow = new TemplateContext("LogonWindow");
		public static readonly TemplateContext NestedFrame = new TemplateContext("NestedFrame");
		public static bool operator ==(TemplateContext a, TemplateContext b) { return a.Name == b.Name; }
		public static bool operator !=(TemplateContext a, TemplateContext b) { return a.Name != b.Name; }
		public override bool Equals(object obj) { return obj is TemplateContext && ((TemplateContext)obj).Name == Name; }
		public override int GetHashCode() { return Name.GetHashCode(); }
		public override string ToString() { return Name; }
	}

	public class ActionList : System.Collections.ObjectModel.Collection<ActionBase> {
		readonly Controller owner;
		public ActionList(Controller owner) { this.owner = owner; }
		public ActionBase this[string id] { get { return this.FirstOrDefault(a => a.Id == id); } }
		protected override void InsertItem(int index, ActionBase item) {
			if(Contains(item)) return;
			base.InsertItem(index, item);
			item.SetController(owner);
		}
		public void AddRange(IEnumerable<ActionBase> actions) { foreach(ActionBase action in actions) Add(action); }
	}

	public class Controller : Component {
		public const string ControllerActiveKey = "Controller active";
		readonly ActionList actions;
		readonly BoolList active = new BoolList();
		Frame frame;
		XafApplication application;
		bool isActivated;
		public Controller() {
			actions = new ActionList(this);
			active.Changed += (s, e) => UpdateActivity();
		}
		public string Name { get { return GetType().FullName; } }
		public virtual string Id { get { return Name; } }
		public ActionList Actions { get { return actions; } }
		public BoolList Active { get { return active; } }
		public Frame Frame { get { return frame; } }
		public XafApplication Application {
			get { return application ?? (frame != null ? frame.Application : null); }
			set { application = value; }
		}
		public bool IsActivated { get { return isActivated; } }
		public void SetFrame(Frame frame) {
			if(this.frame == frame) return;
			if(isActivated) Deactivate();
			this.frame = frame;
			if(frame != null) {
				if(application == null) application = frame.Application;
				OnFrameAssigned();
				if(FrameAssigned != null) FrameAssigned(this, EventArgs.Empty);
			}
			UpdateActivity();
		}
		protected virtual void OnFrameAssigned() { }
		protected internal virtual bool IsAcceptable() { return frame != null; }
		// Activates or deactivates the controller to match its frame, its Active list and its target conditions.
		public void UpdateActivity() {
			bool shouldBeActive = frame != null && active.ResultValue && IsAcceptable();
			if(shouldBeActive && !isActivated) Activate();
			else if(!shouldBeActive && isActivated) Deactivate();
		}
		void Activate() {
			isActivated = true;
			foreach(ActionBase action in actions) action.Active[ControllerActiveKey] = true;
			OnActivated();
			if(Activated != null) Activated(this, EventArgs.Empty);
		}
		internal void Deactivate() {
			if(!isActivated) return;
			isActivated = false;
			OnDeactivated();
			foreach(ActionBase action in actions) action.Active[ControllerActiveKey] = false;
			if(Deactivated != null) Deactivated(this, EventArgs.Empty);
		}
		protected virtual void OnActivated() { }
		protected virtual void OnDeactivated() { }
		public event EventHandler Activated;
		public event EventHandler Deactivated;
		public event EventHandler FrameAssigned;
		protected override void Dispose(bool disposing) {
			if(disposing && isActivated) Deactivate();
			base.Dispose(disposing);
		}
	}

	public partial class ViewController : Controller {
		View view;
		ViewType targetViewType = ViewType.Any;
		public Type TargetObjectType { get; set; }
		public ViewType TargetViewType { get { return targetViewType; } set { targetViewType = value; } }
		public Nesting TargetViewNesting { get; set; }
		public string TargetViewId { get; set; }
		public View View { get { return view; } }
		public IObjectSpace ObjectSpace { get { return view != null ? view.ObjectSpace : null; } }
		protected virtual Type RequiredViewType { get { return typeof(View); } }
		internal void SetView(View view) {
			if(this.view == view) return;
			if(IsActivated) Deactivate();
			if(this.view != null) this.view.ControlsCreated -= View_ControlsCreated;
			View oldView = this.view;
			this.view = view;
			OnViewAssigned(oldView);
			if(view != null) view.ControlsCreated += View_ControlsCreated;
			UpdateActivity();
			if(IsActivated && view.IsControlCreated) OnViewControlsCreated();
		}
		void View_ControlsCreated(object sender, EventArgs e) {
			if(IsActivated) OnViewControlsCreated();
			if(ViewControlsCreated != null) ViewControlsCreated(this, EventArgs.Empty);
		}
		protected internal override bool IsAcceptable() {
			if(!base.IsAcceptable() || view == null || !RequiredViewType.IsInstanceOfType(view)) return false;
			if(targetViewType == ViewType.ListView && !(view is ListView)) return false;
			if(targetViewType == ViewType.DetailView && !(view is DetailView)) return false;
			if(targetViewType == ViewType.DashboardView && (view is ObjectView)) return false;
			if(TargetViewNesting == Nesting.Root && !view.IsRoot) return false;
			if(TargetViewNesting == Nesting.Nested && view.IsRoot) return false;
			if(!string.IsNullOrEmpty(TargetViewId) && TargetViewId.Split(';').Select(s => s.Trim()).All(id => id != view.Id)) return false;
			if(TargetObjectType != null) {
				Type objectType = view.ObjectTypeInfo != null ? view.ObjectTypeInfo.Type : null;
				if(objectType == null || !TargetObjectType.IsAssignableFrom(objectType)) return false;
			}
			return true;
		}
		protected virtual void OnViewControlsCreated() { }
		public event EventHandler ViewControlsCreated;
	}

	public class ViewController<TView> : ViewController where TView : View {
		public new TView View { get { return (TView)base.View; } }
		protected override Type RequiredViewType { get { return typeof(TView); } }
	}

	public class WindowController : Controller {
		public WindowType TargetWindowType { get; set; }
		public Window Window { get { return Frame as Window; } }
		protected internal override bool IsAcceptable() {
			if(!base.IsAcceptable()) return false;
			if(TargetWindowType == WindowType.Any) return true;
			Window window = Window;
			return window != null && (TargetWindowType == WindowType.Main) == window.IsMain;
		}
	}

	// Gives a popup window Accept and Cancel actions; accepting commits the popup view's object space and closes the window.
	public class DialogController : WindowController {
		public DialogController() {
			AcceptAction = new SimpleAction(this, "DialogOK", "PopupActions") { Caption = "OK" };
			CancelAction = new SimpleAction(this, "DialogCancel", "PopupActions") { Caption = "Cancel" };
			AcceptAction.Execute += (s, e) => {
				// The Cancel flag of the Accepting arguments is never read in this stub, so the
				// commit and the close below run even when a handler sets it; in XAF, setting
				// Cancel in Accepting keeps the dialog open.
				if(Accepting != null) Accepting(this, new DialogControllerAcceptingEventArgs(e));
				if(SaveOnAccept && Frame.View != null && Frame.View.ObjectSpace != null && Frame.View.ObjectSpace.IsModified) Frame.View.ObjectSpace.CommitChanges();
				if(CloseOnAccept && Window != null) Window.Close();
			};
			CancelAction.Execute += (s, e) => {
				if(Cancelling != null) Cancelling(this, EventArgs.Empty);
				if(Window != null) Window.Close();
			};
			SaveOnAccept = true;
			CloseOnAccept = true;
		}
		public SimpleAction AcceptAction { get; private set; }
		public SimpleAction CancelAction { get; private set; }
		public bool SaveOnAccept { get; set; }
		public bool CloseOnAccept { get; set; }
		public event EventHandler<DialogControllerAcceptingEventArgs> Accepting;
		public event EventHandler Cancelling;
	}
	public class DialogControllerAcceptingEventArgs : CancelEventArgs {
		public DialogControllerAcceptingEventArgs(SimpleActionExecuteEventArgs acceptActionArgs) { AcceptActionArgs = acceptActionArgs; }
		public SimpleActionExecuteEventArgs AcceptActionArgs { get; private set; }
	}

	public class ShowViewParameters {
		readonly List<Controller> controllers = new List<Controller>();
		public ShowViewParameters() { CreateAllControllers = true; }
		public ShowViewParameters(View view) : this() { CreatedView = view; }
		public View CreatedView { get; set; }
		public TargetWindow TargetWindow { get; set; }
		public TemplateContext Context { get; set; }
		public List<Controller> Controllers { get { return controllers; } }
		public bool CreateAllControllers { get; set; }
		public void Assign(ShowViewParameters parameters) {
			CreatedView = parameters.CreatedView; TargetWindow = parameters.TargetWindow; Context = parameters.Context;
			CreateAllControllers = parameters.CreateAllControllers;
			controllers.Clear(); controllers.AddRange(parameters.Controllers);
		}
	}

	public class ShowViewSource {
		public ShowViewSource(Frame sourceFrame, ActionBase sourceAction) { SourceFrame = sourceFrame; SourceAction = sourceAction; }
		public Frame SourceFrame { get; private set; }
		public ActionBase SourceAction { get; private set; }
	}

	public partial class Frame : IDisposable {
		readonly XafApplication application;
		readonly List<Controller> controllers = new List<Controller>();
		View view;
		public Frame(XafApplication application, TemplateContext context, IEnumerable<Controller> controllers) {
			this.application = application;
			Context = context;
			if(controllers != null) RegisterControllers(controllers);
		}
		public Frame(XafApplication application, TemplateContext context, params Controller[] controllers) : this(application, context, (IEnumerable<Controller>)controllers) { }
		public XafApplication Application { get { return application; } }
		public TemplateContext Context { get; set; }
		public View View { get { return view; } }
		/// <summary>
		/// This stub returns a read-only list in registration order and accepts two controllers of
		/// the same type. XAF's Frame.Controllers is a dictionary keyed by controller type, holding
		/// one controller per type.
		/// </summary>
		public IList<Controller> Controllers { get { return controllers.AsReadOnly(); } }
		public bool IsDisposed { get; private set; }
		public void RegisterController(Controller controller) {
			if(controller == null || controllers.Contains(controller)) return;
			controllers.Add(controller);
			controller.SetFrame(this);
			ViewController viewController = controller as ViewController;
			if(viewController != null && view != null) viewController.SetView(view);
		}
		public void RegisterControllers(IEnumerable<Controller> items) { foreach(Controller controller in items.ToList()) RegisterController(controller); }
		public T GetController<T>() where T : Controller { return controllers.OfType<T>().FirstOrDefault(); }
		public Controller GetController(Type type) { return controllers.FirstOrDefault(type.IsInstanceOfType); }
		// Every registered action of the frame's controllers; ActionBase.Active tells whether it applies now.
		public IEnumerable<ActionBase> Actions { get { return controllers.SelectMany(c => c.Actions).ToList(); } }
		public IEnumerable<ActionBase> ActiveActions { get { return Actions.Where(a => a.Active.ResultValue && a.Enabled.ResultValue).ToList(); } }
		public ActionBase FindAction(string id) { return Actions.FirstOrDefault(a => a.Id == id); }
		public bool SetView(View view) { return SetView(view, true, null); }
		public virtual bool SetView(View view, bool updateControllers, Frame sourceFrame) {
			if(this.view == view) return true;
			if(ViewChanging != null) ViewChanging(this, new ViewChangingEventArgs(view, sourceFrame));
			View old = this.view;
			if(old != null) foreach(ViewController controller in controllers.OfType<ViewController>()) controller.SetView(null);
			this.view = view;
			if(view != null && view.Frame == null) view.Frame = this;
			if(updateControllers) foreach(ViewController controller in controllers.OfType<ViewController>().ToList()) controller.SetView(view);
			if(ViewChanged != null) ViewChanged(this, new ViewChangedEventArgs(view, sourceFrame));
			return true;
		}
		public void UpdateControllers() { foreach(Controller controller in controllers.ToList()) controller.UpdateActivity(); }
		public event EventHandler<ViewChangingEventArgs> ViewChanging;
		public event EventHandler<ViewChangedEventArgs> ViewChanged;
		public event EventHandler Disposed;
		public virtual void Dispose() {
			if(IsDisposed) return;
			IsDisposed = true;
			View old = view;
			SetView(null);
			foreach(Controller controller in controllers) { controller.SetFrame(null); controller.Dispose(); }
			controllers.Clear();
			if(old != null && !old.IsDisposed) old.Dispose();
			if(Disposed != null) Disposed(this, EventArgs.Empty);
		}
	}
	public class ViewChangingEventArgs : EventArgs {
		public ViewChangingEventArgs(View view, Frame sourceFrame) { View = view; SourceFrame = sourceFrame; }
		public View View { get; private set; }
		public Frame SourceFrame { get; private set; }
	}
	public class ViewChangedEventArgs : EventArgs {
		public ViewChangedEventArgs(View view, Frame sourceFrame) { View = view; SourceFrame = sourceFrame; }
		public View View { get; private set; }
		public Frame SourceFrame { get; private set; }
	}

	public partial class Window : Frame {
		public Window(XafApplication application, TemplateContext context, IEnumerable<Controller> controllers, bool isMain)
			: base(application, context, (IEnumerable<Controller>)null) {
			IsMain = isMain;
			if(controllers != null) RegisterControllers(controllers);
		}
		public bool IsMain { get; private set; }
		public bool Close() {
			var args = new CancelEventArgs();
			if(Closing != null) Closing(this, args);
			if(args.Cancel) return false;
			if(Closed != null) Closed(this, EventArgs.Empty);
			Dispose();
			return true;
		}
		public event CancelEventHandler Closing;
		public event EventHandler Closed;
	}
}
