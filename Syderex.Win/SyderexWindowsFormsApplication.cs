using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Office.Win;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.Adapters;
using DevExpress.ExpressApp.Security.ClientServer;
using DevExpress.ExpressApp.Security.Xpo;
using DevExpress.ExpressApp.Security.Xpo.Adapters;
using DevExpress.ExpressApp.Win;
using DevExpress.Persistent.BaseImpl.PermissionPolicy;
using Syderex.Module;

namespace Syderex.Win {
    /// <summary>
    /// The program's desktop application: the Syderex module (with the modules it requires) and
    /// a security strategy whose users and roles are the ones that the module's Updater seeds.
    /// Its object spaces are secured ones over the data file (integrated security); the security
    /// system finds the real objects behind them through the ORM's adapter providers.
    /// </summary>
    public class SyderexWindowsFormsApplication : WinApplication {
        public SyderexWindowsFormsApplication() {
            ApplicationName = "Syderex";
            Modules.Add(new SyderexModule());
            Modules.Add(new SecurityModule());
            Modules.Add(new SecurityXpoModule());
            Modules.Add(new OfficeWindowsFormsModule());
            IsGrantedAdapter.RegisterAdapterProviders(XPOSecurityAdapterHelper.GetXpoCachedRequestSecurityAdapters());
            Security = new SecurityStrategyComplex(typeof(PermissionPolicyUser), typeof(PermissionPolicyRole), new AuthenticationStandard());
            DatabaseUpdateMode = DatabaseUpdateMode.UpdateDatabaseAlways;
            CreateCustomObjectSpaceProvider += (sender, e) => e.ObjectSpaceProvider = new SecuredObjectSpaceProvider((ISelectDataSecurityProvider)Security, e.ConnectionString, null);
        }
    }
}
