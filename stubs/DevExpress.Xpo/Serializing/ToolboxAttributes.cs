// Stand-in for the toolbox attributes that mark components for the designer's toolbox (no designer reads them here).
using System;

namespace DevExpress.Utils {
	[AttributeUsage(AttributeTargets.Class)]
	public class DXToolboxItemAttribute : Attribute {
		public DXToolboxItemAttribute(bool toolboxItem) {
			ToolboxItem = toolboxItem;
		}
		public bool ToolboxItem { get; }
	}
	[AttributeUsage(AttributeTargets.Class)]
	public class ToolboxTabNameAttribute : Attribute {
		public ToolboxTabNameAttribute(string tabName) {
			TabName = tabName;
		}
		public string TabName { get; }
	}
}
