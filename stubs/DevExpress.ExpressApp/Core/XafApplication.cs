// Stand-in for the framework's application object: module loading, types info, object spaces, database update, logon, views, controllers, navigation.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Model.NodeGenerators;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Xpo.Updating;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp {
	public enum DatabaseUpdateMode { Never, UpdateDatabaseAlways, UpdateOldDatabase }
	public enum CheckCompatibilityType { ModuleInfo, DatabaseSchema }

	public class CreateCustomObjectSpaceProviderEventArgs : EventArgs {
		readonly List<IObjectSpaceProvider> providers = new List<IObjectSpaceProvider>();
		public CreateCustomObjectSpaceProviderEventArgs(string connectionString) { ConnectionString = connectionString; }
		public string ConnectionString { get; private set; }
		public IObjectSpaceProvider ObjectSpaceProvider { get; set; }
		public IList<IObjectSpaceProvider> ObjectSpaceProviders { get { return providers; } }
	}
	public class LogonEventArgs : EventArgs {
		public LogonEventArgs(object logonParameters) { LogonParameters = logonParameters; }
		public object LogonParameters { get; private set; }
	}
	public class LogonFailedEventArgs : HandledEventArgs {
		public LogonFailedEventArgs(object logonParameters, Exception exception) { LogonParameters = logonParameters; Exception = exception; }
		public object LogonParameters { get; private set; }
		public Exception Exception { get; private set; }
	}
	public class ObjectSpaceCreatedEventArgs : EventArgs {
		public ObjectSpaceCreatedEventArgs(IObjectSpace objectSpace) { ObjectSpace = objectSpace; }
		public IObjectSpace ObjectSpace { get; private set; }
	}

	// One entry of the navigation, read from a navigation item of the model: the view it opens, and for a detail view the key of its object.
	public class NavigationItemInfo {
		public NavigationItemInfo(string group, string caption, Type objectType, string imageName, string viewId, string itemPath, string objectKey) {
			Group = group; Caption = caption; ObjectType = objectType; ImageName = imageName; ViewId = viewId; ItemPath = itemPath; ObjectKey = objectKey;
		}
		public string Group { get; private set; }
		public string Caption { get; private set; }
		public Type ObjectType { get; private set; }
		public string ImageName { get; private set; }
		public string ViewId { get; private set; }
		public string ItemPath { get; private set; }
		public string ObjectKey { get; private set; }
		public bool IsDetailView { get { return ViewId.EndsWith("_DetailView"); } }
		public override string ToString() { return Group + "/" + Caption; }
	}
	public class ViewCreatedEventArgs : EventArgs {
		public ViewCreatedEventArgs(View view) { View = view; }
		public View View { get; private set; }
	}

	public class ShowViewStrategyBase {
		readonly XafApplication application;
		readonly List<Window> windows = new List<Window>();
		readonly List<string> messages = new List<string>();
		public ShowViewStrategyBase(XafApplication application) { this.application = application; }
		public XafApplication Application { get { return application; } }
		public IList<Window> Windows { get { return windows.AsReadOnly(); } }
		public IList<string> Messages { get { return messages.AsReadOnly(); } }
		public string LastMessage { get { return messages.Count > 0 ? messages[messages.Count - 1] : null; } }
		// Current: the source frame takes the view; otherwise a new window with the application's controllers shows it.
		public virtual void ShowView(ShowViewParameters parameters, ShowViewSource showViewSource) {
			View view = parameters.CreatedView;
			if(view == null) return;
			Frame source = showViewSource != null ? showViewSource.SourceFrame : null;
			if(parameters.TargetWindow == TargetWindow.Current && source != null) {
				source.SetView(view, true, source);
				ShowViewInFrame(source, view);
				return;
			}
			TemplateContext context = parameters.Context == TemplateContext.Undefined ? TemplateContext.View : parameters.Context;
			Window window = application.CreateWindow(context, parameters.Controllers, parameters.CreateAllControllers, false);
			windows.Add(window);
			window.Disposed += (s, e) => windows.Remove(window);
			window.SetView(view, true, source);
			ShowWindow(window, parameters.TargetWindow == TargetWindow.NewModalWindow, source);
		}
		/// <summary>
		/// Empty in this stub, so a view placed in the current frame is not displayed; in XAF the
		/// platform's show-view strategy displays it.
		/// </summary>
		protected virtual void ShowViewInFrame(Frame frame, View view) { }
		/// <summary>
		/// Empty in this stub: the new window, modal or not, is only recorded in Windows, while in
		/// XAF the platform's strategy displays it.
		/// </summary>
		protected virtual void ShowWindow(Window window, bool modal, Frame sourceFrame) { }
		public void ShowMessage(string message) { ShowMessage(message, InformationType.Info, 5000); }
		public void ShowMessage(string message, InformationType type) { ShowMessage(message, type, 5000); }
		public void ShowMessage(string message, InformationType type, int displayInterval) {
			messages.Add(message);
			ShowMessageCore(message, type, displayInterval);
		}
		protected virtual void ShowMessageCore(string message, InformationType type, int displayInterval) {
			// This stub only writes messages to the trace log and stores them in Messages; XAF
			// shows them to the user as a notification.
			Tracing.Tracer.LogText("Message ({0}): {1}", type, message);
		}
	}

	public partial class XafApplication : Component {
		readonly ModuleList modules = new ModuleList();
		readonly List<IObjectSpaceProvider> objectSpaceProviders = new List<IObjectSpaceProvider>();
		readonly List<Type> controllerTypes = new List<Type>();
		ISecurityStrategyBase security;
		ShowViewStrategyBase showViewStrategy;
		IObjectSpace logonObjectSpace;
		ModelNode model;
		public XafApplication() {
			DatabaseUpdateMode = DatabaseUpdateMode.Never;
			CurrentUserIdOperator.Register();
		}
		public string ApplicationName { get; set; }
		public string Title { get; set; }
		public string ConnectionString { get; set; }
		public DatabaseUpdateMode DatabaseUpdateMode { get; set; }
		/// <summary>
		/// This stub never reads CheckCompatibilityType: an old database is always detected by
		/// comparing stored ModuleInfo versions. In XAF this property chooses whether compatibility
		/// is checked by module versions or by the database schema.
		/// </summary>
		public CheckCompatibilityType CheckCompatibilityType { get; set; }
		public ModuleList Modules { get { return modules; } }
		public IList<IObjectSpaceProvider> ObjectSpaceProviders { get { return objectSpaceProviders; } }
		public IObjectSpaceProvider ObjectSpaceProvider { get { return objectSpaceProviders.FirstOrDefault(); } }
		public ITypesInfo TypesInfo { get { return XafTypesInfo.Instance; } }
		public ISecurityStrategyBase Security {
			get { return security; }
			set { security = value; if(IsSetupComplete) SecuritySystem.SetInstance(value); }
		}
		public bool IsSetupComplete { get; private set; }
		public bool IsLoggedOn { get; private set; }
		public Window MainWindow { get; protected set; }
		public IList<Type> ControllerTypes { get { return controllerTypes.AsReadOnly(); } }
		public IModelApplication Model {
			get {
				if(model == null) { model = new ModelNode("Application"); model.Title = Title ?? ApplicationName; }
				return model;
			}
		}
		public ShowViewStrategyBase ShowViewStrategy {
			get { if(showViewStrategy == null) showViewStrategy = CreateShowViewStrategy(); return showViewStrategy; }
			set { showViewStrategy = value; }
		}
		protected virtual ShowViewStrategyBase CreateShowViewStrategy() { return new ShowViewStrategyBase(this); }

		public event EventHandler SettingUp;
		public event EventHandler SetupComplete;
		public event EventHandler<CreateCustomObjectSpaceProviderEventArgs> CreateCustomObjectSpaceProvider;
		public event EventHandler<ObjectSpaceCreatedEventArgs> ObjectSpaceCreated;
		public event EventHandler<ViewCreatedEventArgs> ViewCreated;
		public event EventHandler DatabaseUpdated;
		public event EventHandler<LogonEventArgs> LoggingOn;
		public event EventHandler<LogonEventArgs> LoggedOn;
		public event EventHandler<LogonFailedEventArgs> LogonFailed;
		public event CancelEventHandler LoggingOff;
		public event EventHandler LoggedOff;

		public void Setup() { Setup(ApplicationName, objectSpaceProviders.ToList(), modules, security); }
		public void Setup(string applicationName, IObjectSpaceProvider objectSpaceProvider) {
			Setup(applicationName, objectSpaceProvider != null ? new List<IObjectSpaceProvider> { objectSpaceProvider } : new List<IObjectSpaceProvider>(), modules, security);
		}
		public void Setup(string applicationName, IObjectSpaceProvider objectSpaceProvider, ModuleList modules, ISecurityStrategyBase security) {
			Setup(applicationName, objectSpaceProvider != null ? new List<IObjectSpaceProvider> { objectSpaceProvider } : new List<IObjectSpaceProvider>(), modules, security);
		}
		// Loads the modules (required ones first), builds types info, creates the object space provider when none was given,
		// sets the security system, and updates the database when DatabaseUpdateMode asks for it.
		public virtual void Setup(string applicationName, IList<IObjectSpaceProvider> providers, ModuleList moduleList, ISecurityStrategyBase securityStrategy) {
			if(IsSetupComplete) return;
			if(SettingUp != null) SettingUp(this, EventArgs.Empty);
			ApplicationName = applicationName ?? ApplicationName ?? GetType().Name;
			security = securityStrategy;
			SecuritySystem.SetInstance(security);
			CurrentUserIdOperator.Register();
			LoadModules(moduleList ?? modules);
			foreach(ModuleBase module in modules) module.Setup(this);
			XpoTypesInfoHelper.ForceInitialize();
			TypesInfo.RegisterEntity(typeof(ModuleInfo));
			foreach(ModuleBase module in modules)
				foreach(Type type in module.GetExportedTypes()) TypesInfo.RegisterEntity(type);
			foreach(ModuleBase module in modules) module.CustomizeTypesInfo(TypesInfo);
			controllerTypes.Clear();
			foreach(ModuleBase module in modules)
				foreach(Type type in module.GetControllerTypes()) if(!controllerTypes.Contains(type)) controllerTypes.Add(type);
			if(providers != null) foreach(IObjectSpaceProvider provider in providers) if(!objectSpaceProviders.Contains(provider)) objectSpaceProviders.Add(provider);
			if(objectSpaceProviders.Count == 0) {
				var args = new CreateCustomObjectSpaceProviderEventArgs(ConnectionString);
				if(CreateCustomObjectSpaceProvider != null) CreateCustomObjectSpaceProvider(this, args);
				if(args.ObjectSpaceProvider == null && args.ObjectSpaceProviders.Count == 0) CreateDefaultObjectSpaceProvider(args);
				if(args.ObjectSpaceProvider != null) objectSpaceProviders.Add(args.ObjectSpaceProvider);
				objectSpaceProviders.AddRange(args.ObjectSpaceProviders.Where(p => !objectSpaceProviders.Contains(p)));
			}
			CreateModelNodes();
			IsSetupComplete = true;
			if(SetupComplete != null) SetupComplete(this, EventArgs.Empty);
			if(DatabaseUpdateMode == DatabaseUpdateMode.UpdateDatabaseAlways || (DatabaseUpdateMode == DatabaseUpdateMode.UpdateOldDatabase && IsDatabaseOld()))
				UpdateDatabase();
		}
		protected virtual void CreateDefaultObjectSpaceProvider(CreateCustomObjectSpaceProviderEventArgs args) {
			if(string.IsNullOrEmpty(args.ConnectionString)) throw new InvalidOperationException("The application has neither an object space provider nor a connection string.");
			args.ObjectSpaceProvider = new XPObjectSpaceProvider(args.ConnectionString, null);
		}
		void LoadModules(IEnumerable<ModuleBase> given) {
			var result = new ModuleList();
			foreach(ModuleBase module in given.ToList()) AddModule(module, result);
			modules.Clear();
			modules.AddRange(result);
		}
		static void AddModule(ModuleBase module, ModuleList result) {
			if(result.Contains(module) || result.FindModule(module.GetType()) != null) return;
			foreach(Type required in module.GetRequiredModuleTypes()) {
				if(result.Any(m => required.IsInstanceOfType(m))) continue;
				if(required.IsAbstract) throw new InvalidOperationException("The required module " + required.FullName + " is abstract and no module derived from it was added.");
				AddModule((ModuleBase)Activator.CreateInstance(required), result);
			}
			result.Add(module);
		}

		public IObjectSpace CreateObjectSpace() { return CreateObjectSpace(null); }
		public IObjectSpace CreateObjectSpace(Type objectType) {
			// objectType is ignored in this stub, and the first provider always creates the space;
			// XAF picks, among several providers, the one that handles the given type.
			IObjectSpaceProvider provider = ObjectSpaceProvider;
			if(provider == null) throw new InvalidOperationException("Setup has not created an object space provider.");
			IObjectSpace objectSpace = provider.CreateObjectSpace();
			if(ObjectSpaceCreated != null) ObjectSpaceCreated(this, new ObjectSpaceCreatedEventArgs(objectSpace));
			return objectSpace;
		}

		Dictionary<string, Version> ReadModuleVersions(IObjectSpace objectSpace) {
			var result = new Dictionary<string, Version>();
			foreach(ModuleInfo info in objectSpace.GetObjects<ModuleInfo>()) {
				Version version;
				if(info.Name != null && Version.TryParse(info.Version, out version)) result[info.Name] = version;
			}
			return result;
		}
		bool IsDatabaseOld() {
			using(IObjectSpace objectSpace = ObjectSpaceProvider.CreateObjectSpace()) {
				var stored = ReadModuleVersions(objectSpace);
				return modules.Any(m => { Version v; return !stored.TryGetValue(m.Name, out v) || v < m.Version; });
			}
		}
		// Runs every module's updaters: all UpdateDatabaseBeforeUpdateSchema, the schema update, all UpdateDatabaseAfterUpdateSchema;
		// then stores the module versions and commits.
		public virtual void UpdateDatabase() {
			IObjectSpaceProvider provider = ObjectSpaceProvider;
			using(IObjectSpace objectSpace = provider.CreateUpdatingObjectSpace(true)) {
				Dictionary<string, Version> stored = ReadModuleVersions(objectSpace);
				var updaters = new List<ModuleUpdater>();
				foreach(ModuleBase module in modules) {
					Version fromDB;
					if(!stored.TryGetValue(module.Name, out fromDB)) fromDB = new Version(0, 0, 0, 0);
					IEnumerable<ModuleUpdater> moduleUpdaters = module.GetModuleUpdaters(objectSpace, fromDB);
					if(moduleUpdaters != null) updaters.AddRange(moduleUpdaters.Where(u => u != null));
				}
				foreach(ModuleUpdater updater in updaters) updater.UpdateDatabaseBeforeUpdateSchema();
				provider.UpdateSchema();
				foreach(ModuleUpdater updater in updaters) updater.UpdateDatabaseAfterUpdateSchema();
				foreach(ModuleBase module in modules) {
					ModuleInfo info = objectSpace.GetObjects<ModuleInfo>().FirstOrDefault(i => i.Name == module.Name) ?? objectSpace.CreateObject<ModuleInfo>();
					info.Name = module.Name;
					info.Version = module.Version.ToString();
					info.AssemblyFileName = System.IO.Path.GetFileName(module.GetType().Assembly.Location);
					info.IsMain = module == modules.LastOrDefault();
				}
				objectSpace.CommitChanges();
			}
			if(DatabaseUpdated != null) DatabaseUpdated(this, EventArgs.Empty);
		}

		// Copies the readable values of the given object onto Security.LogonParameters, then logs on.
		public void Logon(object logonParameters) {
			object target = security != null ? security.LogonParameters : null;
			if(logonParameters != null && target != null && !ReferenceEquals(logonParameters, target)) {
				foreach(PropertyInfo property in logonParameters.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
					PropertyInfo targetProperty = target.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
					if(property.CanRead && property.GetIndexParameters().Length == 0 && targetProperty != null && targetProperty.CanWrite)
						targetProperty.SetValue(target, property.GetValue(logonParameters, null), null);
				}
			}
			Logon();
		}
		// Logs on through Security.Logon on a fresh object space (a nonsecured one when the provider makes them: before the logon
		// the rules may let nobody read the users); without security the application is simply logged on.
		public void Logon() {
			object parameters = security != null ? security.LogonParameters : null;
			if(LoggingOn != null) LoggingOn(this, new LogonEventArgs(parameters));
			if(security != null) {
				SecuritySystem.SetInstance(security);
				var nonsecured = ObjectSpaceProvider as INonsecuredObjectSpaceProvider;
				IObjectSpace objectSpace = nonsecured != null ? nonsecured.CreateNonsecuredObjectSpace() : CreateObjectSpace();
				try {
					security.Logon(objectSpace);
				}
				catch(Exception e) {
					objectSpace.Dispose();
					var failed = new LogonFailedEventArgs(parameters, e);
					if(LogonFailed != null) LogonFailed(this, failed);
					throw;
				}
				if(logonObjectSpace != null) logonObjectSpace.Dispose();
				logonObjectSpace = objectSpace;
				security.ClearSecuredLogonParameters();
			}
			IsLoggedOn = true;
			if(LoggedOn != null) LoggedOn(this, new LogonEventArgs(parameters));
		}
		public void LogOff() {
			var args = new CancelEventArgs();
			if(LoggingOff != null) LoggingOff(this, args);
			if(args.Cancel) return;
			OnLoggingOff();
			if(security != null) security.Logoff();
			if(logonObjectSpace != null) { logonObjectSpace.Dispose(); logonObjectSpace = null; }
			IsLoggedOn = false;
			if(LoggedOff != null) LoggedOff(this, EventArgs.Empty);
		}
		protected virtual void OnLoggingOff() {
			if(MainWindow != null) { Window window = MainWindow; MainWindow = null; window.Close(); }
		}

		// The model: a list and a detail view per business class, the navigation items of [NavigationItem]/[DefaultClassOptions]
		// classes in their groups, the localization groups; each part then goes through the updaters that the modules register.
		void CreateModelNodes() {
			var updaters = new ModelNodesGeneratorUpdaters();
			foreach(ModuleBase module in modules) module.AddGeneratorUpdaters(updaters);
			ModelNode root = (ModelNode)Model;
			ModelNode views = (ModelNode)root.Views;
			List<ITypeInfo> types = ((TypesInfo)XafTypesInfo.Instance).RegisteredTypes.Where(t => t.IsDomainComponent && !t.IsAbstract).ToList();
			foreach(ITypeInfo typeInfo in types) {
				foreach(string suffix in new[] { "_ListView", "_DetailView" }) {
					if(views[typeInfo.Name + suffix] != null) continue;
					IModelView view = views.AddNode<IModelView>(typeInfo.Name + suffix);
					view.ObjectType = typeInfo.Type;
					view.Caption = typeInfo.Name;
				}
			}
			updaters.Update<ModelViewsNodesGenerator>(views);
			ModelNode items = (ModelNode)((ModelNode)root.NavigationItems).Items;
			foreach(ITypeInfo typeInfo in types) {
				NavigationItemAttribute navigation = typeInfo.FindAttribute<NavigationItemAttribute>();
				if(navigation != null ? !navigation.IsNavigationItem : typeInfo.FindAttribute<DefaultClassOptionsAttribute>() == null) continue;
				string groupName = navigation != null ? navigation.GroupName : NavigationItemAttribute.DefaultGroupName;
				IModelNavigationItem group = items[groupName] ?? items.AddNode<IModelNavigationItem>(groupName);
				if(group.Items[typeInfo.Name + "_ListView"] != null) continue;
				IModelNavigationItem item = group.Items.AddNode<IModelNavigationItem>(typeInfo.Name + "_ListView");
				item.View = views[typeInfo.Name + "_ListView"];
				item.Caption = typeInfo.Name;
				ImageNameAttribute image = typeInfo.FindAttribute<ImageNameAttribute>();
				item.ImageName = image != null ? image.ImageName : null;
			}
			updaters.Update<NavigationItemNodeGenerator>(items);
			ModelNode localization = root["Localization"] ?? (ModelNode)root.AddNode<IModelLocalizationGroup>("Localization");
			foreach(string groupName in new[] { "Enums", "Security" }) {
				ModelNode group = localization[groupName] ?? (ModelNode)localization.AddNode<IModelLocalizationGroup>(groupName);
				updaters.Update<ModelLocalizationGroupGenerator>(group);
			}
		}

		public CollectionSourceBase CreateCollectionSource(IObjectSpace objectSpace, Type objectType, string listViewId) {
			// listViewId and the list view's model are ignored in this stub, which always builds a
			// plain CollectionSource; XAF reads the list view's model settings to decide how the
			// source loads data.
			return new CollectionSource(objectSpace, objectType);
		}
		public ListView CreateListView(IObjectSpace objectSpace, Type objectType, bool isRoot) {
			return OnViewCreated(new ListView(CreateCollectionSource(objectSpace, objectType, null), isRoot));
		}
		public ListView CreateListView(Type objectType, bool isRoot) { return CreateListView(CreateObjectSpace(objectType), objectType, isRoot); }
		public ListView CreateListView(string listViewId, CollectionSourceBase collectionSource, bool isRoot) {
			ListView view = new ListView(collectionSource, isRoot);
			if(!string.IsNullOrEmpty(listViewId)) view.Id = listViewId;
			return OnViewCreated(view);
		}
		public DetailView CreateDetailView(IObjectSpace objectSpace, object obj) { return CreateDetailView(objectSpace, obj, true); }
		public DetailView CreateDetailView(IObjectSpace objectSpace, object obj, bool isRoot) {
			if(obj == null) throw new ArgumentNullException("obj");
			return OnViewCreated(new DetailView(objectSpace, obj, isRoot));
		}
		// A module may adjust each view the application creates (security adds its read criteria to list views).
		T OnViewCreated<T>(T view) where T : View {
			if(ViewCreated != null) ViewCreated(this, new ViewCreatedEventArgs(view));
			return view;
		}
		// The view a navigation item opens: its list view, or a detail view of the object its key names ("@CurrentUserID": the logged-on user).
		public View CreateNavigationView(NavigationItemInfo item) {
			IObjectSpace objectSpace = CreateObjectSpace(item.ObjectType);
			if(!item.IsDetailView) return CreateListView(item.ViewId, CreateCollectionSource(objectSpace, item.ObjectType, item.ViewId), true);
			object key = item.ObjectKey == "@CurrentUserID" ? SecuritySystem.CurrentUserId : item.ObjectKey;
			object obj = key != null ? objectSpace.GetObjectByKey(item.ObjectType, key) : null;
			if(obj == null) { objectSpace.Dispose(); return null; }
			return CreateDetailView(objectSpace, item.ViewId, true, obj);
		}
		public DetailView CreateDetailView(IObjectSpace objectSpace, object obj, View sourceView) {
			return CreateDetailView(objectSpace, obj, sourceView == null || sourceView.IsRoot);
		}
		public DetailView CreateDetailView(IObjectSpace objectSpace, string detailViewId, bool isRoot, object obj) {
			DetailView view = CreateDetailView(objectSpace, obj, isRoot);
			if(!string.IsNullOrEmpty(detailViewId)) view.Id = detailViewId;
			return view;
		}

		public T CreateController<T>() where T : Controller { return (T)CreateController(typeof(T)); }
		public Controller CreateController(Type controllerType) {
			Controller controller = (Controller)Activator.CreateInstance(controllerType);
			controller.Application = this;
			return controller;
		}
		public IList<Controller> CreateControllers() { return controllerTypes.Select(CreateController).ToList(); }
		// The window gets one fresh instance of each controller type the modules declare, plus the given controllers.
		public Window CreateWindow(TemplateContext context, ICollection<Controller> controllers, bool createAllControllers, bool isMain) {
			var list = new List<Controller>();
			if(controllers != null) list.AddRange(controllers);
			if(createAllControllers)
				foreach(Type type in controllerTypes) if(!list.Any(c => c.GetType() == type)) list.Add(CreateController(type));
			foreach(Controller controller in list) controller.Application = this;
			return new Window(this, context, list, isMain);
		}
		public Window CreateWindow(TemplateContext context, ICollection<Controller> controllers, bool isMain) { return CreateWindow(context, controllers, true, isMain); }
		public Frame CreateFrame(TemplateContext context) { return new Frame(this, context, CreateControllers()); }
		public Window CreateMainWindow() {
			Window window = CreateWindow(TemplateContext.ApplicationWindow, null, true, true);
			MainWindow = window;
			return window;
		}

		// The navigation items of the model that open a view, by group, then index and caption; after logon only the items
		// the security grants (a NavigationPermissionRequest for the item's model path).
		public IList<NavigationItemInfo> GetNavigationItems() {
			var result = new List<NavigationItemInfo>();
			foreach(ModelNode group in ((ModelNode)((ModelNode)Model.NavigationItems).Items).Nodes.OrderBy(g => g.Id)) {
				foreach(ModelNode item in ((ModelNode)group.Items).Nodes.OrderBy(i => i.Index ?? 0).ThenBy(i => i.Caption)) {
					if(item.View == null || item.View.ObjectType == null) continue;
					var info = new NavigationItemInfo(group.Caption, item.Caption, item.View.ObjectType, item.ImageName, item.View.Id, item.Path, item.ObjectKey);
					if(security == null || !IsLoggedOn || SecuritySystem.IsGranted(new NavigationPermissionRequest(info.ItemPath, info.ObjectType))) result.Add(info);
				}
			}
			return result;
		}

		protected override void Dispose(bool disposing) {
			if(disposing) {
				if(MainWindow != null) { MainWindow.Dispose(); MainWindow = null; }
				if(logonObjectSpace != null) { logonObjectSpace.Dispose(); logonObjectSpace = null; }
				foreach(ModuleBase module in modules) module.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
