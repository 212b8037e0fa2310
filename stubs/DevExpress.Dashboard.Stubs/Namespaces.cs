// Stand-in for namespaces of the dashboard and data libraries that folder 001 imports without naming a type from them.
namespace DevExpress.Collections { static class NamespaceMarker { } }
namespace DevExpress.DashboardCommon.ViewModel.Serialization { static class NamespaceMarker { } }
namespace DevExpress.DashboardCommon.DataProcessing.ExpressionEvaluation { static class NamespaceMarker { } }
namespace DevExpress.DataAccess.Native.DataProcessingMode.DataProcessors { static class NamespaceMarker { } }
namespace DevExpress.PivotGrid.ServerMode.Queryable { static class NamespaceMarker { } }
