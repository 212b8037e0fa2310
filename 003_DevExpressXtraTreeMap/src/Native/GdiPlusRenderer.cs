/*
 * Draws tree-map shapes, text and images onto a GDI+ Graphics set through UpdateContext, which
 * must be called before any drawing method. Most fill and draw methods create a short-lived brush
 * or pen from the colors they are given and dispose it after the call. DrawText and
 * DrawTextWithAngle share two pieces of state: a cached ellipsis StringFormat whose alignment each
 * call overwrites, and the graphicsForItem slot that holds the saved Graphics state.
 * SetSmoothingMode and RestoreSmoothingMode form a stack, so their calls are meant to be nested in
 * pairs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using DevExpress.Utils.Drawing;
using DevExpress.XtraTreeMap.Native;
using DevExpress.Utils;
 
namespace DevExpress.XtraTreeMap.Native {
	public class GdiPlusRenderer : IRenderer {
		const int gdiPlusGenericError = -2147467259;
		const TextRenderingHint defaultTextRenderingHint = TextRenderingHint.SystemDefault;
		Graphics context;
		StringFormat ellipsisStringFormat;
		GraphicsState graphicsForItem;
		Stack<SmoothingMode> smoothingCache = new Stack<SmoothingMode>();
		/// <summary>
		/// Each coordinate is rounded on its own, so width and height are not recomputed from
		/// rounded edges.
		/// </summary>
		static Rectangle RoundRectangle(RectangleF rect) {
			return new Rectangle(MathUtils.StrongRound(rect.X), MathUtils.StrongRound(rect.Y), 
				MathUtils.StrongRound(rect.Width), MathUtils.StrongRound(rect.Height));
		}
		/// <summary>
		/// Created once and reused. Callers change Alignment and LineAlignment on the shared
		/// instance, so a setting from one call stays until another call changes it. NoWrap with
		/// the EllipsisCharacter trimming keeps each label on one line and ends it with "…" when it
		/// does not fit.
		/// </summary>
		StringFormat GetEllipsisStringFormat() {
			if(ellipsisStringFormat == null) {
				ellipsisStringFormat = new StringFormat(StringFormat.GenericDefault);
				ellipsisStringFormat.Trimming = StringTrimming.EllipsisCharacter;
				ellipsisStringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.LineLimit | StringFormatFlags.NoClip;
			}
			return ellipsisStringFormat;
		}
		/// <summary>
		/// Anti-aliased text hinting and smoothing are for the outlined text paths. It changes the
		/// Graphics in place, so callers save the state first and restore it afterwards.
		/// </summary>
		void InitTextImageGraphics(Graphics gr) {
			gr.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
			gr.SmoothingMode = SmoothingMode.AntiAlias;
			gr.InterpolationMode = InterpolationMode.High;
		}
		/// <summary>
		/// Replaces the target for every later call. Antialiasing is switched on only when asked
		/// for; otherwise the Graphics keeps its existing smoothing mode.
		/// </summary>
		public void UpdateContext(Graphics graphics, bool useAntialiasing) {
			context = graphics;
			if((context != null) & useAntialiasing) {
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
			}
		}
		public void Clear(Color color) {
			if(context != null)
				context.Clear(color);
		}
		public void FillRectangle(Rectangle bounds, Brush brush) {
			context.FillRectangle(brush, bounds);
		}
		public void FillRectangle(Rectangle bounds, Color color) {
			using(Brush brush = new SolidBrush(color))
				FillRectangle(bounds, brush);
		}
		public void FillRectangle(Rectangle bounds, HatchStyle hatch, Color color, Color backColor) {
			using(Brush brush = new HatchBrush(hatch, color, backColor))
				context.FillRectangle(brush, bounds);
		}
		public void FillRectangle(Rectangle bounds, HatchStyle hatch, Color color) {
			FillRectangle(bounds, hatch, color, Color.Transparent);
 		}
		public void DrawRectangle(RectangleF bounds, Pen pen) {
			context.DrawRectangle(pen, RoundRectangle(bounds));
		}
		public void DrawRectangle(RectangleF bounds, Color color, float thickness) {
			using(Pen pen = new Pen(color, thickness))
				DrawRectangle(bounds, pen);
		}
		/// <summary>
		/// Width and height are rounded up with Ceiling, so the layout box is never narrower than
		/// requested; for example, a width of 10.2 becomes 11. Tabs expand to TextMeasurer.TabStop,
		/// so the drawn text matches the measured size. After drawing, the hint is set to
		/// SystemDefault, not back to its earlier value.
		/// </summary>
		public void DrawBoundedText(string text, NativeFont font, Color color, RectangleF bounds,
			StringAlignment alignment, StringAlignment lineAlignment, TextRenderingHint textRenderingHint) {
			Rectangle r = new Rectangle(MathUtils.StrongRound(bounds.X), MathUtils.StrongRound(bounds.Y),
				MathUtils.Ceiling(bounds.Width), MathUtils.Ceiling(bounds.Height));
			context.TextRenderingHint = textRenderingHint;
			using(StringFormat stringFormat = new StringFormat()) {
				stringFormat.Trimming = StringTrimming.EllipsisCharacter;
				stringFormat.Alignment = alignment;
				stringFormat.LineAlignment = lineAlignment;
				float[] points = new float[] { TextMeasurer.TabStop };
				stringFormat.SetTabStops(0, points);
				using(Brush brush = new SolidBrush(color)) {
					context.DrawString(text, font.GdiPlusFont, brush, r, stringFormat);
				}
			}
			context.TextRenderingHint = defaultTextRenderingHint;
		}
		/// <summary>
		/// Turns the text into a path and draws it twice, first stroked with the glow color at
		/// strokeSize and then filled with the text color, which gives an outline around each
		/// glyph. Graphics state is saved before the anti-aliasing setup and restored at the end.
		/// </summary>
		public void DrawText(string text, Color textColor, Color glowTextColor, NativeFont nativeFont, RectangleF bounds, 
				StringAlignment alignment, StringAlignment verticalAlignment, float strokeSize) {
			Rectangle r = new Rectangle(MathUtils.StrongRound(bounds.X), MathUtils.StrongRound(bounds.Y), 
				MathUtils.Ceiling(bounds.Width), MathUtils.Ceiling(bounds.Height));
			Font font = nativeFont.GdiPlusFont;
			graphicsForItem = context.Save();
			InitTextImageGraphics(context);
			using(System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath()) {
				// AddString takes an em size in device units, so the point size is scaled by
				// DpiY/72. For example, 9 pt at 96 DPI gives 12 px.
				float drawFontSize = context.DpiY * font.Size / 72.0f;
				StringFormat stringFormat = GetEllipsisStringFormat();
				stringFormat.Alignment = alignment;
				stringFormat.LineAlignment = verticalAlignment;
				path.AddString(text, font.FontFamily, (int)font.Style, drawFontSize, r, stringFormat);
				using(Pen glowPen = new Pen(glowTextColor, strokeSize) { LineJoin = LineJoin.Round }) {
					context.DrawPath(glowPen, path);
				}
				using(SolidBrush textBrush = new SolidBrush(textColor)) {
					context.FillPath(textBrush, path);
				}
			}
			context.Restore(graphicsForItem);
		}
		/// <summary>
		/// Works the same way as DrawText, but the finished path is rotated about the middle of
		/// bounds. Vertical alignment is not set here, so it keeps whatever the shared StringFormat
		/// last held.
		/// </summary>
		public void DrawTextWithAngle(string text, Color textColor, Color glowTextColor, NativeFont nativeFont, RectangleF bounds, 
				StringAlignment alignment, float strokeSize, float angle, Point center) {
			Rectangle rect = new Rectangle(MathUtils.StrongRound(bounds.X), MathUtils.StrongRound(bounds.Y), 
				MathUtils.Ceiling(bounds.Width), MathUtils.Ceiling(bounds.Height));
			Font font = nativeFont.GdiPlusFont;
			Matrix matrix = new Matrix();
			graphicsForItem = context.Save();
			InitTextImageGraphics(context);
			// The angle is folded into 0–360. Angles strictly between 90 and 270 are turned a
			// further 180 degrees, so 120 becomes 300; this keeps the text from being drawn upside
			// down.
			angle = Math.Abs(angle % 360f);
			if(angle > 90 && angle < 270)
				angle += 180;
			using(matrix)
			using(System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath()) {
				matrix.RotateAt(angle, new PointF(bounds.X + .5f * bounds.Width, bounds.Y + .5f * bounds.Height));
				float drawFontSize = context.DpiY * font.Size / 72.0f;
				StringFormat stringFormat = GetEllipsisStringFormat();
				stringFormat.Alignment = alignment;
				path.AddString(text, font.FontFamily, (int)font.Style, drawFontSize, rect, stringFormat);
				path.Transform(matrix);
				using(Pen glowPen = new Pen(glowTextColor, strokeSize) { LineJoin = LineJoin.Round }) {
					context.DrawPath(glowPen, path);
				}
				using(SolidBrush textBrush = new SolidBrush(textColor)) {
					context.FillPath(textBrush, path);
				}
			}
			context.Restore(graphicsForItem);
		}
		public void DrawImage(Image image, Rectangle bounds) {
			if(image != null)
				context.DrawImage(image, bounds);
		}
		public void FillPath(Color color, GraphicsPath path) {
			using(SolidBrush brush = new SolidBrush(color))
				context.FillPath(brush, path);
		}
		public void DrawPath(Pen pen, GraphicsPath path) {
			context.DrawPath(pen, path);
		}
		public void FillPath(GraphicsPath path, HatchStyle hatch, Color backColor, Color color) {
			using(Brush backBrush = new HatchBrush(hatch, color, backColor))
				context.FillPath(backBrush, path);
		}
		public void FillEllipse(Rectangle bounds, Color color) {
			using(SolidBrush brush = new SolidBrush(color))
				context.FillEllipse(brush, bounds);
		}
		/// <summary>
		/// Pushes the current mode before changing it, so each call should be matched by one
		/// RestoreSmoothingMode.
		/// </summary>
		public void SetSmoothingMode(SmoothingMode smoothingMode) {
			smoothingCache.Push(context.SmoothingMode);
			context.SmoothingMode = smoothingMode;			
		}
		/// <summary>
		/// When the stack is empty, the call leaves the mode unchanged.
		/// </summary>
		public void RestoreSmoothingMode() {
			if(smoothingCache.Count > 0)
				context.SmoothingMode = smoothingCache.Pop();
		}
	}
}
