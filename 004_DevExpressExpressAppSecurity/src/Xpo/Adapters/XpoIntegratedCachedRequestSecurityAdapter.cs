/*
 * Handles object spaces whose session runs through a SecuredSessionObjectLayer. The adapter
 * answers checks against an object space built over the root session of that chain. The helper
 * groups the integrated, UI and client-server cached-request providers into one list.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Security.Adapters;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp.Security.Xpo.Adapters {
	public class XpoIntegratedCachedRequestSecurityAdapterProvider : XPOCreatePermissionsSecurityAdapterProviderBase, ISupportDiagnostic {
		public XpoIntegratedCachedRequestSecurityAdapterProvider() { }
		public override bool CanHandle(IObjectSpace objectSpace) {
			return CanHandle<SecuredSessionObjectLayer>(objectSpace);
		}
		public override bool CanHandle(Object targetObject) {
			return CanHandle<SecuredSessionObjectLayer>(targetObject);
		}
		#region ISecurityAdapterProvider Members
		public override ISecurityAdapter CreateSecurityAdapter() {
			return new XPOIntegratedCachedRequestSecurityAdapter();
		}
		#endregion
		#region ISupportDiagnostic Members
		public SecuritySystemMode GetSecuritySystemMode(IObjectSpace objectSpace) {
			return SecuritySystemMode.IntegratedCachedRequest;
		}
		#endregion
	}
	public class XPOIntegratedCachedRequestSecurityAdapter : RealObjectSecurityAdapterBase {
		#region RealObjectSecurityAdapterBase Members
		public override IObjectSpace GetRealObjectSpace(IObjectSpace objectSpace) {
			XPObjectSpace xpObjectSpace = (XPObjectSpace)objectSpace;
			// The handler returns the existing root session rather than a new one. The cast throws
			// if that root is not a UnitOfWork.
			CreateUnitOfWorkHandler handlerCreateUnitOfWork = () => (UnitOfWork)SessionHelper.GetRealSession(xpObjectSpace.Session);
			// When the object space has no XpoTypeInfoSource, the shared one from
			// XpoTypesInfoHelper is used.
			return new XPObjectSpace(xpObjectSpace.TypesInfo, xpObjectSpace.XpoTypeInfoSource ?? XpoTypesInfoHelper.GetXpoTypeInfoSource(), handlerCreateUnitOfWork);
		}
		#endregion
	}
	public static class XPOSecurityAdapterHelper {
		public static IEnumerable<ISecurityAdapterProvider> GetXpoCachedRequestSecurityAdapters() {
			List<ISecurityAdapterProvider> list = new List<ISecurityAdapterProvider>();
			list.Add(new XpoIntegratedCachedRequestSecurityAdapterProvider());
			list.Add(new XpoUICachedRequestSecurityAdapterProvider());
			list.Add(new XpoClientServerCachedRequestSecurityAdapterProvider());
			return list;
		}
	}
}
