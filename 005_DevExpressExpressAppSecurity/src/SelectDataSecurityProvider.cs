/*
 * Builds the table of permission-request processors for one object space and wraps it in a
 * SelectDataSecurity. CreateProcessors registers a processor for each request type. Policy user
 * types get the policy processors, and other user types get processors built on a permission
 * dictionary. The CustomizeRequestProcessors event then runs on the finished table. Wrapper
 * processors resolve nested requests through a ProcessorsWrapper over the same dictionary, so they
 * see every entry, including those a handler adds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Security {
    public class SelectDataSecurityProvider : ISelectDataSecurityProvider {
        /// <summary>
        /// Kept by reference and read on every build, so changes to this object between calls
        /// affect the dictionaries built later.
        /// </summary>
        SecuritySystemInfo securitySystemInfo;
        public event EventHandler<CustomizeRequestProcessorsEventArgs> CustomizeRequestProcessors;
        public SelectDataSecurityProvider(SecuritySystemInfo securitySystemInfo) {
            Guard.ArgumentNotNull(securitySystemInfo, "securitySystemInfo");
            this.securitySystemInfo = securitySystemInfo;
        }
        public ISelectDataSecurity CreateSelectDataSecurity() {
            return CreateSelectDataSecurity(securitySystemInfo.LogonObjectSpace);
        }

        public virtual ISelectDataSecurity CreateSelectDataSecurity(DevExpress.ExpressApp.IObjectSpace objectSpace) {
            // A null argument falls back to the logon object space. If that is null as well, the
            // guard in CreateProcessors rejects it.
            IObjectSpace currentObjectSpace = objectSpace ?? securitySystemInfo.LogonObjectSpace;
            Dictionary<Type, IPermissionRequestProcessor> processors = CreateProcessors(currentObjectSpace);
            return new SelectDataSecurity(processors, securitySystemInfo.UseOptimizedPermissionRequestProcessor, currentObjectSpace);
        }
        private TraceLevel TraceLevel {
            get {
                // Read on each access, so a change in verbosity affects only processors built
                // afterwards.
                return Tracing.Tracer.VerbositySwitch.Level;
            }
        }
        protected Dictionary<Type, IPermissionRequestProcessor> CreateProcessors(IObjectSpace objectSpace) {
            Guard.ArgumentNotNull(objectSpace, "objectSpace");
            Dictionary<Type, IPermissionRequestProcessor> processorsDictionary = new Dictionary<Type, IPermissionRequestProcessor>();
            // Created over the still-empty dictionary. It only keeps the reference, so lookups
            // made later find all the entries added below.
            ProcessorsWrapper processorsWrapper = new ProcessorsWrapper(processorsDictionary);
            // One permission dictionary is shared by the administrative, model and non-policy
            // server processors and by the event arguments.
            IPermissionDictionary permissionDictionary = PermissionsExtractor.GetPermissionDictionary(securitySystemInfo.PermissionsGroupedByRole);
            processorsDictionary.Add(typeof(AdministrativePermissionRequest), new AdministrativeRequestProcessor(permissionDictionary));
            processorsDictionary.Add(typeof(ModelOperationPermissionRequest), new ModelPermissionRequestProcessor(permissionDictionary));
            IPermissionRequestProcessor serverPermissionRequestProcessor;
            IPermissionRequestProcessor navigationPermissionRequestProcessor;
            // Users implementing IPermissionPolicyUser get processors built from the per-role
            // permissions. Other users get the dictionary-based server processor and a navigation
            // wrapper that routes through the table.
            if (typeof(IPermissionPolicyUser).IsAssignableFrom(securitySystemInfo.UserType)) {
                serverPermissionRequestProcessor = GetPermissionRequestProcessor();
                navigationPermissionRequestProcessor = new NavigationPermissionRequestProcessor(processorsWrapper, securitySystemInfo.PermissionsGroupedByRole, securitySystemInfo.SupportNavigationPermissionsForTypes);
            } else {
                serverPermissionRequestProcessor = GetServerPermissionRequestProcessor(permissionDictionary);
                navigationPermissionRequestProcessor = new RequestProcessorNavigationWrapper(processorsWrapper);
            }
            processorsDictionary.Add(typeof(ServerPermissionRequest), serverPermissionRequestProcessor);
            // Both server request types map to the same processor instance.
            processorsDictionary.Add(typeof(DebuggableServerPermissionRequest), serverPermissionRequestProcessor);
            processorsDictionary.Add(typeof(PermissionRequest), new PermissionRequestProcessorWrapper(processorsWrapper, objectSpace, securitySystemInfo.AdapterFacade));
            processorsDictionary.Add(typeof(SerializablePermissionRequest), new SerializablePermissionRequestProcessorWrapper(processorsWrapper, objectSpace));
            processorsDictionary.Add(typeof(NavigationPermissionRequest), navigationPermissionRequestProcessor);
            processorsDictionary.Add(typeof(SerializableNavigationPermissionRequest), new SerializableNavigationPermissionRequestProcessorWrapper(processorsWrapper, objectSpace));
            // This processor gets the dictionary itself rather than the wrapper.
            processorsDictionary.Add(typeof(ClientPermissionRequest), new ClientPermissionRequestProcessor(new IObjectSpace[] { objectSpace }, processorsDictionary));
            // Runs after all built-in entries exist, and Dictionary.Add throws ArgumentException
            // for a duplicate key. A handler that needs to replace one of these types has to use
            // the indexer instead of Add.
            OnCustomizeRequestProcessors(processorsDictionary, permissionDictionary);
            return processorsDictionary;
        }
        private IPermissionRequestProcessor GetPermissionRequestProcessor() {
            IPermissionRequestProcessor processor;
            if (securitySystemInfo.UseOptimizedPermissionRequestProcessor) {
                // On the optimized path, Manual mode gets the plain criteria processor and any
                // other mode gets the auto-association one.
                SelectCriteriaProcessor selectCriteriaProcessor = CreateSelectCriteriaProcessor(securitySystemInfo.AssociationPermissionsMode);
                if (TraceLevel != TraceLevel.Verbose) {
                    processor = new PermissionRequestProcessor(securitySystemInfo.PermissionsGroupedByRole, selectCriteriaProcessor, securitySystemInfo.RolesMergingMode);
                } else {
                    processor = new PermissionRequestProcessorLogger(securitySystemInfo.PermissionsGroupedByRole, selectCriteriaProcessor, securitySystemInfo.RolesMergingMode, new FilterLogger(DevExpress.ExpressApp.MiddleTier.Logger.ConvertToLogLevel(TraceLevel), DevExpress.ExpressApp.MiddleTier.Logger.Instance));
                }
            } else {
                // SelectMany flattens the per-role groups into one sequence, and RolesMergingMode
                // is not passed on this path.
                var operationPermissionList = securitySystemInfo.PermissionsGroupedByRole.SelectMany(p => p);
                if (TraceLevel != TraceLevel.Verbose) {
                    processor = new ServerPermissionPolicyRequestProcessor(operationPermissionList, securitySystemInfo.AssociationPermissionsMode);
                } else {
                    processor = new ServerPermissionPolicyRequestProcessorLogger(operationPermissionList, securitySystemInfo.AssociationPermissionsMode, new FilterLogger(DevExpress.ExpressApp.MiddleTier.Logger.ConvertToLogLevel(TraceLevel), DevExpress.ExpressApp.MiddleTier.Logger.Instance));
                }
            }
            return processor;
        }
        
        private IPermissionRequestProcessor GetServerPermissionRequestProcessor(IPermissionDictionary permissionDictionary) {
            Guard.ArgumentNotNull(permissionDictionary, "permissionDictionary");
            IPermissionRequestProcessor result;
            if (TraceLevel != TraceLevel.Verbose) {
                result = new ServerPermissionRequestProcessor(permissionDictionary);
            } else {
                result = new ServerPermissionRequestProcessorLogger(permissionDictionary, new FilterLogger(DevExpress.ExpressApp.MiddleTier.Logger.ConvertToLogLevel(TraceLevel), DevExpress.ExpressApp.MiddleTier.Logger.Instance));
            }
            // The flag is static, so setting it affects every ServerPermissionRequestProcessor.
            // Otherwise it keeps whatever value it had before.
            if (securitySystemInfo.EnableAutoAssociationPermissionsModifier != default(ObjectAccessModifier)) {
                ServerPermissionRequestProcessor.UseAutoAssociationPermission = securitySystemInfo.AssociationPermissionsMode != AssociationPermissionsMode.Manual;
            }
            return result;
        }

        private static SelectCriteriaProcessor CreateSelectCriteriaProcessor(AssociationPermissionsMode associationPermissionsMode) {
            // Any mode other than Manual uses the auto-association processor.
            if (associationPermissionsMode == AssociationPermissionsMode.Manual) {
                return new SelectCriteriaProcessor(associationPermissionsMode);
            } else {
                return new AutoAssociationSelectCriteriaProcessor(associationPermissionsMode);
            }
        }
        protected virtual void OnCustomizeRequestProcessors(IDictionary<Type, IPermissionRequestProcessor> processors, IPermissionDictionary permissionsDictionary) {
            // The arguments wrap the same dictionary instance, so handler changes reach the
            // returned table and every wrapper that looks things up through it.
            CustomizeRequestProcessorsEventArgs args = new CustomizeRequestProcessorsEventArgs(processors, permissionsDictionary);
            if (CustomizeRequestProcessors != null) {
                CustomizeRequestProcessors(this, args);
            }
        }
    }
}
