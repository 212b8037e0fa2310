/*
 * A contract for producing one item's pane content from a dashboard passed as an XDocument,
 * together with the dashboard id, the item id and a StateModel.
 */
using DevExpress.Data;
using DevExpress.Data.Helpers;
using DevExpress.DashboardCommon.DataProcessing;
using DevExpress.DashboardCommon.DataProcessing.ExpressionEvaluation;
using System.Xml.Linq;
namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IDataService {
        DashboardPaneContentEx GetItemData(XDocument dashboard, string dashboardId, string itemId, StateModel stateModel);
    }
}
