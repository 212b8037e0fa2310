/*
 * Exercises the XtraTreeMap sunburst control and its parts job by job. It covers painting, flat
 * and hierarchical data adapters, hand-built storage, and the sunburst and tree-map colorizers. It
 * also covers the centre label, hit testing with tooltips, hover and selection, and image,
 * document and print output. The rest is layout save and load, skins and the licence check, and
 * the low-level renderer and text measurer. Most tests build charts with the Sunburst helpers and
 * check pixels at polar points of the usual A/B tree. The TreeMap collection attribute keeps xUnit
 * from running these tests in parallel with others in that collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.TreeMap;
using DevExpress.Utils;
using DevExpress.Utils.About;
using DevExpress.XtraTreeMap;
using DevExpress.XtraTreeMap.Native;
using Xunit;
using static Syderex.Tests.TreeMap.Sunburst;

namespace Syderex.Tests.TreeMap {
	/// <summary>
	/// Plain classes used as a nested data source; a continent's Countries list holds its children.
	/// </summary>
	public class Continent {
		public string Name { get; set; }
		public List<Country> Countries { get; set; }
	}
	public class Country {
		public string Name { get; set; }
		public double Population { get; set; }
	}

	[Collection("TreeMap")]
	public class SunburstJobTests {
		/// <summary>
		/// Checks one pixel per sector of the usual tree, and the hole by the centre label's
		/// background. Clearing the label pattern must change the picture, which shows labels were
		/// drawn.
		/// </summary>
		[Fact]
		public void Job01_PaintsRingsSectorsLabelsAndHole() {
			using(SunburstControl chart = Chart(Tree()))
			using(Bitmap bitmap = new Bitmap(200, 200)) {
				chart.DrawToBitmap(bitmap, new Rectangle(0, 0, 200, 200));
				AssertColor(Color.Red, bitmap, Polar(40, 30));    // A, inner ring
				AssertColor(Color.Lime, bitmap, Polar(40, 200));  // B, inner ring
				AssertColor(Color.Red, bitmap, Polar(80, 10));    // a1, outer ring
				AssertColor(Color.Lime, bitmap, Polar(80, 160));  // a2
				AssertColor(Color.White, bitmap, Polar(80, 270)); // nothing outside B
				AssertColor(chart.CenterLabel.BackgroundColor, bitmap, Polar(15, 270));
				int[] withLabels = Pixels(chart);
				chart.Label.TextPattern = "";
				Assert.NotEqual(withLabels, Pixels(chart));
			}
		}

		/// <summary>
		/// Each row becomes a leaf labelled by Product, and Region then Country nest the leaves.
		/// Group totals sum their leaves: Europe is 2+3+5 = 10. Adding a table row updates the
		/// items and raises DataAdapterChanged, so Asia grows from 4 to 10.
		/// </summary>
		[Fact]
		public void Job02_FlatRowsBecomeGroupsAndFollowTheirList() {
			DataSet data = new DataSet();
			DataTable sales = data.Tables.Add("Sales");
			sales.Columns.Add("Region");
			sales.Columns.Add("Country");
			sales.Columns.Add("Product");
			sales.Columns.Add("Amount", typeof(double));
			sales.Rows.Add("Europe", "France", "Tea", 2);
			sales.Rows.Add("Europe", "France", "Coffee", 3);
			sales.Rows.Add("Europe", "Spain", "Tea", 5);
			sales.Rows.Add("Asia", "Japan", "Tea", 4);
			SunburstFlatDataAdapter adapter = new SunburstFlatDataAdapter { DataSource = data, DataMember = "Sales", ValueDataMember = "Amount", LabelDataMember = "Product" };
			adapter.GroupDataMembers.Add("Region");
			adapter.GroupDataMembers.Add("Country");
			Assert.Equal("Europe=10(France=5(Tea=2,Coffee=3),Spain=5(Tea=5)),Asia=4(Japan=4(Tea=4))", Describe(adapter));
			// The group members also serialize as one semicolon-separated string, in the order
			// they were added.
			Assert.Equal("Region;Country", adapter.GroupDataMembersSerializable);
			int changes = 0;
			adapter.DataAdapterChanged += (s, e) => changes++;
			sales.Rows.Add("Asia", "Japan", "Coffee", 6);
			Assert.Equal("Europe=10(France=5(Tea=2,Coffee=3),Spain=5(Tea=5)),Asia=10(Japan=10(Tea=4,Coffee=6))", Describe(adapter));
			Assert.True(changes > 0);
		}

		/// <summary>
		/// Mappings choose the label, value and children members per type, one matched by Type and
		/// one by TypeName. Continents get no value member and read as their countries' sum, 2+3 =
		/// 5. Each item keeps its source object in Tag, checked here for Japan.
		/// </summary>
		[Fact]
		public void Job03_NestedObjectsBecomeItemsThroughMappings() {
			SunburstHierarchicalDataAdapter adapter = new SunburstHierarchicalDataAdapter();
			adapter.Mappings.Add(new SunburstHierarchicalDataMapping { Type = typeof(Continent), LabelDataMember = "Name", ChildrenDataMember = "Countries" });
			adapter.Mappings.Add(new SunburstHierarchicalDataMapping { TypeName = "Country", LabelDataMember = "Name", ValueDataMember = "Population" });
			Country japan = new Country { Name = "Japan", Population = 4 };
			adapter.DataSource = new List<Continent> {
				new Continent { Name = "Europe", Countries = new List<Country> { new Country { Name = "France", Population = 2 }, new Country { Name = "Spain", Population = 3 } } },
				new Continent { Name = "Asia", Countries = new List<Country> { japan } } };
			Assert.Equal("Europe=5(France=2,Spain=3),Asia=4(Japan=4)", Describe(adapter));
			Assert.Same(japan, ((SunburstItem)((ISunburstDataAdapter)adapter).Items.Last().Children[0]).Tag);
		}

		/// <summary>
		/// Edits to storage items after binding reach the chart. Raising a1 to 5 makes A 8. Adding
		/// b1 under B fills the outer ring at 270 degrees, and C, a new root, is hit in the inner
		/// ring there.
		/// </summary>
		[Fact]
		public void Job04_ItemsByHandAreShownAndFollowedAfterBinding() {
			SunburstItemStorage storage = Tree();
			int changes = 0;
			storage.DataAdapterChanged += (s, e) => changes++;
			using(SunburstControl chart = Chart(storage)) {
				Assert.Equal("a1", HitLabel(chart, Polar(80, 10)));
				Assert.Null(HitLabel(chart, Polar(80, 270)));
				storage.Items[0].Children[0].Value = 5;
				Assert.Equal("A=8(a1=5,a2=3),B=4", Describe(storage));
				storage.Items[1].Children.Add(new SunburstItem(4, "b1", null));
				Assert.Equal("b1", HitLabel(chart, Polar(80, 270)));
				storage.Items.Add(new SunburstItem(8, "C", null));
				Assert.Equal("C", HitLabel(chart, Polar(40, 270)));
				Assert.True(changes > 0);
			}
		}

		/// <summary>
		/// Without VaryColorInGroup the palette gives Lime both for level 0 item 1 and for level 1
		/// item 0; with it, level 1 item 0 takes Red. The gradient colorizer keeps the inner ring's
		/// palette colours and lightens a1 to (255,128,128), red halfway to white.
		/// </summary>
		[Fact]
		public void Job05_SectorsColouredByPaletteOrGradient() {
			ISunburstColorizer palette = new SunburstPaletteColorizer { Palette = RedLimeBlue };
			Assert.Equal(Color.Lime, palette.GetItemColor(null, new SunburstItemGroupInfo { GroupLevel = 0, ItemIndex = 1 }));
			Assert.Equal(Color.Lime, palette.GetItemColor(null, new SunburstItemGroupInfo { GroupLevel = 1, ItemIndex = 0 }));
			((SunburstPaletteColorizer)palette).VaryColorInGroup = true;
			Assert.Equal(Color.Red, palette.GetItemColor(null, new SunburstItemGroupInfo { GroupLevel = 1, ItemIndex = 0 }));
			using(SunburstControl chart = Chart(Tree())) {
				chart.Colorizer = new SunburstGradientColorizer { Palette = RedLimeBlue, GradientColor = Color.White, Min = 0.5, Max = 1 };
				using(Bitmap bitmap = Export(chart)) {
					AssertColor(Color.Red, bitmap, Polar(40, 30));
					AssertColor(Color.FromArgb(255, 128, 128), bitmap, Polar(80, 10));
					AssertColor(Color.Lime, bitmap, Polar(40, 200));
				}
			}
		}

		/// <summary>
		/// With group index 2 and item index 0 the palette gives Blue, its third colour, or Red,
		/// its first, once ColorizeGroups is on. The white-to-black gradient gives mid grey for 5
		/// on 0..10. The group gradient keeps Blue for the first of three items and takes the last
		/// halfway to white, (128,128,255).
		/// </summary>
		[Fact]
		public void Job06_TreeMapColorizersGiveAColourPerItemAndGroup() {
			TreeMapItem leaf = new TreeMapItem(5, "x", null, null);
			TreeMapItem group = new TreeMapItem(0, "g", null, null);
			group.Children.Add(leaf);
			TreeMapItemGroupInfo info = new TreeMapItemGroupInfo { GroupIndex = 2, ItemIndex = 0, ItemCount = 3, MinValue = 0, MaxValue = 10 };
			TreeMapPaletteColorizer palette = new TreeMapPaletteColorizer { Palette = RedLimeBlue };
			Assert.Equal(Color.Blue, ((ITreeMapColorizer)palette).GetItemColor(leaf, info));
			palette.ColorizeGroups = true;
			Assert.Equal(Color.Red, ((ITreeMapColorizer)palette).GetItemColor(leaf, info));
			ITreeMapColorizer gradient = new TreeMapGradientColorizer { StartColor = Color.White, EndColor = Color.Black };
			AssertColor(Color.FromArgb(128, 128, 128), gradient.GetItemColor(leaf, info));
			ITreeMapColorizer groupGradient = new TreeMapGroupGradientColorizer { Palette = RedLimeBlue, GradientColor = Color.White, Min = 0.5, Max = 1 };
			Assert.Equal(Color.Blue.ToArgb(), groupGradient.GetItemColor(leaf, info).ToArgb());
			AssertColor(Color.FromArgb(128, 128, 255), groupGradient.GetItemColor(leaf, new TreeMapItemGroupInfo { GroupIndex = 2, ItemIndex = 2, ItemCount = 3 }));
			TreeMapRangeColorizer range = new TreeMapRangeColorizer { Palette = RedLimeBlue, RangeStopsSerializable = "0;4;10", GroupColor = Color.Gray };
			Func<double, Color> colorOf = value => ((ITreeMapColorizer)range).GetItemColor(new TreeMapItem(value, null, null, null), info);
			Assert.Equal(new[] { 0.0, 4, 10 }, range.RangeStops);
			// Stops 0;4;10 make two ranges: 0 and 2 fall in the first (Red), 4 and 10 in the
			// second (Lime), so each stop opens its range and the last stop is included. 11 and -1
			// lie outside and give Color.Empty.
			Assert.Equal(new[] { Color.Red, Color.Red, Color.Lime, Color.Lime, Color.Empty, Color.Empty }, new[] { 0, 2, 4, 10, 11, -1 }.Select(v => colorOf(v)));
			// An item with children is coloured with GroupColor rather than by value.
			Assert.Equal(Color.Gray, ((ITreeMapColorizer)range).GetItemColor(group, info));
		}

		/// <summary>
		/// Compares renders instead of reading text. '{TV}' draws the same pixels as '8', the
		/// tree's total, and different ones from '9'. While A is hovered, '{L} {V}' matches 'A 4'.
		/// </summary>
		[Fact]
		public void Job07_CentreLabelTextPatternColoursAndVisibility() {
			using(ClickableSunburst chart = Chart<ClickableSunburst>(Tree())) {
				chart.CenterLabel.TextPattern = "{TV}";
				int[] total = Pixels(chart);
				chart.CenterLabel.TextPattern = "8";
				Assert.Equal(total, Pixels(chart));
				chart.CenterLabel.TextPattern = "9";
				Assert.NotEqual(total, Pixels(chart));
				chart.HoverAt(Polar(40, 30));
				chart.CenterLabel.TextPattern = "{L} {V}";
				int[] hovered = Pixels(chart);
				chart.CenterLabel.TextPattern = "A 4";
				Assert.Equal(hovered, Pixels(chart));
				chart.CenterLabel.BackgroundColor = Color.Yellow;
				chart.CenterLabel.ForegroundColor = Color.Blue;
				using(Bitmap bitmap = Export(chart)) {
					AssertColor(Color.Yellow, bitmap, Polar(15, 270));
					// Searches a 30x16 box round the centre, x 85..114 and y 92..107, for at least
					// one strongly blue pixel of the text.
					Assert.Contains(Enumerable.Range(85, 30).SelectMany(x => Enumerable.Range(92, 16).Select(y => bitmap.GetPixel(x, y))), c => c.B > 200 && c.R < 60 && c.G < 60);
				}
				// With the label hidden, the hole shows plain white background.
				chart.CenterLabel.Visible = false;
				using(Bitmap bitmap = Export(chart))
					AssertColor(Color.White, bitmap, Polar(15, 270));
			}
		}

		/// <summary>
		/// Hit testing maps points to items and the centre to the label, and GetItemPath lists the
		/// root first. The default tooltip shows 'A: 4'; with the custom pattern a2 reads 'a2 3 of
		/// 8'. Once tooltips are off, no info is returned.
		/// </summary>
		[Fact]
		public void Job08_HitTestingTooltipsHighlightAndSelection() {
			SunburstItemStorage storage = Tree();
			using(ClickableSunburst chart = Chart<ClickableSunburst>(storage)) {
				chart.CreateControl();
				SunburstItem a = storage.Items[0], a1 = a.Children[0], b = storage.Items[1];
				Assert.Same(a1, chart.CalcHitInfo(Polar(80, 10)).SunburstItem);
				Assert.True(chart.CalcHitInfo(new Point(100, 100)).InCenterLabel);
				Assert.Equal(new ISunburstItem[] { a, a1 }, chart.GetItemPath(a1));
				Assert.Equal("A: 4", ((IToolTipControlClient)chart).GetObjectInfo(Polar(40, 30)).Text);
				chart.ToolTipTextPattern = "{L} {V:F0} of {TV}";
				Assert.Equal("a2 3 of 8", ((IToolTipControlClient)chart).GetObjectInfo(Polar(80, 160)).Text);
				chart.ShowToolTips = false;
				Assert.Null(((IToolTipControlClient)chart).GetObjectInfo(Polar(40, 30)));

				// Hovering a1 keeps it red while other sectors fade: B's lime becomes
				// (127,255,127), halfway to white.
				chart.HoverAt(Polar(80, 10));
				using(Bitmap bitmap = new Bitmap(200, 200)) {
					chart.DrawToBitmap(bitmap, new Rectangle(0, 0, 200, 200));
					AssertColor(Color.Red, bitmap, Polar(80, 10));
					AssertColor(Color.FromArgb(127, 255, 127), bitmap, Polar(40, 200));
				}

				// Records each SelectionChanged list. In the default mode a click raises nothing.
				// In Single mode clicks on A, B and the centre give [A], [B], [] (counts 1, 1, 0).
				// In Multiple mode A, B and A again give [A], [A,B], [B] (1, 2, 1), so a second
				// click removes a selected item.
				List<IList> raised = new List<IList>();
				chart.SelectionChanged += (s, e) => raised.Add(e.SelectedItems);
				chart.ClickAt(Polar(40, 30));
				Assert.Equal(0, raised.Count);
				chart.SelectionMode = ElementSelectionMode.Single;
				chart.ClickAt(Polar(40, 30));
				chart.ClickAt(Polar(40, 200));
				Assert.Equal(new object[] { b }, chart.SelectedItems.Cast<object>());
				chart.ClickAt(new Point(100, 100));
				Assert.Empty(chart.SelectedItems);
				chart.SelectionMode = ElementSelectionMode.Multiple;
				chart.ClickAt(Polar(40, 30));
				chart.ClickAt(Polar(40, 200));
				chart.ClickAt(Polar(40, 30));
				Assert.Equal(new object[] { b }, chart.SelectedItems.Cast<object>());
				Assert.Equal(new[] { 1, 1, 0, 1, 2, 1 }, raised.Select(list => list.Count));
			}
		}

		/// <summary>
		/// Exports the same 240x160 chart as PNG, PDF, RTF, MHT, XLS and XLSX, and pulls the
		/// embedded picture out of each format for AssertChartPicture. One temp file serves for PNG
		/// and PDF and is deleted at the end.
		/// </summary>
		[Fact]
		public void Job09_ExportsTheChartAsImageAndAsDocuments() {
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
			try {
				using(SunburstControl chart = Chart(Tree())) {
					chart.Size = new Size(240, 160);
					chart.ExportToImage(path, ImageFormat.Png);
					using(Image image = Image.FromFile(path)) {
						Assert.Equal(ImageFormat.Png, image.RawFormat);
						Assert.Equal(new Size(240, 160), image.Size);
					}
					chart.ExportToPdf(path);
					string pdf = Latin1.GetString(File.ReadAllBytes(path));
					Assert.StartsWith("%PDF-1.4", pdf);
					Assert.EndsWith("%%EOF\n", pdf);
					// The PDF's image stream is cut out as text, then turned back into bytes
					// through the same encoding.
					AssertChartPicture(Latin1.GetBytes(Regex.Match(pdf, "/Subtype /Image .*?stream\n(.*)\nendstream", RegexOptions.Singleline).Groups[1].Value));
					string rtf = Latin1.GetString(Exported(chart.ExportToRtf));
					Assert.StartsWith(@"{\rtf1", rtf);
					// The RTF carries the picture as hexadecimal after a pngblip control word;
					// each pair of hex digits becomes one byte.
					string hex = Regex.Match(rtf, @"\\pict\\pngblip[^ ]* ([0-9A-F]+)}").Groups[1].Value;
					AssertChartPicture(Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray());
					string mht = Latin1.GetString(Exported(chart.ExportToMht));
					Assert.StartsWith("MIME-Version: 1.0\r\nContent-Type: multipart/related;", mht);
					Assert.Contains("Content-Type: text/html", mht);
					Assert.Contains("<img src=\"chart.png\"", mht);
					// The MHT part at chart.png is base64 text that runs up to the part boundary.
					AssertChartPicture(Convert.FromBase64String(Regex.Match(mht, "Content-Location: file:///chart.png\r\n\r\n([^-]*)--chart-part--").Groups[1].Value));
					foreach(Action<Stream> export in new Action<Stream>[] { chart.ExportToXls, chart.ExportToXlsx }) {
						byte[] book = Exported(export);
						// The first four bytes, as hex, tell the two workbook formats apart. NPOI
						// then opens either one and must find a sheet named Chart holding one
						// picture.
						Assert.Equal(export == chart.ExportToXls ? "D0CF11E0" : "504B0304", BitConverter.ToString(book, 0, 4).Replace("-", ""));
						NPOI.SS.UserModel.IWorkbook workbook = NPOI.SS.UserModel.WorkbookFactory.Create(new MemoryStream(book));
						Assert.Equal("Chart", workbook.GetSheetAt(0).SheetName);
						AssertChartPicture(workbook.GetAllPictures().Cast<NPOI.SS.UserModel.IPictureData>().Single().Data);
					}
				}
			} finally {
				File.Delete(path);
			}
		}
		/// <summary>
		/// Maps each byte to one character and back, so text cut out by a regex returns as the same
		/// bytes.
		/// </summary>
		static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
		/// <summary>
		/// Runs an export into memory and returns everything it wrote.
		/// </summary>
		static byte[] Exported(Action<Stream> export) {
			MemoryStream stream = new MemoryStream();
			export(stream);
			return stream.ToArray();
		}
		// The 240x160 chart: A (red) right of the centre (120,80), B (lime) left of it, within a tolerance for JPEG.
		static void AssertChartPicture(byte[] data) {
			// The summed difference over the three channels must stay under 60; for red,
			// (230,20,10) differs by 25+20+10 = 55 and passes.
			using(Bitmap picture = new Bitmap(new MemoryStream(data))) {
				Assert.Equal(new Size(240, 160), picture.Size);
				foreach(Tuple<Color, Point> expected in new[] { Tuple.Create(Color.Red, new Point(150, 70)), Tuple.Create(Color.Lime, new Point(90, 90)) }) {
					Color actual = picture.GetPixel(expected.Item2.X, expected.Item2.Y);
					Assert.True(Math.Abs(expected.Item1.R - actual.R) + Math.Abs(expected.Item1.G - actual.G) + Math.Abs(expected.Item1.B - actual.B) < 60, expected + ": " + actual);
				}
			}
		}

		/// <summary>
		/// Exactly one 'Print preview' window must open. Its screen area is copied, and more than
		/// 100 pure red pixels show the chart was drawn on the page.
		/// </summary>
		[Fact]
		public void Job09_PrintPreviewShowsTheChartOnAPageAndCloses() {
			using(SunburstControl chart = Chart(Tree())) {
				int red = 0;
				Assert.Equal(new[] { "Print preview" }, CloseWhenShown(chart.ShowPrintPreview, form => {
					Rectangle screen = form.RectangleToScreen(form.ClientRectangle);
					using(Bitmap bitmap = new Bitmap(screen.Width, screen.Height)) {
						using(Graphics graphics = Graphics.FromImage(bitmap))
							graphics.CopyFromScreen(screen.Location, Point.Empty, screen.Size);
						for(int x = 0; x < bitmap.Width; x++)
							for(int y = 0; y < bitmap.Height; y++)
								if(bitmap.GetPixel(x, y).ToArgb() == Color.Red.ToArgb())
									red++;
					}
				}));
				Assert.True(red > 100, red + " red pixels");
			}
		}

		/// <summary>
		/// With no printer installed, Print and ShowPrintDialog must each open one window titled
		/// 'Print', which is closed without being looked at.
		/// </summary>
		[Fact]
		public void Job09_PrintingWithoutAPrinterTellsTheUser() {
			if(PrinterSettings.InstalledPrinters.Count > 0)
				return; // this machine would print
			using(SunburstControl chart = Chart(Tree()))
				Assert.Equal(new[] { "Print", "Print" }, CloseWhenShown(chart.Print, null).Concat(CloseWhenShown(chart.ShowPrintDialog, null)));
		}
		// Runs the action; each window it opens whose title starts with "Print" is looked at, then closed.
		static List<string> CloseWhenShown(Action action, Action<Form> look) {
			List<string> shown = new List<string>();
			// A Windows Forms timer ticks on the UI thread every 500 ms, also while the action
			// blocks in a modal window, so open forms can be found and closed from inside.
			using(Timer timer = new Timer { Interval = 500 }) {
				timer.Tick += delegate {
					// ToList takes a copy because closing a form changes Application.OpenForms
					// during the loop.
					foreach(Form form in Application.OpenForms.Cast<Form>().Where(f => f.Text.StartsWith("Print")).ToList()) {
						shown.Add(form.Text);
						look?.Invoke(form);
						form.Close();
					}
				};
				timer.Start();
				action();
			}
			return shown;
		}

		/// <summary>
		/// Gives each layout property a distinct value, saves, and loads into a fresh control with
		/// no data. Every value, the gradient colorizer with its palette and the item tree come
		/// back, so the stream also carries the storage's items.
		/// </summary>
		[Fact]
		public void Job10_LayoutRoundTrip() {
			MemoryStream stream = new MemoryStream();
			using(SunburstControl chart = Chart(Tree())) {
				chart.HoleRadiusPercent = 35;
				chart.StartAngle = 90;
				chart.SweepDirection = SunburstSweepDirection.Counterclockwise;
				chart.MaxVisibleLevel = 1;
				chart.ToolTipTextPattern = "{V}";
				chart.Label.TextPattern = "{L}!";
				chart.BackColor = Color.Beige;
				chart.Colorizer = new SunburstGradientColorizer { Palette = new Palette("two", Color.Red, Color.Blue), Min = 0.2, GradientColor = Color.Black };
				chart.SaveToStream(stream);
			}
			using(SunburstControl chart = new SunburstControl()) {
				chart.LoadFromStream(stream);
				Assert.Equal(new object[] { 35, 90.0, SunburstSweepDirection.Counterclockwise, 1, "{V}", "{L}!", Color.Beige.ToArgb() },
					new object[] { chart.HoleRadiusPercent, chart.StartAngle, chart.SweepDirection, chart.MaxVisibleLevel, chart.ToolTipTextPattern, chart.Label.TextPattern, chart.BackColor.ToArgb() });
				SunburstGradientColorizer colorizer = Assert.IsType<SunburstGradientColorizer>(chart.Colorizer);
				Assert.Equal(0.2, colorizer.Min);
				Assert.Equal(Color.Black.ToArgb(), colorizer.GradientColor.ToArgb());
				Assert.Equal(new[] { Color.Red.ToArgb(), Color.Blue.ToArgb() }, colorizer.Palette.Colors.Select(c => c.ToArgb()));
				Assert.IsType<SunburstItemStorage>(chart.DataAdapter);
				Assert.Equal("A=4(a1=1,a2=3),B=4", Describe(chart.DataAdapter));
			}
		}

		/// <summary>
		/// A skin change must become active and invalidate the created control.
		/// </summary>
		[Fact]
		public void Job11_SkinChangeRepaintsAndTheLicenceStaysTrial() {
			using(SunburstControl chart = Chart(Tree())) {
				chart.CreateControl();
				int invalidated = 0;
				chart.Invalidated += (s, e) => invalidated++;
				chart.LookAndFeel.SetSkinStyle("Office 2019 Colorful");
				Assert.Equal("Office 2019 Colorful", chart.LookAndFeel.ActiveSkinName);
				Assert.True(((ITreeMapContainer)chart).IsSkinActive);
				Assert.True(invalidated > 0);
			}
			// The control's own check, run afresh in a domain of its own under a context that holds a saved key: the trial notice still shows.
			AppDomain domain = AppDomain.CreateDomain("licence", null, AppDomain.CurrentDomain.SetupInformation);
			try {
				// Values cross the domain boundary only through SetData and GetData, so the
				// callback stores the notice and the licence type as strings.
				domain.DoCallBack(CreateControlWithASavedKey);
				Assert.Contains("The XtraTreeMap Suite: trial version, no licence.", (string)domain.GetData("notice"));
				Assert.Equal("Trial", domain.GetData("licence"));
			} finally {
				AppDomain.Unload(domain);
			}
			// About writes its notice to Console.Error, which is captured here; the original
			// writer is restored even if About throws.
			TextWriter error = Console.Error;
			StringWriter about = new StringWriter();
			Console.SetError(about);
			try {
				SunburstControl.About();
			} finally {
				Console.SetError(error);
			}
			Assert.Contains("The XtraTreeMap Suite: trial version, no licence.", about.ToString());
		}
		/// <summary>
		/// Hands back the same saved key for whichever type is asked.
		/// </summary>
		class SavedKeyContext : LicenseContext {
			public override string GetSavedLicenseKey(Type type, Assembly resourceAssembly) {
				return "FULL-LICENCE-KEY";
			}
		}
		/// <summary>
		/// Runs inside the new domain. Console.Error is redirected before the control is
		/// constructed, so a notice written during construction is captured; LicenseManager then
		/// works under the context with the saved key.
		/// </summary>
		static void CreateControlWithASavedKey() {
			StringWriter notice = new StringWriter();
			Console.SetError(notice);
			LicenseManager.CurrentContext = new SavedKeyContext();
			using(SunburstControl chart = new SunburstControl()) {
				AppDomain.CurrentDomain.SetData("notice", notice.ToString());
				AppDomain.CurrentDomain.SetData("licence", ((DXLicense)LicenseManager.Validate(typeof(SunburstControl), chart)).LicType.ToString());
			}
		}

		/// <summary>
		/// Drives the renderer on a bitmap: a filled rectangle inks exactly its own bounds. A six-M
		/// string measures wider than two Ms and more than twice its height. Drawn at 0 degrees its
		/// ink is wide, and at 90 degrees tall.
		/// </summary>
		[Fact]
		public void Job12_RendererFillsAndDrawsRotatedTextMeasurerMeasures() {
			using(Bitmap bitmap = new Bitmap(100, 100))
			using(Graphics graphics = Graphics.FromImage(bitmap))
			using(NativeFont font = new NativeFont(new Font(FontFamily.GenericSansSerif, 10f)))
			using(TextMeasurer measurer = new TextMeasurer()) {
				GdiPlusRenderer renderer = new GdiPlusRenderer();
				renderer.UpdateContext(graphics, true);
				// Bounding box of all non-white pixels, exclusive on the right and bottom, so it
				// compares directly with the filled Rectangle; Min throws if the bitmap is blank.
				Func<Rectangle> inked = () => {
					List<Point> points = new List<Point>();
					for(int x = 0; x < 100; x++)
						for(int y = 0; y < 100; y++)
							if(bitmap.GetPixel(x, y).ToArgb() != Color.White.ToArgb())
								points.Add(new Point(x, y));
					return Rectangle.FromLTRB(points.Min(p => p.X), points.Min(p => p.Y), points.Max(p => p.X) + 1, points.Max(p => p.Y) + 1);
				};
				renderer.Clear(Color.White);
				renderer.FillRectangle(new Rectangle(10, 20, 30, 40), Color.Red);
				Assert.Equal(new Rectangle(10, 20, 30, 40), inked());
				Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(25, 40).ToArgb());
				SizeF size = measurer.MeasureString("MMMMMM", font.GdiPlusFont);
				Assert.True(size.Width > measurer.MeasureString("MM", font.GdiPlusFont).Width && size.Width > 2 * size.Height);
				// Centres the measured box on (50,50), the same point passed below as the rotation
				// centre.
				RectangleF bounds = new RectangleF(50 - size.Width / 2, 50 - size.Height / 2, size.Width, size.Height);
				foreach(float angle in new[] { 0f, 90f }) {
					renderer.Clear(Color.White);
					renderer.DrawTextWithAngle("MMMMMM", Color.Black, Color.White, font, bounds, StringAlignment.Center, 1f, angle, new Point(50, 50));
					Rectangle ink = inked();
					Assert.True(angle == 0 ? ink.Width > 2 * ink.Height : ink.Height > 2 * ink.Width, angle + ": " + ink);
				}
			}
		}
	}
}
