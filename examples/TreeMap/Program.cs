/*
 * Builds a fixed sales table, gives it to a sunburst chart through a flat data adapter, and shows
 * the chart in a form. CreateChart calls CreateSales, so every chart gets a fresh table. Main then
 * branches: with no arguments it runs the form as an ordinary window; with one it shows the form,
 * lets it process pending messages, exports the chart to the given path, and closes the form
 * without entering a message loop.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeMap;

namespace TreeMapExample {
	// Sales by region and country as a sunburst: inner ring regions, then countries, then products.
	// Usage: TreeMapExample.exe [image.png]  - with a path the window is shown briefly, the chart is saved as PNG and the program ends.
	static class Program {
		static DataTable CreateSales() {
			DataTable table = new DataTable("Sales");
			table.Columns.Add("Region", typeof(string));
			table.Columns.Add("Country", typeof(string));
			table.Columns.Add("Product", typeof(string));
			table.Columns.Add("Amount", typeof(double));
			string[] products = { "Tea", "Coffee", "Juice" };
			string[,] countries = { { "Europe", "France" }, { "Europe", "Germany" }, { "Europe", "Spain" }, { "Asia", "Japan" }, { "Asia", "India" }, { "America", "Brazil" }, { "America", "Canada" } };
			// The fixed seed gives the same amounts on every run. Next(80) returns 0 to 79, so
			// each amount lies between 20 and 99.
			Random random = new Random(7);
			// Seven countries times three products makes 21 rows, one leaf per product under its
			// country.
			for(int i = 0; i < countries.GetLength(0); i++)
				foreach(string product in products)
					table.Rows.Add(countries[i, 0], countries[i, 1], product, 20 + random.Next(80));
			return table;
		}
		static SunburstControl CreateChart() {
			SunburstFlatDataAdapter adapter = new SunburstFlatDataAdapter();
			adapter.GroupDataMembers.Add("Region");
			adapter.GroupDataMembers.Add("Country");
			adapter.LabelDataMember = "Product";
			adapter.ValueDataMember = "Amount";
			adapter.DataSource = CreateSales();
			// The adapter's group members become the two inner rings, Region then Country, and the
			// label member supplies the outermost segments. Their sizes come from Amount.
			SunburstControl chart = new SunburstControl { Dock = DockStyle.Fill, DataAdapter = adapter, HoleRadiusPercent = 25, SelectionMode = ElementSelectionMode.Single };
			chart.Colorizer = new SunburstGradientColorizer();
			chart.CenterLabel.TextPattern = "{TV}";
			chart.SelectionChanged += (s, e) => Console.WriteLine("Selected: " + string.Join(", ", e.SelectedItems.OfType<object>()));
			return chart;
		}
		[STAThread]
		static void Main(string[] args) {
			Application.EnableVisualStyles();
			SunburstControl chart = CreateChart();
			Form form = new Form { Text = "Sales (sunburst)", ClientSize = new Size(520, 520) };
			form.Controls.Add(chart);
			if(args.Length == 0) {
				Application.Run(form);
				return;
			}
			form.Show();
			// Handles pending window messages so the shown form can lay out and size the docked
			// chart before it is exported.
			Application.DoEvents();
			chart.ExportToImage(args[0], ImageFormat.Png);
			Console.WriteLine("Saved " + args[0]);
			// No message loop runs in this branch, so the program ends when Main returns after the
			// form closes.
			form.Close();
		}
	}
}
