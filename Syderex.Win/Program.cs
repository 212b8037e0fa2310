using System;
using System.Configuration;
using System.Windows.Forms;
using Syderex.Module.Services;

namespace Syderex.Win {
    public static class Program {
        /// <summary>
        /// Starts the program: the application with its modules and security, the data file from
        /// App.config, the database update, the logon form, then the main window.
        /// </summary>
        [STAThread]
        static void Main() {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            SyderexWindowsFormsApplication winApplication = CreateApplication();
            winApplication.Setup();
            winApplication.Start();
        }

        public static SyderexWindowsFormsApplication CreateApplication() {
            SyderexWindowsFormsApplication winApplication = new SyderexWindowsFormsApplication();
            ConnectionStringSettings connectionString = ConfigurationManager.ConnectionStrings["ConnectionString"];
            if (connectionString != null) {
                winApplication.ConnectionString = connectionString.ConnectionString;
            }
            string host = ConfigurationManager.AppSettings["ScaleServerHost"];
            string port = ConfigurationManager.AppSettings["ScaleServerPort"];
            if (!string.IsNullOrEmpty(host)) Client.Host = host;
            if (!string.IsNullOrEmpty(port)) Client.Port = int.Parse(port);
            return winApplication;
        }
    }
}
