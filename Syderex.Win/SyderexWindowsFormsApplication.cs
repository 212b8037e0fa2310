using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Office.Win;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Win;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using Syderex.Module;

namespace Syderex.Win {
    /// <summary>
    /// The program's desktop application: the Syderex module (with the modules it requires) and
    /// a security strategy whose users and roles are the ones that the module's Updater seeds.
    /// </summary>
    public class SyderexWindowsFormsApplication : WinApplication {
        public SyderexWindowsFormsApplication() {
            ApplicationName = "Syderex";
            Modules.Add(new SyderexModule());
            Modules.Add(new SecurityModule());
            Modules.Add(new OfficeWindowsFormsModule());
            Security = new SecurityStrategyComplex(typeof(PermissionPolicyUser), typeof(PermissionPolicyRole), new AuthenticationStandard());
            DatabaseUpdateMode = DatabaseUpdateMode.UpdateDatabaseAlways;
        }
    }
}
