/*
 * After the database schema is brought up to date, this seeds security data and a report. It finds
 * or creates the users "User" and "Admin" and the roles "Default" and "Administrators", links each
 * user to its role, then stores an embedded report layout unless a report with that name already
 * exists. Every lookup goes by name, so a rerun reuses existing records instead of making
 * duplicates. CreateEditableReport commits the ObjectSpace itself when it stores a report, which
 * also writes the users and roles made before it; the final CommitChanges saves whatever is still
 * pending.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using System;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Updating;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using DevExpress.Xpo;
using Syderex.Module;
using System.IO;
using DevExpress.XtraReports.UI;
using DevExpress.ExpressApp.ReportsV2;

namespace Syderex.Module.DatabaseUpdate {
    public class Updater : DevExpress.ExpressApp.Updating.ModuleUpdater {
        public Updater(IObjectSpace objectSpace, Version currentDBVersion) :
            base(objectSpace, currentDBVersion) {
        }
        public override void UpdateDatabaseAfterUpdateSchema() {
            base.UpdateDatabaseAfterUpdateSchema();

            PermissionPolicyUser sampleUser = ObjectSpace.FindObject<PermissionPolicyUser>(new BinaryOperator("UserName", "User"));
            if (sampleUser == null) {
                sampleUser = ObjectSpace.CreateObject<PermissionPolicyUser>();
                sampleUser.UserName = "User";
                sampleUser.SetPassword("");
            }

            PermissionPolicyRole defaultRole = CreateDefaultRole();
            sampleUser.Roles.Add(defaultRole);

            PermissionPolicyUser userAdmin = ObjectSpace.FindObject<PermissionPolicyUser>(new BinaryOperator("UserName", "Admin"));
            if (userAdmin == null) {
                userAdmin = ObjectSpace.CreateObject<PermissionPolicyUser>();
                userAdmin.UserName = "Admin";
                userAdmin.SetPassword("");
            }
            PermissionPolicyRole adminRole = ObjectSpace.FindObject<PermissionPolicyRole>(new BinaryOperator("Name", "Administrators"));
            if (adminRole == null) {
                adminRole = ObjectSpace.CreateObject<PermissionPolicyRole>();
                adminRole.Name = "Administrators";
            }
            // This is set on every run, not only on creation, so an existing Administrators role
            // is made administrative again.
            adminRole.IsAdministrative = true;
            userAdmin.Roles.Add(adminRole);

            // Load Sample Report into the report center
            CreateEditableReport("Ticket Report");

            ObjectSpace.CommitChanges();
        }
        private void CreateEditableReport(string reportName) {
            // Underscores become spaces in the stored display name, so "Ticket_Report" would be
            // stored as "Ticket Report"; the resource lookup still uses the unchanged reportName.
            var containerName = reportName.Replace('_', ' ');
            try {
                if (string.IsNullOrEmpty(reportName))
                    return;
                // A report already stored under this display name is left as it is, so a layout
                // edited in the application is not overwritten on later runs.
                var predefinedReportsStorage = ObjectSpace.FindObject<ReportDataV2>(new BinaryOperator("DisplayName", containerName));
                if (predefinedReportsStorage == null) {
                    // The resource name is the assembly name, ".Reports.", the report name and
                    // ".repx"; for an assembly named App and "Ticket Report" it is
                    // "App.Reports.Ticket Report.repx".
                    string reportResourcePath = string.Format("{0}.Reports.{1}.repx", GetType().Assembly.GetName().Name, reportName);
                    // Without the resource no report is stored, so none without a name is added on each run.
                    using (Stream stream = GetType().Assembly.GetManifestResourceStream(reportResourcePath))
                    using (XtraReport report = new XtraReport()) {
                        if (stream != null) {
                            predefinedReportsStorage = ObjectSpace.CreateObject<ReportDataV2>();
                            report.LoadLayout(stream);
                            report.DisplayName = containerName;
                            predefinedReportsStorage.DisplayName = containerName;

                            // SaveReport writes the loaded layout into the ReportDataV2 record
                            // before that record is committed.
                            DevExpress.ExpressApp.ReportsV2.ReportDataProvider.ReportsStorage.SaveReport(predefinedReportsStorage, report);
                            // This commit saves every pending change in the ObjectSpace, including
                            // the users and roles the caller created before this call.
                            ObjectSpace.CommitChanges();
                        }
                    }
                }
            }
            catch {
                // This rolls back every uncommitted change in the ObjectSpace, not just the
                // report, and the update fails with the error rather than going on without them.
                ObjectSpace.Rollback(true);
                throw;
            }
        }

        public override void UpdateDatabaseBeforeUpdateSchema() {
            base.UpdateDatabaseBeforeUpdateSchema();
        }
        /// <summary>
        /// An existing Default role is returned unchanged, so the permissions below are granted
        /// only when the role is first created; editing them does not update a database that
        /// already has the role.
        /// </summary>
        private PermissionPolicyRole CreateDefaultRole() {
            PermissionPolicyRole defaultRole = ObjectSpace.FindObject<PermissionPolicyRole>(new BinaryOperator("Name", "Default"));
            if (defaultRole == null) {
                defaultRole = ObjectSpace.CreateObject<PermissionPolicyRole>();
                defaultRole.Name = "Default";

                // The criterion "[Oid] = CurrentUserId()" limits this permission and the two
                // member permissions below to the logged-on user's own record.
                defaultRole.AddObjectPermission<PermissionPolicyUser>(SecurityOperations.Read, "[Oid] = CurrentUserId()", SecurityPermissionState.Allow);
                defaultRole.AddNavigationPermission(@"Application/NavigationItems/Items/Default/Items/MyDetails", SecurityPermissionState.Allow);
                defaultRole.AddMemberPermission<PermissionPolicyUser>(SecurityOperations.Write, "ChangePasswordOnFirstLogon", "[Oid] = CurrentUserId()", SecurityPermissionState.Allow);
                defaultRole.AddMemberPermission<PermissionPolicyUser>(SecurityOperations.Write, "StoredPassword", "[Oid] = CurrentUserId()", SecurityPermissionState.Allow);
                // Reading roles is denied, while the two ModelDifference types below get read and
                // write access so each user's model customizations can be saved.
                defaultRole.AddTypePermissionsRecursively<PermissionPolicyRole>(SecurityOperations.Read, SecurityPermissionState.Deny);
                defaultRole.AddTypePermissionsRecursively<ModelDifference>(SecurityOperations.ReadWriteAccess, SecurityPermissionState.Allow);
                defaultRole.AddTypePermissionsRecursively<ModelDifferenceAspect>(SecurityOperations.ReadWriteAccess, SecurityPermissionState.Allow);
            }
            return defaultRole;
        }
    }
}
