// Stand-in for the look-and-feel settings: a style and a skin name, and an event when either changes (no skins are drawn).
using System;
using System.Windows.Forms;

namespace DevExpress.LookAndFeel {
	public enum LookAndFeelStyle { Flat, Skin }
	public interface ISupportLookAndFeel {
		bool IgnoreChildren { get; }
		UserLookAndFeel LookAndFeel { get; }
	}
	public class UserLookAndFeel : IDisposable {
		LookAndFeelStyle style = LookAndFeelStyle.Skin;
		string skinName = "Default";
		public event EventHandler StyleChanged;
		public LookAndFeelStyle Style {
			get { return style; }
			set {
				style = value;
				RaiseStyleChanged();
			}
		}
		public string ActiveSkinName { get { return skinName; } }
		public void SetSkinStyle(string skinName) {
			style = LookAndFeelStyle.Skin;
			this.skinName = skinName;
			RaiseStyleChanged();
		}
		void RaiseStyleChanged() {
			if(StyleChanged != null)
				StyleChanged(this, EventArgs.Empty);
		}
		public virtual void Dispose() {
			StyleChanged = null;
		}
	}
}

namespace DevExpress.LookAndFeel.Helpers {
	/// <summary>
	/// Unlike the library's, this one never follows the application's default look and feel; it
	/// keeps only its own settings.
	/// </summary>
	public class ControlUserLookAndFeel : UserLookAndFeel {
		public ControlUserLookAndFeel(Control owner) {
			Owner = owner;
		}
		public Control Owner { get; }
	}
}
