/*
 * Backs an editable object for checking security on one object type. The user picks an operation
 * and, optionally, a member, and each change rebuilds the diagnostic log through the diagnostic
 * tool. Operation and Member keep each other valid: a member can be combined only with Read or
 * Write. Setting one of them to an invalid pairing resets the other and raises change
 * notifications for both. The member list is rebuilt from type metadata each time its data source
 * is read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Model;
namespace DevExpress.ExpressApp.Security {
    [DomainComponent]
    public class SecurityDiagnosticInfoObject : IObjectPropertyEditor, INotifyPropertyChanged {
		IObjectSpace objectSpace;
		/// <summary>
		/// Read is the default, so a new object already forms a valid request whether or not a
		/// member is set.
		/// </summary>
		SecurityRequestOperations operation = SecurityRequestOperations.Read;
		object targetObject;
		ProceedMember member;
		List<ProceedMember> GetMockMembers() {
			List<ProceedMember> list = new List<ProceedMember>();
			if(TargetType != null) {
				ITypeInfo typeInfo = XafTypesInfo.Instance.FindTypeInfo(TargetType);
				foreach(IMemberInfo memberInfo in typeInfo.Members) {
					// A member is offered when it is visible or carries the security-browsable
					// attribute, so a hidden member can still be chosen if it is marked.
					if(memberInfo.IsVisible || memberInfo.FindAttribute<SecurityBrowsableAttribute>() != null) {
						string caption = CaptionHelper.GetMemberCaption(memberInfo);
						ProceedMember member = new ProceedMember(memberInfo.Name, caption);
						list.Add(member);
					}
				}
			}
			return list;
		}
        public event PropertyChangedEventHandler PropertyChanged;
        [VisibleInListView(false)]
        [VisibleInDetailView(false)]
        public Type TargetType { get; set; }
        [ImmediatePostData]
		public SecurityRequestOperations Operation {
			get { return operation; }
			set {
                operation = value;
                // Example: with a member selected, choosing Create fails the check, so Member is
                // cleared and the request is evaluated for the whole type.
                if(!IsValidRequest()) {
                    member = null;
                    OnPropertyChanged(nameof(Member));
                }
                OnPropertyChanged(nameof(Operation));
                EvaluateSecurityRequest();
            }
		}
		[DataSourceProperty("MembersDataSource")]
		[ImmediatePostData]
		public ProceedMember Member {
			get { return member; }
			set {
				member = value;
				// Example: picking a member while Operation is Create fails the check, so
				// Operation falls back to Read.
				if(!IsValidRequest()) {
					operation = SecurityRequestOperations.Read;
					OnPropertyChanged(nameof(Operation));
				}
				OnPropertyChanged(nameof(Member));
				EvaluateSecurityRequest();
			}
		}
		[VisibleInListView(false)]
		[VisibleInDetailView(false)]
		public List<ProceedMember> MembersDataSource {
			get {
				return GetMockMembers();
			}
		}
		[FieldSize(FieldSizeAttribute.Unlimited)]
		public string DiagnosticLog { get; private set; }
		[CriteriaOptions("TargetType")]
		[EditorAlias("CriteriaPropertyEditor")]
		[ModelDefault("RowCount", "0")]
		[VisibleInListView(true)]
		[VisibleInDetailView(true)]
		public string Criteria { get; set; }
		public SecurityDiagnosticInfoObject(Type objectType, object targetObject, IObjectSpace objectSpace) {
			TargetType = objectType;
			this.targetObject = targetObject;
			this.objectSpace = objectSpace;
			EvaluateSecurityRequest();
		}
		void EvaluateSecurityRequest() {
			DiagnosticLog = null;
			if(IsValidRequest()) {
				// Create requests pass no object; every other operation passes the object given to
				// the constructor.
				object toEvaluate = Operation == SecurityRequestOperations.Create ? null : targetObject;
				string memberName = Member != null ? Member.Name : null;
				DiagnosticLog = DiagnosticTool.GetDiagnosticInfo(objectSpace, TargetType, Operation.ToString(), memberName, toEvaluate);
			}
		}
		bool IsValidRequest() {
			// HasFlag is true when all of Operation's bits lie within Read|Write, so Read, Write
			// or both pass when a member is set.
			return (Member == null) || ((SecurityRequestOperations.Read | SecurityRequestOperations.Write).HasFlag(Operation));
		}
        void OnPropertyChanged(string propertyName) {
            if(PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
    [DomainComponent]
    public class ProceedMember {
		[VisibleInListView(false)]
		[VisibleInDetailView(false)]
		public string Name { get; set; }
		public string Caption { get; set; }
		public ProceedMember(string name, string caption) {
			Name = name;
			Caption = caption;
		}
	}
}
