// Stand-in for the framework's modules and database updaters.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Updating;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp {
	public class ModuleTypeList : List<Type> {
		public ModuleTypeList() { }
		public ModuleTypeList(IEnumerable<Type> types) : base(types) { }
		public ModuleTypeList(params Type[] types) : base(types) { }
	}
	public class ExportedTypeCollection : List<Type> { }

	public class ModuleList : List<ModuleBase> {
		public ModuleBase FindModule(Type moduleType) { return this.FirstOrDefault(m => m.GetType() == moduleType); }
		public T FindModule<T>() where T : ModuleBase { return this.OfType<T>().FirstOrDefault(); }
	}

	public partial class ModuleBase : Component {
		readonly ModuleTypeList requiredModuleTypes = new ModuleTypeList();
		readonly ExportedTypeCollection additionalExportedTypes = new ExportedTypeCollection();
		readonly List<Type> additionalControllerTypes = new List<Type>();
		public ModuleBase() { }
		public string Name { get { return GetType().Name; } }
		public string Description { get; set; }
		public Version Version { get { return GetType().Assembly.GetName().Version; } }
		public XafApplication Application { get; private set; }
		public ModuleTypeList RequiredModuleTypes { get { return requiredModuleTypes; } }
		public ExportedTypeCollection AdditionalExportedTypes { get { return additionalExportedTypes; } }
		public List<Type> AdditionalControllerTypes { get { return additionalControllerTypes; } }
		public virtual void Setup(XafApplication application) { Application = application; SetupEditorsAndModel(application); }
		public virtual void CustomizeTypesInfo(ITypesInfo typesInfo) { }
		public virtual void AddGeneratorUpdaters(DevExpress.ExpressApp.Model.ModelNodesGeneratorUpdaters updaters) { }
		public virtual IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB) { return ModuleUpdater.EmptyModuleUpdaters; }
		protected virtual ModuleTypeList GetRequiredModuleTypesCore() { return new ModuleTypeList(requiredModuleTypes); }
		public IEnumerable<Type> GetRequiredModuleTypes() { return GetRequiredModuleTypesCore(); }
		// The stand-in framework's own marker modules declare nothing; another module declares what its assembly holds.
		bool IsFrameworkModule { get { return GetType().Assembly == typeof(ModuleBase).Assembly; } }
		IEnumerable<Type> AssemblyTypes {
			get {
				try { return GetType().Assembly.GetTypes(); }
				catch(System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
			}
		}
		// Controllers of a module: the public non-abstract Controller classes of its assembly.
		protected virtual IEnumerable<Type> GetDeclaredControllerTypes() {
			// Modules compiled into this stub's own assembly contribute no controllers or business
			// classes here. The framework's own modules, such as its system module, do register
			// their controllers.
			if(IsFrameworkModule) return Type.EmptyTypes;
			return AssemblyTypes.Where(t => typeof(Controller).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters && t.IsPublic && t.GetConstructor(Type.EmptyTypes) != null).ToList();
		}
		// Business classes of a module: the persistent and domain-component classes of its assembly.
		protected virtual IEnumerable<Type> GetDeclaredExportedTypes() {
			if(IsFrameworkModule) return Type.EmptyTypes;
			return AssemblyTypes.Where(t => t.IsPublic && !t.ContainsGenericParameters && (typeof(PersistentBase).IsAssignableFrom(t) || t.IsDefined(typeof(DomainComponentAttribute), true))).ToList();
		}
		protected virtual IEnumerable<Type> GetRegularTypes() { return Type.EmptyTypes; }
		public IEnumerable<Type> GetControllerTypes() { return GetDeclaredControllerTypes().Concat(additionalControllerTypes).Distinct().ToList(); }
		public IEnumerable<Type> GetExportedTypes() { return GetDeclaredExportedTypes().Concat(additionalExportedTypes).Distinct().ToList(); }
		public override string ToString() { return Name; }
	}
}

namespace DevExpress.ExpressApp.Updating {
	public class ModuleUpdater {
		public static readonly ModuleUpdater[] EmptyModuleUpdaters = new ModuleUpdater[0];
		public ModuleUpdater(IObjectSpace objectSpace, Version currentDBVersion) {
			ObjectSpace = objectSpace;
			CurrentDBVersion = currentDBVersion;
		}
		public IObjectSpace ObjectSpace { get; private set; }
		public Version CurrentDBVersion { get; private set; }
		public virtual void UpdateDatabaseBeforeUpdateSchema() { }
		public virtual void UpdateDatabaseAfterUpdateSchema() { }
	}
}

namespace DevExpress.ExpressApp.Xpo.Updating {
	// Stored version of each module; read as versionFromDB by the next database update.
	public class ModuleInfo : XPObject {
		string name;
		string version;
		string assemblyFileName;
		bool isMain;
		public ModuleInfo(Session session) : base(session) { }
		public string Name { get { return name; } set { SetPropertyValue("Name", ref name, value); } }
		public string Version { get { return version; } set { SetPropertyValue("Version", ref version, value); } }
		public string AssemblyFileName { get { return assemblyFileName; } set { SetPropertyValue("AssemblyFileName", ref assemblyFileName, value); } }
		public bool IsMain { get { return isMain; } set { SetPropertyValue("IsMain", ref isMain, value); } }
	}
}
