/*
 * Builds a text diagnostic log that explains how one security request is decided. A debuggable
 * request is created first and owns the XML logger. The request details, the strategy settings and
 * the administrator check are then written into that logger as sibling sections. Next, the request
 * runs through the security system in a no-cache wrapper, and the log gathered in the request's
 * logger is returned as a string.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Security.Adapters;
using DevExpress.Persistent.Base;
using System;
namespace DevExpress.ExpressApp.Security {
    public static class DiagnosticTool {
        public static string GetDiagnosticInfo(IObjectSpace objectSpace, Type objectType, string operation, string memberName, object targetObject) {
            DebuggableServerPermissionRequest serverPermissionRequest = new DebuggableServerPermissionRequest(objectSpace, objectType, operation, memberName, targetObject);
            WriteSecurityRequest(serverPermissionRequest.SecurityLogger, serverPermissionRequest);
            WriteSecuritySettings(objectSpace, serverPermissionRequest.SecurityLogger);
            WriteIsAdministrator(serverPermissionRequest.SecurityLogger);
            // The boolean result is discarded; the call is there only for what the evaluation
            // leaves in the request's logger, which is read on the next line.
            SecuritySystem.IsGranted(new NoCacheablePermissionRequest(serverPermissionRequest));
            return serverPermissionRequest.SecurityLogger.GetDiagnosticLog();
        }
        private static void WriteSecurityRequest(XMLSecurityLogger securityLogger, DebuggableServerPermissionRequest serverPermissionRequest) {
            // Each writer opens a node, adds attributes, then returns to the parent level, so the
            // next section becomes a sibling instead of a nested child.
            securityLogger.AddNode("RequestInfo");
            securityLogger.AddAttribute("ObjectType", serverPermissionRequest.ObjectType.FullName);
            securityLogger.AddAttribute("Operation", serverPermissionRequest.Operation);
            securityLogger.AddAttribute("MemberName", serverPermissionRequest.MemberName);
            // Only whether a target object exists is logged, never its contents; AssociatedType is
            // written as null when absent.
            securityLogger.AddAttribute("ContainsObject", (serverPermissionRequest.TargetObject != null).ToString());
            securityLogger.AddAttribute("AssociatedType", serverPermissionRequest.AssociatedType == null ? null : serverPermissionRequest.AssociatedType.FullName);
            securityLogger.ToParentLevel();
        }
        private static void WriteSecuritySettings(IObjectSpace objectSpace, ISecurityLogger securityLogger) {
			// This section appears only when the active strategy is the complex kind; for any
			// other strategy it is left out of the log.
			SecurityStrategyComplex securityStrategyComplex = SecuritySystem.Instance as SecurityStrategyComplex;
            if(securityStrategyComplex != null) {
                securityLogger.AddNode("SecurityInfo");
                securityLogger.AddAttribute("AssociationPermissionsMode", securityStrategyComplex.AssociationPermissionsMode.ToString());
                securityLogger.AddAttribute("UseOptimizedPermissionRequestProcessor", securityStrategyComplex.UseOptimizedPermissionRequestProcessor.ToString());
                securityLogger.AddAttribute("SupportNavigationPermissionsForTypes", securityStrategyComplex.SupportNavigationPermissionsForTypes.ToString());
                // Checked by assignability: any user type that does not implement the policy user
                // interface is reported as the operation-permission-provider interface.
                securityLogger.AddAttribute("UserInterface", typeof(IPermissionPolicyUser).IsAssignableFrom(securityStrategyComplex.UserType) ? nameof(IPermissionPolicyUser) : nameof(IOperationPermissionProvider));
                securityLogger.AddAttribute("RolesMergingMode", securityStrategyComplex.RolesMergingMode.ToString());
                securityLogger.AddAttribute("SecurityPermissionsCachingSystem", IsSupportPermissionCache(objectSpace).ToString());
                securityLogger.ToParentLevel();
            }
        }
        private static void WriteIsAdministrator(ISecurityLogger securityLogger) {
            bool isAdmin = SecuritySystem.IsGranted(new AdministrativePermissionRequest());
            securityLogger.AddNode("AdministrativeRequestProcessor");
            securityLogger.AddAttribute("IsAdministrator", isAdmin.ToString());
            securityLogger.ToParentLevel();
        }
        private static bool IsSupportPermissionCache(IObjectSpace objectSpace) {
            // Caching is reported as supported when the facade over all registered adapter
            // providers can handle this object space.
            AdapterFacade adapterFacade = new AdapterFacade(IsGrantedAdapter.GetAllAdapterProviders());
            return adapterFacade.CanHandle(objectSpace);
        }
    }
}
