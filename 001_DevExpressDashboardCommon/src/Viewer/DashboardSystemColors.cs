/*
 * Passes through to SystemColors; each property reads the system value on every access, so callers
 * see current system color settings.
 */
using System.Drawing;
namespace DevExpress.DashboardCommon.Viewer {
	public static class DashboardSystemColors {
		public static Color Control => SystemColors.Control;
		public static Color ControlText => SystemColors.ControlText;
		public static Color ControlDark => SystemColors.ControlDark;
		public static Color Highlight => SystemColors.Highlight;
		public static Color HighlightText => SystemColors.HighlightText;
		public static Color GrayText => SystemColors.GrayText;
		public static Color Window => SystemColors.Window;
		public static Color WindowText => SystemColors.WindowText;
	}
}
