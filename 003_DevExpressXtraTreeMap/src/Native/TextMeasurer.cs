/*
 * Measures strings with an off-screen 100×100 bitmap Graphics, so sizes can be computed without a
 * visible control. It uses the same tab stop as the renderer's bounded text.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
 
namespace DevExpress.XtraTreeMap.Native { 
	public class TextMeasurer : IDisposable {
		public const float TabStop = 20f;
		readonly Bitmap bitmap;
		readonly Graphics graphics;
		public TextMeasurer() {
			bitmap = new Bitmap(100, 100);
			graphics = Graphics.FromImage(bitmap);
		}
		~TextMeasurer() {
			Dispose();
		}
		public void Dispose() {
			graphics.Dispose();
			bitmap.Dispose();
		}
		/// <summary>
		/// A layout width of 0 sets no wrapping width. Tabs use TabStop, matching DrawBoundedText.
		/// </summary>
		public SizeF MeasureString(string str, Font font) {
			using(System.Drawing.StringFormat stringFormat = new StringFormat()) {
				float[] points = new float[] { TabStop };
				stringFormat.SetTabStops(0, points);
				return graphics.MeasureString(str, font, 0, stringFormat);
			}
		}
		/// <summary>
		/// A width of int.MaxValue lets the text run on one line unless it contains explicit line
		/// breaks.
		/// </summary>
		public SizeF MeasureString(string str, Font font, StringAlignment alignment, StringAlignment lineAlignment) {
			using(StringFormat stringFormat = new StringFormat()) {
				stringFormat.Alignment = alignment;
				stringFormat.LineAlignment = lineAlignment;
				return graphics.MeasureString(str, font, int.MaxValue, stringFormat);
			}
		}
	}
}
