using System.ComponentModel;
using DevExpress.Data;
using DevExpress.DataAccess.ConnectionParameters;
namespace DevExpress.DashboardCommon {
	public class XpoDataSourceConnectionParameters : CustomStringConnectionParameters {
		/// <summary>
		/// Gets or sets the name of the connection string from the client application's configuration file.
		/// </summary>
		/// <value>The connection string name.</value>
		[DevExpressDashboardCoreLocalizedDescription("XpoDataSourceConnectionParametersConnectionStringName")]
		[Localizable(false)]
		public string ConnectionStringName { get; set; }
		public XpoDataSourceConnectionParameters() {
		}
		internal XpoDataSourceConnectionParameters(DashboardXpoDataSource dataSource)
			: base(dataSource.ConnectionString) {
			ConnectionStringName = dataSource.ConnectionStringName;
		}
	}
}
