// Stand-in for the framework's optional modules: plain modules the application's module lists as required.
using System;

namespace DevExpress.ExpressApp.Objects { public sealed class BusinessClassLibraryCustomizationModule : ModuleBase { } }
namespace DevExpress.ExpressApp.Chart { public sealed class ChartModule : ModuleBase { } }
namespace DevExpress.ExpressApp.CloneObject { public sealed class CloneObjectModule : ModuleBase { } }
namespace DevExpress.ExpressApp.ConditionalAppearance { public sealed class ConditionalAppearanceModule : ModuleBase { } }
namespace DevExpress.ExpressApp.Dashboards { public sealed class DashboardsModule : ModuleBase { } }
namespace DevExpress.ExpressApp.Office {
	// Its mail-merge data class, navigation group and captions are in OfficeModule.cs.
	public sealed partial class OfficeModule : ModuleBase { }
}
namespace DevExpress.ExpressApp.PivotChart { public class PivotChartModuleBase : ModuleBase { } }
namespace DevExpress.ExpressApp.PivotGrid { public sealed class PivotGridModule : ModuleBase { } }
namespace DevExpress.ExpressApp.TreeListEditors { public class TreeListEditorsModuleBase : ModuleBase { } }
namespace DevExpress.ExpressApp.Validation { public sealed class ValidationModule : ModuleBase { } }
namespace DevExpress.ExpressApp.ViewVariantsModule { public sealed class ViewVariantsModule : ModuleBase { } }
