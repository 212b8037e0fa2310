/*
 * Wraps the secured WCF data server so that each public override writes to an ILogger. It writes a
 * begin entry with the operation name, makes the base call, then writes an end entry carrying the
 * returned value. The base results are returned unchanged; only log entries are added. An
 * exception raised anywhere inside a method's try block, whether by the base call or by the log
 * helpers, is formatted with Tracing.FormatExceptionReportDefault, logged at Error level and
 * rethrown. WcfXafServiceHost.GetInstanceCore creates this type instead of WcfSecuredServer when
 * LoggerHelper.CheckModeAndRegistryLogger returns true.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Security;
using DevExpress.Xpo.Helpers;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.MiddleTier;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Security.ClientServer {
    public class WcfSecuredServerLogger : WcfSecuredServer {
        /// <summary>
        /// Receives all begin, end and error entries. It is set once in the constructor and cannot
        /// be null afterwards, because the constructor rejects a null logger.
        /// </summary>
        private ILogger logger;

        /// <summary>
        /// Creating the server with no arguments always throws NotSupportedException. Working
        /// instances come from the five-argument constructor below, which
        /// WcfXafServiceHost.GetInstanceCore calls with Logger.Instance.
        /// </summary>
        public WcfSecuredServerLogger() {
            throw new NotSupportedException();
        }
        /// <summary>
        /// The first four arguments go to WcfSecuredServer unchanged; only the logger is kept by
        /// this class.
        /// </summary>
        public WcfSecuredServerLogger(IDataLayer dataLayer, IDataServerSecurity serverSecurity, bool allowICommandChannelDoWithSecurityContext, InstanceContextMode contextMode, ILogger logger)
          : base(dataLayer, serverSecurity, allowICommandChannelDoWithSecurityContext, contextMode) {
            // The base constructor has already run by this point, so a null logger throws only
            // after base construction has finished.
            Guard.ArgumentNotNull(logger, "logger");
            this.logger = logger; 
        }
        /// <summary>
        /// Every public override in this class follows the same steps inside one try block: begin
        /// entry, base call, end entry, return. This one passes a bool result to the end entry.
        /// </summary>
        public override bool CanLoadCollectionObjects() {
            try {
                // If ReportOperationBegin itself throws, the base call is skipped and the
                // exception goes through the catch below like any other failure.
                SecurityLogHelper.ReportOperationBegin(nameof(CanLoadCollectionObjects), logger);
                var result = base.CanLoadCollectionObjects();
                SecurityLogHelper.ReportOperationEnd(nameof(CanLoadCollectionObjects), result, logger);
                return result;
            }
            catch (Exception ex) {
                // The bare throw rethrows the same exception object with its original stack trace,
                // so the caller still sees the failure; the catch only adds an Error entry before
                // that.
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        /// <summary>
        /// The objects to delete and save, the locking option and the security data all go to the
        /// base call unchanged. None of them appear in the begin entry, which holds only the
        /// operation name.
        /// </summary>
        public override SerializableSecurityObjectResult CommitObjects(XPDictionaryStub dictionary, XPObjectStubCollection objectsForDelete, XPObjectStubCollection objectsForSave, LockingOption lockingOption, IEnumerable<MiddleTierSecurityObject> securityObjectsData) {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(CommitObjects), logger);
                var result = base.CommitObjects(dictionary, objectsForDelete, objectsForSave, lockingOption, securityObjectsData);
                SecurityLogHelper.ReportOperationEnd(nameof(CommitObjects), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        public override void CreateObjectType(string assemblyName, string typeName) {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(CreateObjectType), logger);
                base.CreateObjectType(assemblyName, typeName);
                // Void operations pass null as the result, so their end entries carry no value;
                // Logoff and Logon do the same.
                SecurityLogHelper.ReportOperationEnd(nameof(CreateObjectType), null, logger);
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        public override object Do(string command, object args) {
            try {
                // Do is the only operation whose begin entry includes an argument. The command
                // string is logged under the name "command", while args is not written.
                SecurityLogHelper.ReportOperationBegin(nameof(Do), logger, new Arg("command", command));
                var result = base.Do(command, args);
                SecurityLogHelper.ReportOperationEnd(nameof(Do), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        /// <summary>
        /// The dictionary and key queries go only to the base call. The result object is handed to
        /// ReportOperationEnd as returned.
        /// </summary>
        public override SerializableSecurityObjectResult GetObjectsByKey(XPDictionaryStub dictionary, GetObjectStubsByKeyQuery[] queries) {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(GetObjectsByKey), logger);
                var result = base.GetObjectsByKey(dictionary, queries);
                SecurityLogHelper.ReportOperationEnd(nameof(GetObjectsByKey), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        /// <summary>
        /// This takes no arguments, so the begin entry holds only the name; GetParentObjectsToSave
        /// below works the same way.
        /// </summary>
        public override SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToDelete() {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(GetParentObjectsToDelete), logger);
                var result = base.GetParentObjectsToDelete();
                SecurityLogHelper.ReportOperationEnd(nameof(GetParentObjectsToDelete), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        public override SerializableObjectLayerResult<XPObjectStubCollection> GetParentObjectsToSave() {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(GetParentObjectsToSave), logger);
                var result = base.GetParentObjectsToSave();
                SecurityLogHelper.ReportOperationEnd(nameof(GetParentObjectsToSave), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        /// <summary>
        /// The string array from the base call is passed to ReportOperationEnd and then returned to
        /// the caller.
        /// </summary>
        public override string[] GetParentTouchedClassInfos() {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(GetParentTouchedClassInfos), logger);
                var result = base.GetParentTouchedClassInfos();
                SecurityLogHelper.ReportOperationEnd(nameof(GetParentTouchedClassInfos), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        public override IEnumerable<IEnumerable<IOperationPermission>> GetSecurityPermissions() {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(GetSecurityPermissions), logger);
                var result = base.GetSecurityPermissions();
                SecurityLogHelper.ReportOperationEnd(nameof(GetSecurityPermissions), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        /// <summary>
        /// Like the other getters, this only brackets the base call with begin and end entries and
        /// adds no work of its own.
        /// </summary>
        public override SecurityStrategyServerInfo GetSecurityStrategyInfo() {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(GetSecurityStrategyInfo), logger);
                var result = base.GetSecurityStrategyInfo();
                SecurityLogHelper.ReportOperationEnd(nameof(GetSecurityStrategyInfo), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        /// <summary>
        /// The returned id is passed to ReportOperationEnd together with the operation name before
        /// it is returned.
        /// </summary>
        public override object GetUserId() {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(GetUserId), logger);
                var result = base.GetUserId();
                SecurityLogHelper.ReportOperationEnd(nameof(GetUserId), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        public override string GetUserName() {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(GetUserName), logger);
                var result = base.GetUserName();
                SecurityLogHelper.ReportOperationEnd(nameof(GetUserName), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        /// <summary>
        /// Both IsGranted overloads log under the same name. The log entries alone therefore do not
        /// show whether a list of requests or a single request was checked.
        /// </summary>
        public override IList<bool> IsGranted(IList<IPermissionRequest> permissionRequests) {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(IsGranted), logger);
                var result = base.IsGranted(permissionRequests);
                SecurityLogHelper.ReportOperationEnd(nameof(IsGranted), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        public override bool IsGranted(IPermissionRequest permissionRequest) {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(IsGranted), logger);
                var result = base.IsGranted(permissionRequest);
                SecurityLogHelper.ReportOperationEnd(nameof(IsGranted), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        /// <summary>
        /// The dictionary and object stub are not logged; only the bool answer reaches the end
        /// entry. IsParentObjectToSave below works the same way.
        /// </summary>
        public override bool IsParentObjectToDelete(XPDictionaryStub dictionary, XPObjectStub theObject) {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(IsParentObjectToDelete), logger);
                var result = base.IsParentObjectToDelete(dictionary, theObject);
                SecurityLogHelper.ReportOperationEnd(nameof(IsParentObjectToDelete), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        public override bool IsParentObjectToSave(XPDictionaryStub dictionary, XPObjectStub theObject) {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(IsParentObjectToSave), logger);
                var result = base.IsParentObjectToSave(dictionary, theObject);
                SecurityLogHelper.ReportOperationEnd(nameof(IsParentObjectToSave), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        /// <summary>
        /// Neither refPropertyName nor ownerObject appears in the log, so entries for different
        /// collections look the same apart from their results.
        /// </summary>
        public override SerializableSecurityObjectResult LoadCollectionObjects(XPDictionaryStub dictionary, string refPropertyName, XPObjectStub ownerObject) {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(LoadCollectionObjects), logger);
                var result = base.LoadCollectionObjects(dictionary, refPropertyName, ownerObject);
                SecurityLogHelper.ReportOperationEnd(nameof(LoadCollectionObjects), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        /// <summary>
        /// This overload and the one below both log as LoadDelayedProperties. The first takes one
        /// object with several property names, the second several objects with one property name.
        /// </summary>
        public override SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStub theObject, string[] props) {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(LoadDelayedProperties), logger);
                var result = base.LoadDelayedProperties(dictionary, theObject, props);
                SecurityLogHelper.ReportOperationEnd(nameof(LoadDelayedProperties), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        public override SerializableObjectLayerResult<object[]> LoadDelayedProperties(XPDictionaryStub dictionary, XPObjectStubCollection objects, string property) {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(LoadDelayedProperties), logger);
                var result = base.LoadDelayedProperties(dictionary, objects, property);
                SecurityLogHelper.ReportOperationEnd(nameof(LoadDelayedProperties), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        public override SerializableSecurityObjectResult LoadObjects(XPDictionaryStub dictionary, ObjectStubsQuery[] queries) {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(LoadObjects), logger);
                var result = base.LoadObjects(dictionary, queries);
                SecurityLogHelper.ReportOperationEnd(nameof(LoadObjects), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        /// <summary>
        /// Logoff and Logon below are void overrides that follow the same pattern and pass null as
        /// the end result.
        /// </summary>
        public override void Logoff() {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(Logoff), logger);
                base.Logoff();
                SecurityLogHelper.ReportOperationEnd(nameof(Logoff), null, logger);
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        public override void Logon() {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(Logon), logger);
                base.Logon();
                SecurityLogHelper.ReportOperationEnd(nameof(Logon), null, logger);
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        /// <summary>
        /// The PurgeResult from the base call is passed to the end entry and then returned.
        /// </summary>
        public override PurgeResult Purge() {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(Purge), logger);
                var result = base.Purge();
                SecurityLogHelper.ReportOperationEnd(nameof(Purge), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        /// <summary>
        /// None of the query, property, grouping or criteria arguments reach the log; only the
        /// object[][] result is handed to the end entry.
        /// </summary>
        public override object[][] SelectData(XPDictionaryStub dictionary, ObjectStubsQuery query, CriteriaOperatorCollection properties, CriteriaOperatorCollection groupProperties, CriteriaOperator groupCriteria) {
            try {
                SecurityLogHelper.ReportOperationBegin(nameof(SelectData), logger);
                var result = base.SelectData(dictionary, query, properties, groupProperties, groupCriteria);
                SecurityLogHelper.ReportOperationEnd(nameof(SelectData), result, logger);
                return result;
            }
            catch (Exception ex) {
                logger.Log(Tracing.FormatExceptionReportDefault(ex), LogLevel.Error);
                throw;
            }
        }
        /// <summary>
        /// This method does not use the begin/end pattern and has no catch. An exception from
        /// base.Authenticate propagates without an Error entry from this class, and no user name is
        /// logged in that case.
        /// </summary>
        protected override void Authenticate() {
            base.Authenticate();
            // SecuritySystem.CurrentUserName is read only after base.Authenticate has returned.
            logger.Log("UserName: " + SecuritySystem.CurrentUserName, LogLevel.Info, 600);
        }
    }
}
