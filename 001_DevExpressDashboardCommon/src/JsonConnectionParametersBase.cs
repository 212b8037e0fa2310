using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DataAccess.Json;
using DevExpress.Xpo.Helpers;

namespace DevExpress.DashboardCommon {
    /// <summary>
    /// A base class for connection parameters used to create data connections based on JSON data sources.
    /// </summary>
    public abstract class JsonConnectionParametersBase : DataConnectionParametersBase {
        /// <summary>
        /// Initializes a new instance of the <see cref="JsonConnectionParametersBase"/> class. 
        /// </summary>
        protected JsonConnectionParametersBase() {
        }
    }

    /// <summary>
    /// Specifies parameters used to create data connections based on <see cref="JsonSourceBase"/> instances.
    /// </summary>
    public class JsonSourceConnectionParameters : JsonConnectionParametersBase {
        /// <summary>
        /// Gets or sets a JSON source for a dashboard data source based on JSON data.
        /// </summary>
        [DevExpressDashboardCoreLocalizedDescription("JsonSourceConnectionParametersJsonSource")]
        public JsonSourceBase JsonSource { get; set; }
        internal override void Assign(IConnectionPage source) {
            JsonSourceConnectionParameters parameters = source as JsonSourceConnectionParameters;
            if (parameters == null || parameters.JsonSource == null) return;
            JsonSource = parameters.JsonSource.Clone();
        }
        internal override bool HasSensitiveInfo {
            get {
                var uriJSonSource = JsonSource as UriJsonSource;
                if (uriJSonSource == null) return false;
                return uriJSonSource.HasSensitiveInfo();
            }
        }
    }
}
