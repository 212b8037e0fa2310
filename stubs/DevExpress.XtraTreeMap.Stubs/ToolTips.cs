// Stand-in for the tooltip controller: shows the text a client control reports for the mouse position in a plain WinForms tooltip.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils {
	public class ToolTipControlInfo {
		public ToolTipControlInfo(object obj, string text) {
			Object = obj;
			Text = text;
		}
		public object Object { get; }
		public string Text { get; }
	}
	public interface IToolTipControlClient {
		bool ShowToolTips { get; }
		ToolTipControlInfo GetObjectInfo(Point point);
	}
	public class ToolTipController : Component {
		static ToolTipController defaultController;
		ToolTip toolTip;
		string shownText;
		public static ToolTipController DefaultController {
			get { return defaultController ?? (defaultController = new ToolTipController()); }
		}
		public void AddClientControl(Control control) {
			control.MouseMove += OnClientMouseMove;
			control.MouseLeave += OnClientMouseLeave;
		}
		public void RemoveClientControl(Control control) {
			control.MouseMove -= OnClientMouseMove;
			control.MouseLeave -= OnClientMouseLeave;
			OnClientMouseLeave(control, EventArgs.Empty);
		}
		void OnClientMouseMove(object sender, MouseEventArgs e) {
			Control control = (Control)sender;
			IToolTipControlClient client = sender as IToolTipControlClient;
			ToolTipControlInfo info = client != null && client.ShowToolTips && control.IsHandleCreated ? client.GetObjectInfo(e.Location) : null;
			string text = info == null ? null : info.Text;
			if(text == shownText)
				return;
			shownText = text;
			if(text == null)
				OnClientMouseLeave(sender, EventArgs.Empty);
			else {
				if(toolTip == null)
					toolTip = new ToolTip();
				// Shown at once beside the pointer in a plain WinForms ToolTip, whereas the
				// library's controller waits an initial delay and draws its own tooltip window.
				toolTip.Show(text, control, e.X + 12, e.Y + 16);
			}
		}
		void OnClientMouseLeave(object sender, EventArgs e) {
			shownText = null;
			if(toolTip != null)
				toolTip.Hide((Control)sender);
		}
		protected override void Dispose(bool disposing) {
			if(disposing && toolTip != null)
				toolTip.Dispose();
			base.Dispose(disposing);
		}
	}
}
