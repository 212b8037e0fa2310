/*
 * Inherits the fill-service and data-source-key providers. It adds getters for a refresh-timeout
 * configurator, connection string and data directory services, Excel and extract customization, an
 * error handler and a wait-form activator. IDataServer.AcquireDataSource takes an
 * IFillDataSourceEventsProvider and an IDataSourceLifeCycleConfigurator as separate arguments, and
 * one instance of this interface can supply both.
 */
using DevExpress.Data.Utils;
using DevExpress.DataAccess.Wizard.Services;

namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IDataEventsProvider : IFillDataSourceEventsProvider, IDataSourceKeyEventsProvider {
        IDataSourceLifeCycleConfigurator LifeCycleConfigurator { get; }
        IConnectionStringsService AppConfigPatcherService { get; }
        IDataDirectoryPatchingService DataDirectoryPatchingService { get; }
        IDashboardExcelCustomizationService ExcelCustomizationService { get; }
        IDashboardExtractCustomizationService ExtractCustomizationService { get; }
        IErrorHandler ErrorHandler { get; }
        IWaitFormActivator WaitFormActivator { get; }
    }
}
