// Parts that this folder's classes use: the first-version security rule, the client's answers from loaded objects' permissions,
// the batch of a client's permission requests and the commit notice of a unit of work.
using System;
using System.Collections.Generic;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.MiddleTier;
using DevExpress.Xpo;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;

namespace DevExpress.ExpressApp.Security {
	public interface ISupportSecurityTypeManager {
		bool IsSecuredType(Type type);
		IEnumerable<Type> GetSecuredTypes();
	}
}

namespace DevExpress.ExpressApp.Security.ClientServer {
	// The first-version rule: only the read filter, the same as the second-version rule gives.
	public class SecurityRule : ISecurityRule {
		readonly SecurityRule2 rule;
		public SecurityRule(XPDictionary dictionary, ISelectDataSecurity security, object customContext) {
			rule = new SecurityRule2(dictionary, security);
		}
		public virtual bool GetSelectFilterCriteria(SecurityContext context, XPClassInfo classInfo, out CriteriaOperator criteria) {
			return rule.GetSelectFilterCriteria(context, classInfo, out criteria);
		}
	}
	public class SecurityRuleLogger : SecurityRule {
		readonly ILogger logger;
		public SecurityRuleLogger(XPDictionary dictionary, ISelectDataSecurity security, ILogger logger, object customContext) : base(dictionary, security, customContext) {
			this.logger = logger;
		}
		public override bool GetSelectFilterCriteria(SecurityContext context, XPClassInfo classInfo, out CriteriaOperator criteria) {
			SecurityLogHelper.ReportOperationBegin("GetSelectFilterCriteria", logger, new Arg("classInfo", classInfo));
			bool result = base.GetSelectFilterCriteria(context, classInfo, out criteria);
			SecurityLogHelper.ReportOperationEnd("GetSelectFilterCriteria", criteria, logger);
			return result;
		}
	}
	// The requests that the client asks the server together with one request (that one first).
	public class CustomGetBatchRequestsEventArgs : EventArgs {
		public CustomGetBatchRequestsEventArgs(IPermissionRequest permissionRequest) {
			RequestList = new List<IPermissionRequest> { permissionRequest };
		}
		public List<IPermissionRequest> RequestList { get; private set; }
		public bool Handled { get; set; }
	}
	// Answers a client's request on an object loaded through the middle tier from the permissions that the server sent with it.
	public static class ClientSecurityObjectsEvaluator {
		public static bool TryEvaluateSecurityObject(IObjectSpace objectSpace, object targetObject, string memberName, string operation, out bool isGranted) {
			isGranted = false;
			var sessionProvider = targetObject as ISessionProvider;
			var layer = sessionProvider == null || sessionProvider.Session == null ? null : sessionProvider.Session.ObjectLayer as SerializableObjectLayerClient;
			var client = layer == null ? null : layer.SerializableObjectLayer as MiddleTierSerializableObjectLayerClient;
			var data = client == null ? null : client.GetSecurityObjectData(targetObject) as MiddleTierSecurityObject;
			if(data == null) return false;
			switch(operation) {
				case SecurityOperations.Read:
					isGranted = memberName == null || !data.IsMemberIn(data.BlockedMembers, memberName);
					return true;
				case SecurityOperations.Write:
					isGranted = data.AllowWrite && (memberName == null || (!data.IsMemberIn(data.BlockedMembers, memberName) && !data.IsMemberIn(data.ReadOnlyMembers, memberName)));
					return true;
				case SecurityOperations.Delete:
					isGranted = data.AllowDelete;
					return true;
				default:
					return false;
			}
		}
	}
	// Raises the given handler, with these arguments as the sender, when the unit of work begins to commit.
	public class UnitOfWorkDataServiceOperationEventArgs : DataServiceOperationEventArgs, IDisposable {
		readonly UnitOfWork unitOfWork;
		readonly EventHandler committing;
		public UnitOfWorkDataServiceOperationEventArgs(IObjectSpace objectSpace, UnitOfWork unitOfWork, EventHandler committing) : base(objectSpace) {
			this.unitOfWork = unitOfWork;
			this.committing = committing;
			unitOfWork.BeforeCommitTransaction += UnitOfWork_BeforeCommitTransaction;
		}
		void UnitOfWork_BeforeCommitTransaction(object sender, SessionManipulationEventArgs e) {
			committing(this, EventArgs.Empty);
		}
		public void Dispose() {
			unitOfWork.BeforeCommitTransaction -= UnitOfWork_BeforeCommitTransaction;
		}
	}
}
