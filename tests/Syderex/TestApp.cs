using System;
using System.IO;
using DevExpress.ExpressApp.Security;
using Syderex.Win;

namespace Syderex.Tests.Syderex {
    // Starts the program's own application on a data file of its own, as Program.Main does, without the windows.
    static class TestApp {
        public static string NewDataFile() {
            return Path.Combine(Path.GetTempPath(), "syderex-test-" + Guid.NewGuid().ToString("N") + ".xml");
        }
        public static SyderexWindowsFormsApplication Start(string dataFile = null, string userName = null) {
            SyderexWindowsFormsApplication application = Program.CreateApplication();
            application.ConnectionString = "XpoProvider=InMemoryDataStore;Data Source=" + (dataFile ?? NewDataFile());
            application.Setup();
            if (userName != null) application.Logon(new AuthenticationStandardLogonParameters { UserName = userName, Password = "" });
            return application;
        }
    }
}
