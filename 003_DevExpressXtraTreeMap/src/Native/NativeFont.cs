/*
 * Wraps a GDI+ Font for the renderer and records whether it has been disposed. Dispose only sets
 * the flag and does not dispose the wrapped Font.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
 
namespace DevExpress.XtraTreeMap.Native {
	public class NativeFont : IDisposable {
		Font gdiPlusFont;
		bool isDisposed;
		public Font GdiPlusFont { get { return gdiPlusFont; } }
		internal bool IsDisposed { get { return isDisposed; } }
		public NativeFont(Font gdiPlusFont) {
			this.gdiPlusFont = gdiPlusFont;
		}
		public virtual void Dispose() {
			isDisposed = true;
		}
		protected internal void SetGdiPlusFont(Font gdiPlusFont) {
			this.gdiPlusFont = gdiPlusFont;
		}
	}
}
