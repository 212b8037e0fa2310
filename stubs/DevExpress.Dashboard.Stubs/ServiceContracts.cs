// Stand-in for the types named by the dashboard data-service contracts (declarations only: no service is run here).
using System;

namespace DevExpress.DashboardCommon {
	/// <summary>
	/// These event argument classes have no members here. The library's versions expose the data of
	/// their events.
	/// </summary>
	public class CustomizeDataSourceEventArgs : EventArgs { }
	public class CustomizeFieldListEventArgs : EventArgs { }
	public class CustomizeDashboardItemEventArgs : EventArgs { }
	public class CustomPaletteEventArgs : EventArgs { }
	public class CustomExportEventArgs : EventArgs { }
	public class CustomizeExportDocumentEventArgs : EventArgs { }
	public class BeforeExportDocumentEventArgs : EventArgs { }
	public class DashboardTitle { }
	public class DashboardParameterCollection { }
	public class DashboardLayoutGroup { }
	public class DashboardPalette { }
}
namespace DevExpress.DashboardCommon.Native {
	public interface IHolder<T> : IDisposable {
		T Value { get; }
	}
	public class DataSourceKey { }
	public class AcquireDataSourceResult { }
	public class ColorRepository { }
	public class DashboardPaneContentEx { }
	public class StateModel { }
	public interface IDataSourceModelsProvider { }
	public interface IDataSessionProvider { }
	public interface ICalculatedFieldsExpressionsProvider { }
	public interface IServiceDataConnectionParametersProvider { }
	public interface IObjectDataSourceCustomFillService { }
	public interface IDashboardExcelCustomizationService { }
	public interface IDashboardExtractCustomizationService { }
}
namespace DevExpress.DataAccess.Wizard.Services {
	public interface IConnectionStringsService { }
	public interface IDataDirectoryPatchingService { }
	public interface IErrorHandler { }
	public interface IWaitFormActivator { }
}
