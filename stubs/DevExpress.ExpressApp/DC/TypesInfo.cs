// Stand-in for the framework's type metadata: ITypesInfo/ITypeInfo/IMemberInfo built by reflection over the classes and the ORM's attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;

namespace DevExpress.ExpressApp.DC {
	public interface IEntityStore {
		bool CanRegister(Type type);
		void RegisterEntity(Type type);
	}
	public interface ITypesInfo {
		ITypeInfo FindTypeInfo(Type type);
		ITypeInfo FindTypeInfo(string typeName);
		IEnumerable<ITypeInfo> PersistentTypes { get; }
		ITypeInfo RegisterEntity(Type type);
		void RefreshInfo(Type type);
		void RefreshInfo(ITypeInfo typeInfo);
		IEntityStore FindEntityStore(Type entityStoreType);
	}
	public interface IBaseInfo {
		string Name { get; }
		T FindAttribute<T>() where T : Attribute;
		T FindAttribute<T>(bool recursive) where T : Attribute;
		IEnumerable<T> FindAttributes<T>() where T : Attribute;
		IEnumerable<Attribute> Attributes { get; }
		void AddAttribute(Attribute attribute);
	}
	public interface ITypeInfo : IBaseInfo {
		Type Type { get; }
		string FullName { get; }
		ITypeInfo Base { get; }
		IEnumerable<IMemberInfo> Members { get; }
		IEnumerable<IMemberInfo> OwnMembers { get; }
		IMemberInfo FindMember(string name);
		IMemberInfo DefaultMember { get; }
		IMemberInfo KeyMember { get; }
		bool IsInterface { get; }
		bool IsAbstract { get; }
		bool IsPersistent { get; }
		bool IsDomainComponent { get; }
		bool IsVisible { get; }
		IEnumerable<ITypeInfo> Descendants { get; }
		bool IsAssignableFrom(ITypeInfo typeInfo);
		IMemberInfo CreateMember(string memberName, Type memberType);
	}
	public interface IMemberInfo : IBaseInfo {
		string DisplayName { get; }
		string BindingName { get; }
		Type MemberType { get; }
		ITypeInfo Owner { get; }
		ITypeInfo MemberTypeInfo { get; }
		bool IsVisible { get; }
		bool IsProperty { get; }
		bool IsPublic { get; }
		bool IsPersistent { get; }
		bool IsList { get; }
		bool IsAssociation { get; }
		bool IsAggregated { get; }
		bool IsKey { get; }
		bool IsManyToMany { get; }
		bool IsReadOnly { get; }
		IMemberInfo AssociatedMemberInfo { get; }
		Type ListElementType { get; }
		ITypeInfo ListElementTypeInfo { get; }
		IMemberInfo LastMember { get; }
		object GetValue(object obj);
		void SetValue(object obj, object value);
		IList<IMemberInfo> GetPath();
	}

	public class TypesInfo : ITypesInfo {
		readonly Dictionary<Type, TypeInfo> types = new Dictionary<Type, TypeInfo>();
		readonly List<Type> registered = new List<Type>();
		readonly List<IEntityStore> entityStores = new List<IEntityStore>();
		readonly object sync = new object();
		public ITypeInfo FindTypeInfo(Type type) {
			if(type == null) return null;
			lock(sync) {
				TypeInfo result;
				if(!types.TryGetValue(type, out result)) {
					result = new TypeInfo(this, type);
					types.Add(type, result);
				}
				return result;
			}
		}
		public ITypeInfo FindTypeInfo(string typeName) {
			if(string.IsNullOrEmpty(typeName)) return null;
			lock(sync) {
				foreach(Type type in registered.Concat(types.Keys))
					if(type.FullName == typeName || type.Name == typeName) return FindTypeInfo(type);
			}
			Type found = Utils.ReflectionHelper.FindType(typeName);
			return found != null ? FindTypeInfo(found) : null;
		}
		public IEnumerable<ITypeInfo> RegisteredTypes {
			get { lock(sync) return registered.Select(FindTypeInfo).ToList(); }
		}
		/// <summary>
		/// Every registered type and each of its base classes, up to the ORM's own assembly, is
		/// listed here whether or not IsPersistent holds for it. The framework lists only
		/// persistent types under this name.
		/// </summary>
		public IEnumerable<ITypeInfo> PersistentTypes {
			get {
				lock(sync) {
					var result = new List<Type>();
					foreach(Type type in registered)
						for(Type t = type; t != null && t != typeof(object) && t.Assembly != typeof(PersistentBase).Assembly; t = t.BaseType)
							if(!result.Contains(t)) result.Add(t);
					return result.Select(FindTypeInfo).ToList();
				}
			}
		}
		public ITypeInfo RegisterEntity(Type type) {
			lock(sync) {
				if(!registered.Contains(type)) registered.Add(type);
				foreach(IEntityStore store in entityStores)
					if(store.CanRegister(type)) store.RegisterEntity(type);
			}
			return FindTypeInfo(type);
		}
		public void AddEntityStore(IEntityStore store) {
			lock(sync) entityStores.Add(store);
		}
		public IEntityStore FindEntityStore(Type entityStoreType) {
			lock(sync) return entityStores.FirstOrDefault(entityStoreType.IsInstanceOfType);
		}
		public void RefreshInfo(Type type) {
			TypeInfo info;
			lock(sync) if(types.TryGetValue(type, out info)) info.Refresh();
		}
		public void RefreshInfo(ITypeInfo typeInfo) {
			if(typeInfo != null) RefreshInfo(typeInfo.Type);
		}
		internal IEnumerable<Type> KnownTypes { get { lock(sync) return registered.Concat(types.Keys).Distinct().ToList(); } }
	}

}

namespace DevExpress.ExpressApp {
	using DevExpress.ExpressApp.DC;
	public static class XafTypesInfo {
		static TypesInfo instance = new TypesInfo();
		public static ITypesInfo Instance { get { return instance; } }
		public static IEntityStore PersistentEntityStore { get { return instance.FindEntityStore(typeof(IEntityStore)); } }
		public static void HardReset() { instance = new TypesInfo(); }
	}
}

namespace DevExpress.ExpressApp.DC {

	public abstract class BaseInfo : IBaseInfo {
		readonly List<Attribute> addedAttributes = new List<Attribute>();
		public abstract string Name { get; }
		protected abstract IEnumerable<Attribute> GetOwnAttributes(bool recursive);
		public IEnumerable<Attribute> Attributes { get { return GetOwnAttributes(true).Concat(addedAttributes).ToList(); } }
		public T FindAttribute<T>() where T : Attribute { return FindAttribute<T>(true); }
		public T FindAttribute<T>(bool recursive) where T : Attribute {
			T added = addedAttributes.OfType<T>().LastOrDefault();
			return added ?? GetOwnAttributes(recursive).OfType<T>().FirstOrDefault();
		}
		public IEnumerable<T> FindAttributes<T>() where T : Attribute { return Attributes.OfType<T>().ToList(); }
		public void AddAttribute(Attribute attribute) { addedAttributes.Add(attribute); }
	}

	public class TypeInfo : BaseInfo, ITypeInfo {
		readonly TypesInfo owner;
		readonly Type type;
		List<IMemberInfo> members;
		readonly Dictionary<string, IMemberInfo> paths = new Dictionary<string, IMemberInfo>();
		public TypeInfo(TypesInfo owner, Type type) { this.owner = owner; this.type = type; }
		internal TypesInfo TypesInfo { get { return owner; } }
		public Type Type { get { return type; } }
		public override string Name { get { return type.Name; } }
		public string FullName { get { return type.FullName; } }
		public ITypeInfo Base { get { return type.BaseType != null ? owner.FindTypeInfo(type.BaseType) : null; } }
		protected override IEnumerable<Attribute> GetOwnAttributes(bool recursive) { return type.GetCustomAttributes(recursive).OfType<Attribute>(); }
		/// <summary>
		/// Refresh throws away the whole member list and the path cache, so the members built
		/// afterwards come from reflection alone. In this stub, a member made by CreateMember and
		/// any attributes added to members are therefore gone after RefreshInfo. The framework
		/// keeps them, and its usual order in CustomizeTypesInfo is CreateMember or AddAttribute
		/// first, then RefreshInfo.
		/// </summary>
		internal void Refresh() { lock(paths) { members = null; paths.Clear(); } }
		public IEnumerable<IMemberInfo> Members { get { lock(paths) return EnsureMembers().ToList(); } }
		List<IMemberInfo> EnsureMembers() {
			lock(paths) {
				if(members == null) {
					members = new List<IMemberInfo>();
					var seen = new HashSet<string>();
					// Only public instance properties without index parameters become members
					// here, which is why IsProperty always answers true. The framework's type info
					// also lists public fields as members, and gives IsProperty false for them.
					foreach(PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
						if(property.GetIndexParameters().Length > 0 || !seen.Add(property.Name)) continue;
						members.Add(new XafMemberInfo(this, property));
					}
				}
				return members;
			}
		}
		public IEnumerable<IMemberInfo> OwnMembers { get { return Members.Where(m => ((XafMemberInfo)m).DeclaringType == type).ToList(); } }
		public IMemberInfo FindMember(string name) {
			if(string.IsNullOrEmpty(name)) return null;
			if(!name.Contains('.')) return Members.FirstOrDefault(m => m.Name == name);
			lock(paths) {
				IMemberInfo result;
				if(paths.TryGetValue(name, out result)) return result;
			}
			var chain = new List<IMemberInfo>();
			ITypeInfo current = this;
			foreach(string part in name.Split('.')) {
				IMemberInfo member = current == null ? null : current.FindMember(part);
				if(member == null) return null;
				chain.Add(member);
				current = member.IsList ? member.ListElementTypeInfo : member.MemberTypeInfo;
			}
			var path = new XafPathMemberInfo(this, name, chain);
			lock(paths) paths[name] = path;
			return path;
		}
		public IMemberInfo CreateMember(string memberName, Type memberType) {
			IMemberInfo existing = FindMember(memberName);
			if(existing != null) return existing;
			var member = new XafMemberInfo(this, memberName, memberType);
			lock(paths) EnsureMembers().Add(member);
			return member;
		}
		public IMemberInfo DefaultMember {
			get {
				DefaultPropertyAttribute defaultProperty = FindAttribute<DefaultPropertyAttribute>();
				if(defaultProperty != null && FindMember(defaultProperty.Name) != null) return FindMember(defaultProperty.Name);
				var strings = Members.Where(m => m.IsVisible && m.MemberType == typeof(string)).ToList();
				return strings.FirstOrDefault(m => m.Name == "Name") ?? strings.FirstOrDefault(m => m.Name.EndsWith("Name")) ?? strings.FirstOrDefault();
			}
		}
		IMemberInfo keyMember;
		public IMemberInfo KeyMember { get { return keyMember ?? Members.FirstOrDefault(m => m.IsKey); } set { keyMember = value; } }
		public bool IsInterface { get { return type.IsInterface; } }
		public bool IsAbstract { get { return type.IsAbstract; } }
		public bool IsPersistent { get { return XafMemberInfo.IsPersistentType(type); } }
		public bool IsDomainComponent { get { return IsPersistent || FindAttribute<DomainComponentAttribute>() != null; } }
		public bool IsVisible { get { BrowsableAttribute browsable = FindAttribute<BrowsableAttribute>(); return type.IsPublic && (browsable == null || browsable.Browsable); } }
		public IEnumerable<ITypeInfo> Descendants {
			get { return owner.KnownTypes.Where(t => t != type && type.IsAssignableFrom(t)).Select(owner.FindTypeInfo).ToList(); }
		}
		public bool IsAssignableFrom(ITypeInfo typeInfo) { return typeInfo != null && type.IsAssignableFrom(typeInfo.Type); }
		public override string ToString() { return FullName; }
	}

	public class XafMemberInfo : BaseInfo, IMemberInfo {
		readonly TypeInfo owner;
		readonly PropertyInfo property;
		readonly string name;
		readonly Type memberType;
		readonly Dictionary<object, object> customValues;
		bool? readOnlyOverride;
		bool? persistentOverride;
		public XafMemberInfo(TypeInfo owner, PropertyInfo property) {
			this.owner = owner; this.property = property; name = property.Name; memberType = property.PropertyType;
		}
		// A member added in code (CustomizeTypesInfo): its value is kept per object.
		public XafMemberInfo(TypeInfo owner, string name, Type memberType) {
			this.owner = owner; this.name = name; this.memberType = memberType;
			// Nothing of such a member reaches the ORM in this stub: IsPersistent stays false
			// unless set, and the dictionary is the value's only store. For an ORM class, the
			// framework registers a member made in code in the ORM's class metadata, where it is
			// persistent unless marked otherwise.
			customValues = new Dictionary<object, object>();
		}
		internal Type DeclaringType { get { return property != null ? property.DeclaringType : owner.Type; } }
		public PropertyInfo Property { get { return property; } }
		public override string Name { get { return name; } }
		public string BindingName { get { return name; } }
		public string DisplayName {
			get {
				DisplayNameAttribute displayName = FindAttribute<DisplayNameAttribute>();
				return displayName != null && !string.IsNullOrEmpty(displayName.DisplayName) ? displayName.DisplayName : Utils.CaptionHelper.ConvertCompoundName(name);
			}
		}
		protected override IEnumerable<Attribute> GetOwnAttributes(bool recursive) {
			return property == null ? Enumerable.Empty<Attribute>() : Attribute.GetCustomAttributes(property, recursive);
		}
		public Type MemberType { get { return memberType; } }
		public ITypeInfo Owner { get { return owner; } }
		public ITypeInfo MemberTypeInfo { get { return owner.TypesInfo.FindTypeInfo(memberType); } }
		public bool IsPublic { get { return property == null || (property.GetGetMethod() != null); } }
		public bool IsProperty { get { return true; } }
		public bool IsVisible {
			get {
				BrowsableAttribute browsable = FindAttribute<BrowsableAttribute>();
				return IsPublic && (browsable == null || browsable.Browsable);
			}
		}
		public bool IsReadOnly {
			get {
				if(readOnlyOverride.HasValue) return readOnlyOverride.Value;
				ReadOnlyAttribute readOnly = FindAttribute<ReadOnlyAttribute>();
				if(readOnly != null && readOnly.IsReadOnly) return true;
				return property != null && property.GetSetMethod() == null;
			}
			set { readOnlyOverride = value; }
		}
		public bool IsList {
			get { return memberType != typeof(string) && memberType != typeof(byte[]) && (typeof(IList).IsAssignableFrom(memberType) || (memberType.IsGenericType && memberType.GetGenericTypeDefinition() == typeof(IList<>))); }
		}
		public Type ListElementType {
			get {
				if(!IsList) return null;
				for(Type t = memberType; t != null; t = t.BaseType)
					if(t.IsGenericType) return t.GetGenericArguments()[0];
				Type list = memberType.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
				return list != null ? list.GetGenericArguments()[0] : null;
			}
		}
		public ITypeInfo ListElementTypeInfo { get { Type element = ListElementType; return element != null ? owner.TypesInfo.FindTypeInfo(element) : null; } }
		internal static bool IsPersistentType(Type type) {
			XPClassInfo classInfo = typeof(IXPSimpleObject).IsAssignableFrom(type) ? DevExpress.ExpressApp.Xpo.XpoTypesInfoHelper.GetXpoTypeInfoSource().XPDictionary.QueryClassInfo(type) : null;
			return classInfo != null && classInfo.IsPersistent;
		}
		// The ORM's metadata for this member when the owner is an ORM class.
		XPMemberInfo XpoMember {
			get {
				if(property == null || !typeof(IXPSimpleObject).IsAssignableFrom(owner.Type)) return null;
				XPClassInfo classInfo = DevExpress.ExpressApp.Xpo.XpoTypesInfoHelper.GetXpoTypeInfoSource().XPDictionary.QueryClassInfo(owner.Type);
				return classInfo != null ? classInfo.FindMember(name) : null;
			}
		}
		public bool IsPersistent {
			get {
				if(persistentOverride.HasValue) return persistentOverride.Value;
				XPMemberInfo member = XpoMember;
				return member != null && member.IsPersistent;
			}
			set { persistentOverride = value; }
		}
		public bool IsKey {
			get {
				XPMemberInfo member = XpoMember;
				if(member != null) return member.IsKey;
				return property != null && Attribute.IsDefined(property, typeof(KeyAttribute), true);
			}
		}
		public bool IsAssociation { get { XPMemberInfo member = XpoMember; return member != null ? member.IsAssociation : FindAttribute<AssociationAttribute>() != null; } }
		public bool IsAggregated { get { XPMemberInfo member = XpoMember; return member != null ? member.IsAggregated : FindAttribute<AggregatedAttribute>() != null; } }
		public IMemberInfo AssociatedMemberInfo {
			get {
				XPMemberInfo member = XpoMember;
				XPMemberInfo other = member != null ? member.GetAssociatedMember() : null;
				return other != null ? owner.TypesInfo.FindTypeInfo(other.Owner.ClassType).FindMember(other.Name) : null;
			}
		}
		public bool IsManyToMany { get { XPMemberInfo member = XpoMember; return member != null && member.IsManyToMany; } }
		public IMemberInfo LastMember { get { return this; } }
		public object GetValue(object obj) {
			if(obj == null) return null;
			if(customValues != null) { object value; lock(customValues) return customValues.TryGetValue(obj, out value) ? value : null; }
			return property.GetValue(obj, null);
		}
		public void SetValue(object obj, object value) {
			if(obj == null) return;
			if(customValues != null) { lock(customValues) customValues[obj] = value; return; }
			if(property.GetSetMethod() == null) throw new InvalidOperationException("The '" + name + "' member is read-only.");
			// A setter's own exception is passed on as it is, not wrapped by the reflection call.
			try { property.SetValue(obj, value, null); }
			catch(TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
		}
		public IList<IMemberInfo> GetPath() { return new List<IMemberInfo> { this }; }
		public override string ToString() { return name; }
	}

	// A member path such as "Customer.Name": values are read along the chain.
	public class XafPathMemberInfo : BaseInfo, IMemberInfo {
		readonly ITypeInfo owner;
		readonly string name;
		readonly List<IMemberInfo> chain;
		public XafPathMemberInfo(ITypeInfo owner, string name, List<IMemberInfo> chain) { this.owner = owner; this.name = name; this.chain = chain; }
		IMemberInfo Last { get { return chain[chain.Count - 1]; } }
		public override string Name { get { return name; } }
		protected override IEnumerable<Attribute> GetOwnAttributes(bool recursive) { return Last.Attributes; }
		public string DisplayName { get { return string.Join(" ", chain.Select(m => m.DisplayName)); } }
		public string BindingName { get { return name; } }
		public Type MemberType { get { return Last.MemberType; } }
		public ITypeInfo Owner { get { return owner; } }
		public ITypeInfo MemberTypeInfo { get { return Last.MemberTypeInfo; } }
		public bool IsVisible { get { return chain.All(m => m.IsVisible); } }
		public bool IsProperty { get { return true; } }
		public bool IsPublic { get { return chain.All(m => m.IsPublic); } }
		public bool IsPersistent { get { return chain.All(m => m.IsPersistent); } }
		public bool IsList { get { return Last.IsList; } }
		public bool IsAssociation { get { return Last.IsAssociation; } }
		public bool IsAggregated { get { return Last.IsAggregated; } }
		public bool IsKey { get { return false; } }
		public bool IsManyToMany { get { return Last.IsManyToMany; } }
		public bool IsReadOnly { get { return Last.IsReadOnly; } }
		public IMemberInfo AssociatedMemberInfo { get { return Last.AssociatedMemberInfo; } }
		public Type ListElementType { get { return Last.ListElementType; } }
		public ITypeInfo ListElementTypeInfo { get { return Last.ListElementTypeInfo; } }
		public IMemberInfo LastMember { get { return Last; } }
		public object GetValue(object obj) {
			foreach(IMemberInfo member in chain) {
				if(obj == null) return null;
				obj = member.GetValue(obj);
			}
			return obj;
		}
		public void SetValue(object obj, object value) {
			for(int i = 0; i < chain.Count - 1 && obj != null; i++) obj = chain[i].GetValue(obj);
			if(obj != null) Last.SetValue(obj, value);
		}
		public IList<IMemberInfo> GetPath() { return chain.ToList(); }
		public override string ToString() { return name; }
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true)]
	public sealed class DomainComponentAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class DomainLogicAttribute : Attribute {
		public DomainLogicAttribute(Type interfaceType) { InterfaceType = interfaceType; }
		public Type InterfaceType { get; private set; }
	}
}
