// Stand-in for the ORM's object layers: a session over a data layer, or over a parent session with security rules applied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo {
    /// <summary>
    /// This stub declares only these two members, while the library's interface also declares
    /// loading, committing and other data operations.
    /// </summary>
    public interface IObjectLayer {
        XPDictionary Dictionary { get; }
        // The elements of an association collection, as objects of the session this layer reads from.
        object[] LoadCollectionObjects(Session session, XPMemberInfo refProperty, object ownerObject);
    }

    public class SimpleObjectLayer : IObjectLayer {
        public SimpleObjectLayer(IDataLayer dataLayer) { DataLayer = dataLayer; }
        public IDataLayer DataLayer { get; private set; }
        public XPDictionary Dictionary { get { return DataLayer.Dictionary; } }
        public virtual object[] LoadCollectionObjects(Session session, XPMemberInfo refProperty, object ownerObject) {
            return session.LoadAssociation(ownerObject, refProperty).ToArray();
        }
    }

    public interface IGenericSecurityRule { }
    public interface ISecurityRule {
        bool GetSelectFilterCriteria(SecurityContext context, XPClassInfo classInfo, out CriteriaOperator criteria);
    }
    public interface ISecurityRule2 {
        bool GetSelectFilterCriteria(SecurityContext context, XPClassInfo classInfo, out CriteriaOperator criteria);
        bool GetSelectMemberExpression(SecurityContext context, XPClassInfo classInfo, XPMemberInfo memberInfo, out CriteriaOperator expression);
        bool ValidateObjectOnSelect(SecurityContext context, XPClassInfo classInfo, object realObjectOnLoad);
        bool ValidateObjectOnSave(SecurityContext context, object targetObject);
        bool ValidateObjectOnDelete(SecurityContext context, XPClassInfo classInfo, object realObjectOnLoad);
        bool ValidateMemberOnSave(SecurityContext context, XPMemberInfo memberInfo, object targetObject);
        bool IsDoNotSaveMember(SecurityContext context, object theObject, XPMemberInfo memberInfo, object value, object valueOnLoad);
    }
    public interface ISecurityRuleProvider {
        ISecurityRule GetRule(XPClassInfo classInfo);
    }
    public interface ISecurityRuleProvider2 {
        ISecurityRule2 GetRule(XPClassInfo classInfo);
        bool Enabled { get; }
    }
    public interface IMemberValueProvider {
        object GetMemberValue(SecurityContext context, XPClassInfo classInfo, XPMemberInfo memberInfo, object targetObject);
    }

    // What security rules see: the unsecured parent session, criteria parsing and evaluation.
    public class SecurityContext {
        public SecurityContext(SessionObjectLayer sessionObjectLayer, IGenericSecurityRule genericSecurityRule, ISecurityRuleProvider securityRuleProvider, object customContext)
            : this(sessionObjectLayer, genericSecurityRule, securityRuleProvider, customContext, null) { }
        public SecurityContext(SessionObjectLayer sessionObjectLayer, IGenericSecurityRule genericSecurityRule, ISecurityRuleProvider securityRuleProvider, object customContext, Session session) {
            SessionObjectLayer = sessionObjectLayer;
            GenericSecurityRule = genericSecurityRule;
            SecurityRuleProvider = securityRuleProvider;
            CustomContext = customContext;
            Session = session;
        }
        public SessionObjectLayer SessionObjectLayer { get; private set; }
        public IGenericSecurityRule GenericSecurityRule { get; private set; }
        public ISecurityRuleProvider SecurityRuleProvider { get; private set; }
        public object CustomContext { get; private set; }
        public Session Session { get; private set; }
        public Session ParentSession { get { return SessionObjectLayer == null ? Session : SessionObjectLayer.ParentSession; } }
        public XPDictionary Dictionary { get { return ParentSession.Dictionary; } }
        public XPClassInfo GetClassInfo(object theObject) { return ParentSession.GetClassInfo(theObject); }
        public XPClassInfo GetClassInfo(Type classType) { return ParentSession.GetClassInfo(classType); }
        public CriteriaOperator ParseCriteria(string criteria) { return CriteriaOperator.Parse(criteria); }
        public CriteriaOperator ParseCriteriaOnParentSession(string criteria) { return CriteriaOperator.Parse(criteria); }
        /// <summary>
        /// The class info is ignored in this stub, and the criteria are evaluated against the
        /// object alone. The library uses the class info to resolve the member paths that appear in
        /// the criteria.
        /// </summary>
        public bool Fit(XPClassInfo classInfo, CriteriaOperator criteria, object theObject) {
            return new ExpressionEvaluator(criteria).Fit(theObject);
        }
        public object Evaluate(XPClassInfo classInfo, CriteriaOperator expression, object theObject) {
            return new ExpressionEvaluator(expression).Evaluate(theObject);
        }
    }

    public class ObjectsLoadedEventArgs : EventArgs {
        public ObjectsLoadedEventArgs(IEnumerable parentObjects) { ParentObjects = parentObjects; }
        public IEnumerable ParentObjects { get; private set; }
    }
    public class CustomSecurityCriteriaPatcherEventArgs : EventArgs {
        public CustomSecurityCriteriaPatcherEventArgs(XPClassInfo classInfo, SecurityContext securityContext) { ClassInfo = classInfo; SecurityContext = securityContext; }
        public XPClassInfo ClassInfo { get; private set; }
        public SecurityContext SecurityContext { get; private set; }
        public bool Handled { get; set; }
        public object CustomSecurityCriteriaPatcher { get; set; }
    }

    // A layer over a parent session: a unit of work made on it reads the parent's objects as copies, with the rules'
    // filters, member masks and save checks applied, and commits into the parent (and on through it, in through-commit mode).
    public class SessionObjectLayer : IObjectLayer {
        readonly SecurityContext securityContext;
        public SessionObjectLayer(Session parentSession) : this(parentSession, false, null, null, null) { }
        public SessionObjectLayer(Session parentSession, bool throughCommitMode) : this(parentSession, throughCommitMode, null, null, null) { }
        public SessionObjectLayer(Session parentSession, bool throughCommitMode, IGenericSecurityRule genericSecurityRule, ISecurityRuleProvider securityRuleProvider, object securityCustomContext) {
            ParentSession = parentSession;
            ThroughCommitMode = throughCommitMode;
            GenericSecurityRule = genericSecurityRule;
            RuleProvider = securityRuleProvider;
            securityContext = new SecurityContext(this, genericSecurityRule, securityRuleProvider, securityCustomContext, parentSession);
        }
        public Session ParentSession { get; private set; }
        public bool ThroughCommitMode { get; private set; }
        public IGenericSecurityRule GenericSecurityRule { get; private set; }
        internal ISecurityRuleProvider RuleProvider { get; private set; }
        public IDataLayer DataLayer { get { return ParentSession.DataLayer; } }
        public XPDictionary Dictionary { get { return ParentSession.Dictionary; } }
        protected virtual bool AllowICommandChannelDoWithSecurityContext { get { return false; } }
        public event EventHandler<ObjectsLoadedEventArgs> ObjectsLoaded;
        public event EventHandler<CustomSecurityCriteriaPatcherEventArgs> CustomSecurityCriteriaPatcher;

        public virtual object[] LoadCollectionObjects(Session session, XPMemberInfo refProperty, object ownerObject) {
            object parentOwner = session.GetParentObject(ownerObject);
            var collection = parentOwner == null ? null : refProperty.GetValue(parentOwner) as IEnumerable;
            object[] result = collection == null ? new object[0] : collection.Cast<object>().Where(o => IsVisible(GetClassInfo(o), o)).ToArray();
            RaiseObjectsLoaded(result);
            return result;
        }
        internal void RaiseObjectsLoaded(ICollection parentObjects) {
            if(ObjectsLoaded != null && parentObjects.Count > 0) ObjectsLoaded(this, new ObjectsLoadedEventArgs(parentObjects));
        }
        XPClassInfo GetClassInfo(object theObject) { return ParentSession.GetClassInfo(theObject); }
        ISecurityRule2 GetRule2(XPClassInfo classInfo) {
            var provider2 = RuleProvider as ISecurityRuleProvider2;
            return provider2 != null && provider2.Enabled ? provider2.GetRule(classInfo) : null;
        }
        internal CriteriaOperator GetFilter(XPClassInfo classInfo) {
            if(RuleProvider == null) return null;
            if(CustomSecurityCriteriaPatcher != null) CustomSecurityCriteriaPatcher(this, new CustomSecurityCriteriaPatcherEventArgs(classInfo, securityContext));
            CriteriaOperator criteria = null;
            ISecurityRule2 rule2 = GetRule2(classInfo);
            if(rule2 != null) rule2.GetSelectFilterCriteria(securityContext, classInfo, out criteria);
            else {
                ISecurityRule rule = RuleProvider.GetRule(classInfo);
                if(rule != null) rule.GetSelectFilterCriteria(securityContext, classInfo, out criteria);
            }
            return criteria;
        }
        // A parent object is visible when it fits the class filter and passes the select check.
        internal bool IsVisible(XPClassInfo classInfo, object parentObject) {
            if(RuleProvider == null) return true;
            CriteriaOperator filter = GetFilter(classInfo);
            if(!ReferenceEquals(filter, null) && !new ExpressionEvaluator(filter).Fit(parentObject)) return false;
            ISecurityRule2 rule2 = GetRule2(classInfo);
            return rule2 == null || rule2.ValidateObjectOnSelect(securityContext, classInfo, parentObject);
        }
        // The value a copy gets for a member: masked when the rules say so.
        internal object GetMemberValue(XPClassInfo classInfo, XPMemberInfo member, object parentObject) {
            object value = member.GetValue(parentObject);
            ISecurityRule2 rule2 = RuleProvider == null ? null : GetRule2(classInfo);
            if(rule2 == null) return value;
            var valueProvider = rule2 as IMemberValueProvider;
            if(valueProvider != null) return valueProvider.GetMemberValue(securityContext, classInfo, member, parentObject);
            CriteriaOperator expression;
            if(rule2.GetSelectMemberExpression(securityContext, classInfo, member, out expression) && !ReferenceEquals(expression, null)) {
                return new ExpressionEvaluator(expression).Evaluate(parentObject);
            }
            return value;
        }
        internal bool IsDoNotSaveMember(XPClassInfo classInfo, object theObject, XPMemberInfo member, object value, object valueOnLoad) {
            ISecurityRule2 rule2 = RuleProvider == null ? null : GetRule2(classInfo);
            return rule2 != null && rule2.IsDoNotSaveMember(securityContext, theObject, member, value, valueOnLoad);
        }
        internal void ValidateSave(XPClassInfo classInfo, object theObject, IEnumerable<XPMemberInfo> changedMembers) {
            ISecurityRule2 rule2 = RuleProvider == null ? null : GetRule2(classInfo);
            if(rule2 == null) return;
            if(!rule2.ValidateObjectOnSave(securityContext, theObject)) throw new DevExpress.Xpo.Exceptions.ObjectLayerSecurityException("Saving the " + classInfo.FullName + " object is prohibited by security rules.");
            foreach(XPMemberInfo member in changedMembers) {
                if(!rule2.ValidateMemberOnSave(securityContext, member, theObject)) throw new DevExpress.Xpo.Exceptions.ObjectLayerSecurityException("Saving the " + classInfo.FullName + "." + member.Name + " member is prohibited by security rules.");
            }
        }
        internal void ValidateDelete(XPClassInfo classInfo, object parentObject) {
            ISecurityRule2 rule2 = RuleProvider == null ? null : GetRule2(classInfo);
            if(rule2 != null && !rule2.ValidateObjectOnDelete(securityContext, classInfo, parentObject)) throw new DevExpress.Xpo.Exceptions.ObjectLayerSecurityException("Deleting the " + classInfo.FullName + " object is prohibited by security rules.");
        }
    }

    // Rewrites criteria on secured members for a class; this stand-in applies the rules' filters directly instead.
    public class CriteriaPatcher {
        public CriteriaPatcher(XPClassInfo classInfo, SecurityContext securityContext) { ClassInfo = classInfo; SecurityContext = securityContext; }
        public XPClassInfo ClassInfo { get; private set; }
        public SecurityContext SecurityContext { get; private set; }
    }

    // An intermediate record of a many-to-many association (type tests only: this store keeps such links on both ends).
    [NonPersistent]
    public class IntermediateObject : XPBaseObject {
        public IntermediateObject(Session session) : base(session) { }
        public object LeftIntermediateObjectField { get; set; }
        public object RightIntermediateObjectField { get; set; }
    }

    public interface ISecurityObject { }

    public class ObjectRecord {
        public ObjectRecord(Type objectType, object objectKeyValue) { ObjectType = objectType; ObjectKeyValue = objectKeyValue; }
        public Type ObjectType { get; private set; }
        public object ObjectKeyValue { get; private set; }
    }

    public class ResolveSessionEventArgs : EventArgs {
        public ISessionProvider Session { get; set; }
    }
}

namespace DevExpress.Xpo.Exceptions {
    [Serializable]
    public class SecurityCannotSaveChangesException : Exception {
        public SecurityCannotSaveChangesException(string message) : base(message) { }
    }
}
