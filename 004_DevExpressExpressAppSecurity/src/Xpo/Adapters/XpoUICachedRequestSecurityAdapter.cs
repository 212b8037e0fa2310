/*
 * Handles object spaces on a SimpleObjectLayer, meaning an application talking directly to its
 * data layer. Permission checks run against an object space with its own unit of work when one is
 * needed.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security.Adapters;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp.Security.Xpo.Adapters {
	public class XpoUICachedRequestSecurityAdapterProvider : XPOCreatePermissionsSecurityAdapterProviderBase, ISupportDiagnostic {
		public XpoUICachedRequestSecurityAdapterProvider() { }
		public override ISecurityAdapter CreateSecurityAdapter() {
			return new XPOUICachedRequestSecurityAdapter();
		}
		public override bool CanHandle(IObjectSpace objectSpace) {
			return CanHandle<SimpleObjectLayer>(objectSpace);
		}
		public override bool CanHandle(Object targetObject) {
			return CanHandle<SimpleObjectLayer>(targetObject);
		}
		#region ISupportDiagnostic Members
		public SecuritySystemMode GetSecuritySystemMode(IObjectSpace objectSpace) {
			return SecuritySystemMode.UICachedRequest;
		}
		#endregion
	}
	public class XPOUICachedRequestSecurityAdapter : RealObjectSecurityAdapterBase {
		#region RealObjectSecurityAdapterBase Members
		public override IObjectSpace GetRealObjectSpace(IObjectSpace objectSpace) {
			XPObjectSpace xpObjectSpace = (XPObjectSpace)objectSpace;
			// Reuse is only possible when the session sits on a SimpleObjectLayer and has no
			// unsaved changes. Otherwise a new unit of work over the root session's layer is used,
			// so the checks do not see pending edits.
			if(NeedCreateObjectSpace(xpObjectSpace)) {
				CreateUnitOfWorkHandler handlerCreateUnitOfWork = () => new UnitOfWork(SessionHelper.GetRealSession(xpObjectSpace.Session).ObjectLayer, new IDisposable[] { });
				xpObjectSpace = new XPObjectSpace(xpObjectSpace.TypesInfo, xpObjectSpace.XpoTypeInfoSource ?? XpoTypesInfoHelper.GetXpoTypeInfoSource(), handlerCreateUnitOfWork);
				// The created object space has no other owner here, so its lifetime is tied to the
				// disposal of the caller's object space.
				objectSpace.Disposed += (s, e) => xpObjectSpace.Dispose();
			}
			return xpObjectSpace;
		}
		#endregion
		private bool NeedCreateObjectSpace(XPObjectSpace xpObjectSpace) {
			return !(xpObjectSpace.Session.ObjectLayer is SimpleObjectLayer) || xpObjectSpace.IsModified;
		}
	}
}
