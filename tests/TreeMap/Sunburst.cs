/*
 * Helpers shared by the TreeMap tests. They build item trees and 200x200 charts with a fixed
 * three-colour palette, and turn polar positions into pixel points. They also export and compare
 * images, write data adapters out as text, and hit-test labels. ClickableSunburst lets tests raise
 * mouse clicks and moves at a given point.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.TreeMap;
using DevExpress.XtraTreeMap;
using Xunit;

namespace Syderex.Tests.TreeMap {
	// A 200x200 chart: centre (100,100), outer radius 97, hole 19.4; with two levels the inner ring is 19.4-58.2, the outer 58.2-97.
	// The usual tree is A(a1=1, a2=3), B=4: A takes the right half, a1 its first 45 degrees, B the left half.
	public class ClickableSunburst : SunburstControl {
		/// <summary>
		/// Calls the protected mouse handlers directly, so tests can click and hover without real
		/// input.
		/// </summary>
		public void ClickAt(Point point) {
			OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0));
		}
		public void HoverAt(Point point) {
			OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, point.X, point.Y, 0));
		}
	}

	static class Sunburst {
		/// <summary>
		/// Colours by palette index 0, 1, 2; the pixel checks compare against these exact colours.
		/// </summary>
		public static readonly Palette RedLimeBlue = new Palette("test", Color.Red, Color.Lime, Color.Blue);

		public static SunburstItem Item(double value, string label, params SunburstItem[] children) {
			SunburstItem item = new SunburstItem(value, label, null);
			foreach(SunburstItem child in children)
				item.Children.Add(child);
			return item;
		}
		public static SunburstItemStorage Storage(params SunburstItem[] items) {
			SunburstItemStorage storage = new SunburstItemStorage();
			foreach(SunburstItem item in items)
				storage.Items.Add(item);
			return storage;
		}
		public static SunburstItemStorage Tree() {
			// A is given value 0, yet the chart reads it as 4, the sum of a1 and a2, as Describe
			// shows.
			return Storage(Item(0, "A", Item(1, "a1"), Item(3, "a2")), Item(4, "B"));
		}
		/// <summary>
		/// The new() constraint lets the same setup build ClickableSunburst. VaryColorInGroup makes
		/// a1 and a2 differ inside A, red and lime.
		/// </summary>
		public static T Chart<T>(ISunburstDataAdapter adapter) where T : SunburstControl, new() {
			T chart = new T { Size = new Size(200, 200), DataAdapter = adapter };
			chart.Colorizer = new SunburstPaletteColorizer { Palette = RedLimeBlue, VaryColorInGroup = true };
			return chart;
		}
		public static SunburstControl Chart(ISunburstDataAdapter adapter) {
			return Chart<SunburstControl>(adapter);
		}
		// The point at this distance from the centre and this angle, clockwise from 12 o'clock.
		public static Point Polar(double radius, double degrees) {
			// Polar(80, 10): sin gives 13.9 and cos 78.8, so the point is (114, 21); Polar(40, 90)
			// is (140, 100).
			double angle = degrees * Math.PI / 180;
			return new Point((int)Math.Round(100 + radius * Math.Sin(angle)), (int)Math.Round(100 - radius * Math.Cos(angle)));
		}
		public static Bitmap Export(SunburstControl chart) {
			// The stream stays open because a Bitmap built from a stream needs it for the bitmap's
			// lifetime; Position is reset because the export leaves it at the end.
			MemoryStream stream = new MemoryStream();
			chart.ExportToImage(stream, ImageFormat.Png);
			stream.Position = 0;
			return new Bitmap(stream);
		}
		public static int[] Pixels(SunburstControl chart) {
			// Row-major order: index i maps to x = i % width and y = i / width, so two renders
			// compare pixel for pixel as arrays.
			using(Bitmap bitmap = Export(chart))
				return Enumerable.Range(0, bitmap.Width * bitmap.Height).Select(i => bitmap.GetPixel(i % bitmap.Width, i / bitmap.Width).ToArgb()).ToArray();
		}
		public static void AssertColor(Color expected, Color actual) {
			// Allows up to 3 per channel, so (253, 2, 0) still passes for red.
			Assert.True(Math.Abs(expected.R - actual.R) <= 3 && Math.Abs(expected.G - actual.G) <= 3 && Math.Abs(expected.B - actual.B) <= 3,
				"expected " + expected + ", got " + actual);
		}
		public static void AssertColor(Color expected, Bitmap bitmap, Point point) {
			AssertColor(expected, bitmap.GetPixel(point.X, point.Y));
		}
		// "label=total(children)" for each item, the total as the chart sees it.
		public static string Describe(IEnumerable<IHierarchicalItem> items) {
			// Recursion yields e.g. 'A=4(a1=1,a2=3),B=4'; the invariant culture keeps decimal
			// points independent of the machine.
			return string.Join(",", items.Select(item => item.Label + "=" + item.Value.ToString(CultureInfo.InvariantCulture)
				+ (item.Children.Count > 0 ? "(" + Describe(item.Children) + ")" : "")));
		}
		public static string Describe(ISunburstDataAdapter adapter) {
			return Describe(adapter.Items);
		}
		public static object HitLabel(SunburstControl chart, Point point) {
			SunburstHitInfo info = chart.CalcHitInfo(point);
			// Null when the point hits no sector, e.g. Polar(80, 270) on the usual tree.
			return info.InSunburstItem ? info.SunburstItem.Label : null;
		}
	}
}
