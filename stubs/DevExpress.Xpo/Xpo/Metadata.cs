// Stand-in for the ORM's metadata: classes and members read by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata.Helpers;

namespace DevExpress.Xpo.Metadata {
    /// <summary>
    /// XPDictionary is concrete in this stub and can be created directly, unlike the library, where
    /// it is abstract and ReflectionDictionary is the class used to build it.
    /// </summary>
    public class XPDictionary {
        readonly Dictionary<Type, XPClassInfo> classes = new Dictionary<Type, XPClassInfo>();
        public XPDictionary() { }
        public ICollection<XPClassInfo> Classes { get { lock(classes) return classes.Values.ToList(); } }
        public XPClassInfo GetClassInfo(Type classType) {
            XPClassInfo result = QueryClassInfo(classType);
            if(result == null) throw new ArgumentException("The type " + (classType == null ? "null" : classType.FullName) + " is not a persistent class.");
            return result;
        }
        public XPClassInfo GetClassInfo(object theObject) {
            var provider = theObject as IXPSimpleObject;
            if(provider != null && provider.ClassInfo != null && provider.ClassInfo.Dictionary == this) return provider.ClassInfo;
            return GetClassInfo(theObject.GetType());
        }
        /// <summary>
        /// The assembly name is ignored in this stub, so the class is found by its name alone,
        /// whereas the library matches both the assembly name and the class name.
        /// </summary>
        public XPClassInfo GetClassInfo(string assemblyName, string className) {
            Type type = TypeResolver.FindType(className);
            return type == null ? null : QueryClassInfo(type);
        }
        public XPClassInfo QueryClassInfo(Type classType) {
            if(classType == null) return null;
            lock(classes) {
                XPClassInfo result;
                if(classes.TryGetValue(classType, out result)) return result;
                if(classType.IsValueType || classType == typeof(string) || classType.IsArray || classType.IsPrimitive) return null;
                result = new XPClassInfo(this, classType);
                classes[classType] = result;
                return result;
            }
        }
        public XPClassInfo QueryClassInfo(string assemblyName, string className) {
            return GetClassInfo(assemblyName, className);
        }
        public XPClassInfo[] CollectClassInfos(params Assembly[] assemblies) {
            return assemblies.SelectMany(a => a.GetTypes()).Where(t => typeof(IXPSimpleObject).IsAssignableFrom(t)).Select(GetClassInfo).ToArray();
        }
        public XPClassInfo[] CollectClassInfos(IEnumerable<Type> types) {
            return types.Select(GetClassInfo).ToArray();
        }
        public XPClassInfo[] GetClassInfos(params Type[] types) {
            return types.Select(GetClassInfo).ToArray();
        }
    }

    public class ReflectionDictionary : XPDictionary { }

    public abstract class XPTypeInfo {
        public abstract Attribute[] Attributes { get; }
        public bool HasAttribute(Type attributeType) { return FindAttributeInfo(attributeType) != null; }
        public Attribute FindAttributeInfo(Type attributeType) {
            return Attributes.FirstOrDefault(attributeType.IsInstanceOfType);
        }
        public Attribute GetAttributeInfo(Type attributeType) {
            Attribute result = FindAttributeInfo(attributeType);
            if(result == null) throw new InvalidOperationException("The attribute " + attributeType.Name + " is not found.");
            return result;
        }
        public T FindAttributeInfo<T>() where T : Attribute { return (T)FindAttributeInfo(typeof(T)); }
    }

    public class XPClassInfo : XPTypeInfo {
        readonly XPDictionary dictionary;
        readonly Type classType;
        List<XPMemberInfo> members;
        Attribute[] attributes;
        internal XPClassInfo(XPDictionary dictionary, Type classType) {
            this.dictionary = dictionary;
            this.classType = classType;
        }
        public XPDictionary Dictionary { get { return dictionary; } }
        public Type ClassType { get { return classType; } }
        public string FullName { get { return classType.FullName; } }
        /// <summary>
        /// The table name is always the short class name in this stub, unlike the library, where a
        /// name given to the class through the Persistent attribute replaces it.
        /// </summary>
        public string TableName { get { return classType.Name; } }
        public string AssemblyName { get { return classType.Assembly.GetName().Name; } }
        public override string ToString() { return FullName; }
        public override Attribute[] Attributes {
            get { return attributes ?? (attributes = classType.GetCustomAttributes(true).OfType<Attribute>().ToArray()); }
        }
        public XPClassInfo BaseClass {
            get { return classType.BaseType == null ? null : dictionary.QueryClassInfo(classType.BaseType); }
        }
        public bool IsPersistent {
            get {
                return typeof(IXPSimpleObject).IsAssignableFrom(classType)
                    && !classType.IsDefined(typeof(NonPersistentAttribute), false)
                    && (classType.Assembly != typeof(XPClassInfo).Assembly || classType == typeof(XPObjectType));
            }
        }
        public bool IsAbstract { get { return classType.IsAbstract || classType.IsInterface; } }
        public bool CanGetByClassType { get { return true; } }
        public bool IsAssignableTo(XPClassInfo other) { return other != null && other.ClassType.IsAssignableFrom(classType); }
        public bool IsAssignableTo(Type other) { return other != null && other.IsAssignableFrom(classType); }
        public ICollection<XPMemberInfo> Members { get { EnsureMembers(); return members; } }
        public ICollection<XPMemberInfo> OwnMembers { get { return Members.Where(m => m.DeclaringType == classType).ToList(); } }
        public ICollection<XPMemberInfo> PersistentProperties { get { return Members.Where(m => m.IsPersistent).ToList(); } }
        public ICollection<XPMemberInfo> ObjectProperties { get { return Members.Where(m => m.ReferenceType != null).ToList(); } }
        public ICollection<XPMemberInfo> CollectionProperties { get { return Members.Where(m => m.IsCollection).ToList(); } }
        public ICollection<XPMemberInfo> AssociationListProperties { get { return Members.Where(m => m.IsAssociationList).ToList(); } }
        public XPMemberInfo KeyProperty { get { return Members.FirstOrDefault(m => m.IsKey); } }
        /// <summary>
        /// Always null in this stub, so no member ever serves as the optimistic-lock field, unlike
        /// the library, which exposes such a field for classes with optimistic locking enabled.
        /// </summary>
        public XPMemberInfo OptimisticLockField { get { return null; } }
        public XPMemberInfo FindMember(string memberName) {
            if(string.IsNullOrEmpty(memberName)) return null;
            return Members.FirstOrDefault(m => m.Name == memberName) ?? Members.FirstOrDefault(m => string.Equals(m.Name, memberName, StringComparison.OrdinalIgnoreCase));
        }
        public XPMemberInfo GetMember(string memberName) {
            XPMemberInfo result = FindMember(memberName);
            if(result == null) throw new DevExpress.Xpo.Exceptions.PropertyMissingException(FullName, memberName);
            return result;
        }
        public XPMemberInfo GetPersistentMember(string memberName) {
            XPMemberInfo result = FindMember(memberName);
            return result != null && result.IsPersistent ? result : null;
        }
        // The chain of members for a path "A.B.C", or null when a part is missing.
        public MemberInfoCollection ParsePath(string path) {
            var result = new MemberInfoCollection(this);
            XPClassInfo current = this;
            foreach(string part in path.Split('.')) {
                XPMemberInfo member = current == null ? null : current.FindMember(part);
                if(member == null) return null;
                result.Add(member);
                current = member.ReferenceType ?? member.CollectionElementType;
            }
            return result;
        }
        public MemberInfoCollection ParsePersistentPath(string path) { return ParsePath(path); }
        public object CreateNewObject(Session session) {
            return Activator.CreateInstance(classType, session);
        }
        public object CreateObject(Session session) { return CreateNewObject(session); }
        public object GetId(object theObject) {
            return KeyProperty == null ? null : KeyProperty.GetValue(theObject);
        }

        void EnsureMembers() {
            if(members != null) return;
            lock(this) {
                if(members != null) return;
                var list = new List<XPMemberInfo>();
                var names = new HashSet<string>();
                const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                for(Type t = classType; t != null && t != typeof(object); t = t.BaseType) {
                    bool frameworkType = t.Assembly == typeof(XPClassInfo).Assembly;
                    foreach(PropertyInfo property in t.GetProperties(flags)) {
                        if(property.GetIndexParameters().Length > 0 || names.Contains(property.Name)) continue;
                        bool marked = property.IsDefined(typeof(PersistentAttribute), true) || property.IsDefined(typeof(KeyAttribute), true);
                        MethodInfo getter = property.GetGetMethod(true);
                        if(getter == null) continue;
                        if(frameworkType && !marked) continue;
                        if(!getter.IsPublic && !marked && !property.IsDefined(typeof(PersistentAliasAttribute), true)) continue;
                        names.Add(property.Name);
                        list.Add(new XPMemberInfo(this, property));
                    }
                    foreach(FieldInfo field in t.GetFields(flags)) {
                        if(names.Contains(field.Name)) continue;
                        bool marked = field.IsDefined(typeof(PersistentAttribute), true) || field.IsDefined(typeof(KeyAttribute), true);
                        if(!marked) continue;
                        names.Add(field.Name);
                        list.Add(new XPMemberInfo(this, field));
                    }
                }
                // The most derived member marked [Key] is the key.
                XPMemberInfo key = list.FirstOrDefault(m => m.HasAttribute(typeof(KeyAttribute)));
                if(key != null) key.isKey = true;
                members = list;
            }
        }
    }

    public class XPMemberInfo : XPTypeInfo {
        readonly XPClassInfo owner;
        readonly PropertyInfo propertyInfo;
        readonly FieldInfo fieldInfo;
        Attribute[] attributes;
        internal bool isKey;
        internal XPMemberInfo(XPClassInfo owner, PropertyInfo propertyInfo) { this.owner = owner; this.propertyInfo = propertyInfo; }
        internal XPMemberInfo(XPClassInfo owner, FieldInfo fieldInfo) { this.owner = owner; this.fieldInfo = fieldInfo; }
        public XPClassInfo Owner { get { return owner; } }
        public string Name { get { return propertyInfo != null ? propertyInfo.Name : fieldInfo.Name; } }
        /// <summary>
        /// Always the plain member name in this stub, whereas the library also takes a display name
        /// attribute on the member into account.
        /// </summary>
        public string DisplayName { get { return Name; } }
        public string MappingField {
            get {
                var persistent = FindAttributeInfo(typeof(PersistentAttribute)) as PersistentAttribute;
                return persistent != null && !string.IsNullOrEmpty(persistent.MapTo) ? persistent.MapTo : Name;
            }
        }
        public Type MemberType { get { return propertyInfo != null ? propertyInfo.PropertyType : fieldInfo.FieldType; } }
        public Type StorageType { get { return ReferenceType != null && ReferenceType.KeyProperty != null ? ReferenceType.KeyProperty.MemberType : MemberType; } }
        public Type DeclaringType { get { return propertyInfo != null ? propertyInfo.DeclaringType : fieldInfo.DeclaringType; } }
        public MemberInfo ReflectionMember { get { return (MemberInfo)propertyInfo ?? fieldInfo; } }
        public override string ToString() { return Name; }
        public override Attribute[] Attributes {
            get { return attributes ?? (attributes = ((MemberInfo)propertyInfo ?? fieldInfo).GetCustomAttributes(true).OfType<Attribute>().ToArray()); }
        }
        public bool IsPublic { get { return propertyInfo != null ? propertyInfo.GetGetMethod() != null : fieldInfo.IsPublic; } }
        public bool IsReadOnly { get { return propertyInfo != null ? propertyInfo.GetSetMethod(true) == null : fieldInfo.IsInitOnly; } }
        public bool IsKey { get { return isKey; } }
        public bool IsAutoGenerate {
            get { var key = FindAttributeInfo(typeof(KeyAttribute)) as KeyAttribute; return isKey && key != null && key.AutoGenerate; }
        }
        public bool IsAliased { get { return HasAttribute(typeof(PersistentAliasAttribute)); } }
        public string AliasExpression { get { var alias = FindAttributeInfo(typeof(PersistentAliasAttribute)) as PersistentAliasAttribute; return alias == null ? null : alias.AliasExpression; } }
        public bool IsDelayed { get { return HasAttribute(typeof(DelayedAttribute)); } }
        public bool IsAggregated { get { return HasAttribute(typeof(AggregatedAttribute)); } }
        public bool IsAssociation { get { return HasAttribute(typeof(AssociationAttribute)); } }
        public bool IsNullable { get { return !MemberType.IsValueType || Nullable.GetUnderlyingType(MemberType) != null; } }
        /// <summary>
        /// Always false in this stub, unlike the library, which reports true for members whose type
        /// is a persistent struct.
        /// </summary>
        public bool IsStruct { get { return false; } }
        /// <summary>
        /// Always false in this stub, so the FetchOnly attribute has no effect here, unlike the
        /// library, where members marked with it are fetch-only.
        /// </summary>
        public bool IsFetchOnly { get { return false; } }
        public bool IsReadOnlyOrAliased { get { return IsReadOnly || IsAliased; } }
        public int MappingFieldSize { get { var size = FindAttributeInfo(typeof(SizeAttribute)) as SizeAttribute; return size == null ? SizeAttribute.DefaultStringMappingFieldSize : size.Size; } }
        public bool IsCollection {
            get { return CollectionElementType != null; }
        }
        public bool IsAssociationList { get { return IsCollection && IsAssociation; } }
        public bool IsManyToMany {
            get {
                if(!IsAssociationList) return false;
                XPMemberInfo other = GetAssociatedMember();
                return other != null && other.IsCollection;
            }
        }
        public bool IsManyToManyAlias { get { return HasAttribute(typeof(ManyToManyAliasAttribute)); } }
        public bool IsPersistent {
            get {
                if(HasAttribute(typeof(NonPersistentAttribute)) || IsAliased || IsCollection) return false;
                if(!typeof(IXPSimpleObject).IsAssignableFrom(owner.ClassType)) return false;
                if(HasAttribute(typeof(PersistentAttribute)) || IsKey) return true;
                if(IsReadOnly || !IsPublic) return false;
                return ReferenceType != null || ValueConversion.IsStorable(MemberType);
            }
        }
        // The persistent class this member refers to, for a reference member.
        public XPClassInfo ReferenceType {
            get {
                if(!typeof(IXPSimpleObject).IsAssignableFrom(MemberType)) return null;
                return owner.Dictionary.QueryClassInfo(MemberType);
            }
        }
        // The persistent class of a collection's elements.
        public XPClassInfo CollectionElementType {
            get {
                Type elementType = GetCollectionElementType();
                return elementType == null ? null : owner.Dictionary.QueryClassInfo(elementType);
            }
        }
        Type GetCollectionElementType() {
            Type type = MemberType;
            if(type == typeof(string) || type.IsArray) return null;
            var association = FindAttributeInfo(typeof(AssociationAttribute)) as AssociationAttribute;
            if(typeof(XPBaseCollection).IsAssignableFrom(type)) {
                if(association != null && association.ElementType != null) return association.ElementType;
                for(Type t = type; t != null; t = t.BaseType) {
                    if(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(XPCollection<>)) return t.GetGenericArguments()[0];
                }
                return null;
            }
            if(association == null) return null;
            if(association.ElementType != null) return association.ElementType;
            Type enumerable = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>) ? type
                : type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            if(enumerable == null) return null;
            Type element = enumerable.GetGenericArguments()[0];
            return typeof(IXPSimpleObject).IsAssignableFrom(element) ? element : null;
        }
        XPMemberInfo associatedMember;
        bool associatedMemberSearched;
        // The other end of an association: the member of the related class with the same association name.
        public XPMemberInfo GetAssociatedMember() {
            if(associatedMemberSearched) return associatedMember;
            var association = FindAttributeInfo(typeof(AssociationAttribute)) as AssociationAttribute;
            XPClassInfo other = ReferenceType ?? CollectionElementType;
            if(association != null && other != null) {
                foreach(XPMemberInfo candidate in other.Members) {
                    if(candidate == this) continue;
                    var candidateAssociation = candidate.FindAttributeInfo(typeof(AssociationAttribute)) as AssociationAttribute;
                    if(candidateAssociation == null) continue;
                    XPClassInfo back = candidate.ReferenceType ?? candidate.CollectionElementType;
                    if(back == null || !owner.ClassType.IsAssignableFrom(back.ClassType) && !back.ClassType.IsAssignableFrom(owner.ClassType)) continue;
                    if(association.Name.Length > 0 ? candidateAssociation.Name == association.Name : candidateAssociation.Name.Length == 0) {
                        associatedMember = candidate;
                        break;
                    }
                }
            }
            associatedMemberSearched = true;
            return associatedMember;
        }
        public object GetValue(object theObject) {
            if(theObject == null) return null;
            return propertyInfo != null ? propertyInfo.GetValue(theObject, null) : fieldInfo.GetValue(theObject);
        }
        public void SetValue(object theObject, object theValue) {
            if(propertyInfo != null) {
                MethodInfo setter = propertyInfo.GetSetMethod(true);
                if(setter == null) throw new InvalidOperationException("The propertyInfo " + owner.FullName + "." + Name + " is read-only.");
                setter.Invoke(theObject, new[] { theValue });
            }
            else fieldInfo.SetValue(theObject, theValue);
        }
        /// <summary>
        /// Returns the value unchanged in this stub, whereas the library converts it to its stored
        /// form through the member's value converter.
        /// </summary>
        public object GetConst(object value) { return value; }
        public object ExpandValue(object value) { return value; }
        public bool IsMappingClass(XPClassInfo classInfo) { return owner == classInfo; }
        public XPClassInfo MappingFieldOwner { get { return owner; } }
    }

    public class XPMemberInfoCollection : List<XPMemberInfo> {
        public XPMemberInfoCollection() { }
        public XPMemberInfoCollection(IEnumerable<XPMemberInfo> members) : base(members) { }
    }
}

namespace DevExpress.Xpo.Metadata.Helpers {
    public class MemberInfoCollection : List<XPMemberInfo> {
        public MemberInfoCollection() { }
        public MemberInfoCollection(XPClassInfo classInfo) { ClassInfo = classInfo; }
        public MemberInfoCollection(XPClassInfo classInfo, params XPMemberInfo[] members) : base(members) { ClassInfo = classInfo; }
        public XPClassInfo ClassInfo { get; private set; }
        public static string[] SplitPath(string path) { return string.IsNullOrEmpty(path) ? new string[0] : path.Split('.'); }
        public static int GetSplitPartsCount(string path) { return SplitPath(path).Length; }
        public static MemberInfoCollection ParsePath(XPClassInfo classInfo, string path) { return classInfo.ParsePath(path); }
        public static MemberInfoCollection ParsePersistentPath(XPClassInfo classInfo, string path) { return classInfo.ParsePath(path); }
        public bool HasNonPersistent { get { return this.Any(m => !m.IsPersistent); } }
        public override string ToString() { return string.Join(".", this.Select(m => m.Name)); }
    }
}
