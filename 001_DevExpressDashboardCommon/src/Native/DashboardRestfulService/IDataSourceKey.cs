/*
 * A read-only description of a data source request: the dashboard and data source ids, the source
 * XML, a query name, the parameters and the columns.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IDataSourceKey  {
        string DashboardId { get; }
        string DataSourceId { get; }
        XElement DataSourceXml { get; }
        string QueryName { get; }
        IEnumerable<DevExpress.Data.IParameter> Parameters { get; }
        IEnumerable<string> Columns { get; }
    }
}
