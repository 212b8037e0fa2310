using System.ComponentModel;
using DevExpress.ExpressApp.Localization;
namespace DevExpress.ExpressApp.Security {
    [DisplayName("Server Data Log Localizer")]
	public class ServerDataLogLocalizer : XafResourceLocalizer<ServerLogMessagesId> {
        /// <summary>
        /// One shared instance, created when the type loads and returned by Active.
        /// </summary>
        private static readonly ServerDataLogLocalizer localizer = new ServerDataLogLocalizer();
        protected override IXafResourceManagerParameters GetXafResourceManagerParameters() {
            // Messages come from the ServerLogMessages resources in this class's own assembly.
            return new XafResourceManagerParameters("ServerLog", "DevExpress.ExpressApp.Security.Resources.ServerLogMessages", string.Empty, GetType().Assembly);
        }
        public static ServerDataLogLocalizer Active {
            get { return localizer; }
        }
    }
}
