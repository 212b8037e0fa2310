/*
 * For a dashboard id and a data source id, returns that data source's XML element and a provider
 * for calculated-field expressions.
 */
using System.Xml.Linq;

namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IDataSourceFactory {
        XElement GetDataSourceXml(string dashboardId, string dataSourceId);
        ICalculatedFieldsExpressionsProvider CreateCalculatedFieldsProvider(string dashboardId, string dataSourceId);
    }
}
