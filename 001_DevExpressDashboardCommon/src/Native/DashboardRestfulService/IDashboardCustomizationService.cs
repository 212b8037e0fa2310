/*
 * Three void callbacks, each taking one event-args object: customizing a data source on a data
 * request, customizing the field list, and customizing a dashboard item on a data request. Because
 * none returns a value, any effect they have comes through the args objects.
 * IDataServiceConfigurator exposes an instance of this contract, and
 * IDashboardCustomizationProvider accepts one.
 */
using DevExpress.Collections;
using DevExpress.DashboardCommon.ViewModel;
using DevExpress.DashboardCommon.ViewModel.Serialization;
using DevExpress.Data;
using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DataAccess.Excel;
using DevExpress.DataAccess.Sql;

namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IDashboardCustomizationService {
        void CustomizeDataSourceOnDataRequest(CustomizeDataSourceEventArgs args);
        void CustomizeFieldList(CustomizeFieldListEventArgs fieldListEventArgs);
        void CustomizeDashboardItemOnDataRequest(CustomizeDashboardItemEventArgs args);
    }
}
