// Stand-in for the printing system: the printable draws its picture, which is printed through a WinForms PrintDocument or written as a PDF, RTF, MHT, XLS or XLSX document.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraPrinting;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace DevExpress.XtraPrinting {
	public interface IPrintingSystem { }
	public interface ILink { }
	public interface IBrickGraphics {
		// The graphics keeps the image and disposes of it.
		void DrawImage(Image image);
	}
	public interface IBasePrintable {
		void Initialize(IPrintingSystem ps, ILink link);
		void Finalize(IPrintingSystem ps, ILink link);
		void CreateArea(string areaName, IBrickGraphics graph);
	}
	public interface IPrintable : IBasePrintable {
		UserControl PropertyEditorControl { get; }
		bool CreatesIntersectedBricks { get; }
		bool HasPropertyEditor();
		bool SupportsHelp();
		void ShowHelp();
		void AcceptChanges();
		void RejectChanges();
	}
	/// <summary>
	/// An empty class in this stub, whereas the library's PdfExportOptions carries settings such as
	/// the page range; nothing here holds or reads any such setting.
	/// </summary>
	public class PdfExportOptions { }
	// One page holding the component's picture, fitted into the page's margins.
	public abstract class ComponentExporter : IDisposable {
		class PictureGraphics : IBrickGraphics {
			public Image Picture;
			public void DrawImage(Image image) {
				Picture = image;
			}
		}
		protected ComponentExporter(IPrintable component) {
			Component = component;
		}
		public IPrintable Component { get; }
		Image CreatePicture() {
			PictureGraphics graph = new PictureGraphics();
			Component.Initialize(null, null);
			Component.CreateArea("Detail", graph);
			Component.Finalize(null, null);
			return graph.Picture;
		}
		static void DrawPage(Graphics graphics, Image picture, Rectangle bounds) {
			float scale = Math.Min((float)bounds.Width / picture.Width, (float)bounds.Height / picture.Height);
			graphics.DrawImage(picture, bounds.X, bounds.Y, picture.Width * scale, picture.Height * scale);
		}
		static PrintDocument CreateDocument(Image picture) {
			PrintDocument document = new PrintDocument { DocumentName = "Chart" };
			document.PrintPage += (sender, e) => DrawPage(e.Graphics, picture, e.MarginBounds);
			return document;
		}
		static bool HasPrinter { get { return PrinterSettings.InstalledPrinters.Count > 0; } }
		public void Print() {
			Print(false);
		}
		public void PrintDialog() {
			Print(true);
		}
		void Print(bool showDialog) {
			if(!HasPrinter) {
				MessageBox.Show("No printer is installed on this machine.", "Print", MessageBoxButtons.OK, MessageBoxIcon.Information);
				return;
			}
			using(Image picture = CreatePicture())
			using(PrintDocument document = CreateDocument(picture))
			using(PrintDialog dialog = new PrintDialog { Document = document })
				if(!showDialog || dialog.ShowDialog() == DialogResult.OK)
					document.Print();
		}
		// Without a printer a PrintDocument has no page (its page settings throw), so the preview then shows an A4 page drawn alike.
		public void ShowPreview() {
			// The library opens its own print preview window, with its own toolbar for printing
			// and export; this stub shows the WinForms PrintPreviewDialog, or a plain form holding
			// a picture of the page, in its place.
			using(Image picture = CreatePicture())
			using(PrintDocument document = CreateDocument(picture))
			using(Form preview = HasPrinter ? new PrintPreviewDialog { Document = document, Text = "Print preview" } : CreatePagePreview(picture))
				preview.ShowDialog();
		}
		static Form CreatePagePreview(Image picture) {
			Bitmap page = new Bitmap(827, 1169);
			using(Graphics graphics = Graphics.FromImage(page)) {
				graphics.Clear(Color.White);
				DrawPage(graphics, picture, new Rectangle(100, 100, 627, 969));
			}
			Form form = new Form { Text = "Print preview", ClientSize = new Size(425, 600), StartPosition = FormStartPosition.CenterScreen };
			form.Controls.Add(new PictureBox { Dock = DockStyle.Fill, Image = page, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Gray });
			form.Disposed += delegate { page.Dispose(); };
			return form;
		}
		public void Export(string format, string filePath) {
			using(FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
				Export(format, stream);
		}
		public void Export(string format, Stream stream) {
			using(Image picture = CreatePicture()) {
				MemoryStream png = new MemoryStream();
				picture.Save(png, ImageFormat.Png);
				switch(format) {
					case "pdf": WritePdf(picture, stream); break;
					case "rtf": WriteText(stream, string.Format(CultureInfo.InvariantCulture, @"{{\rtf1\ansi{{\pict\pngblip\picw{0}\pich{1}\picwgoal{2}\pichgoal{3} {4}}}\par}}",
						picture.Width, picture.Height, picture.Width * 15, picture.Height * 15, BitConverter.ToString(png.ToArray()).Replace("-", ""))); break;
					case "mht": WriteText(stream, string.Format(CultureInfo.InvariantCulture, "MIME-Version: 1.0\r\nContent-Type: multipart/related; boundary=\"chart-part\"; type=\"text/html\"\r\n\r\n"
						+ "--chart-part\r\nContent-Type: text/html; charset=\"us-ascii\"\r\nContent-Location: file:///chart.htm\r\n\r\n<html><body><img src=\"chart.png\" width=\"{0}\" height=\"{1}\"></body></html>\r\n"
						+ "--chart-part\r\nContent-Type: image/png\r\nContent-Transfer-Encoding: base64\r\nContent-Location: file:///chart.png\r\n\r\n{2}\r\n--chart-part--\r\n",
						picture.Width, picture.Height, Convert.ToBase64String(png.ToArray(), Base64FormattingOptions.InsertLineBreaks))); break;
					case "xls": WriteWorkbook(new HSSFWorkbook(), picture.Width, png.ToArray(), stream); break;
					case "xlsx": WriteWorkbook(new XSSFWorkbook(), picture.Width, png.ToArray(), stream); break;
					// Only these five format names are served here, each written as a single page
					// holding one picture; the library's printing system can also export to
					// formats such as HTML, CSV and image files, which throw here.
					default: throw new NotSupportedException("Export to " + format + " is not supported.");
				}
			}
		}
		static void WriteText(Stream stream, string text) {
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
		// One page of the picture's size (at 96 dpi), the picture as a JPEG image.
		static void WritePdf(Image picture, Stream stream) {
			MemoryStream jpeg = new MemoryStream();
			picture.Save(jpeg, ImageFormat.Jpeg);
			string width = (picture.Width * 0.75).ToString(CultureInfo.InvariantCulture), height = (picture.Height * 0.75).ToString(CultureInfo.InvariantCulture);
			string content = "q " + width + " 0 0 " + height + " 0 0 cm /Im1 Do Q";
			string[] objects = {
				"<< /Type /Catalog /Pages 2 0 R >>",
				"<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
				"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + width + " " + height + "] /Resources << /XObject << /Im1 4 0 R >> >> /Contents 5 0 R >>",
				"<< /Type /XObject /Subtype /Image /Width " + picture.Width + " /Height " + picture.Height + " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length " + jpeg.Length + " >>\nstream\n",
				"<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream"
			};
			MemoryStream pdf = new MemoryStream();
			WriteText(pdf, "%PDF-1.4\n");
			long[] offsets = new long[objects.Length];
			for(int i = 0; i < objects.Length; i++) {
				offsets[i] = pdf.Position;
				WriteText(pdf, (i + 1) + " 0 obj\n" + objects[i]);
				if(i == 3) {
					jpeg.WriteTo(pdf);
					WriteText(pdf, "\nendstream");
				}
				WriteText(pdf, "\nendobj\n");
			}
			long xref = pdf.Position;
			StringBuilder tail = new StringBuilder("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
			foreach(long offset in offsets)
				tail.Append(offset.ToString("D10") + " 00000 n \n");
			tail.Append("trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
			WriteText(pdf, tail.ToString());
			pdf.WriteTo(stream);
		}
		// A sheet holding the picture at its own size, over columns of a set width (with the default width a reader may size the cells,
		// and so the picture, otherwise); the workbook is written to a buffer first, as writing it closes its stream.
		static void WriteWorkbook(IWorkbook workbook, int width, byte[] png, Stream stream) {
			ISheet sheet = workbook.CreateSheet("Chart");
			for(int column = 0; column <= width / 64; column++)
				sheet.SetColumnWidth(column, 10 * 256);
			IClientAnchor anchor = workbook.GetCreationHelper().CreateClientAnchor();
			sheet.CreateDrawingPatriarch().CreatePicture(anchor, workbook.AddPicture(png, PictureType.PNG)).Resize();
			MemoryStream buffer = new MemoryStream();
			workbook.Write(buffer);
			byte[] bytes = buffer.ToArray();
			stream.Write(bytes, 0, bytes.Length);
		}
		public void Dispose() { }
	}
	public class ComponentPrinter : ComponentExporter {
		public ComponentPrinter(IPrintable component) : base(component) { }
	}
}

namespace DevExpress.XtraTreeMap.Printing {
	public class PrintOptions { }
	// Draws the chart, with the control's image export drawing, into the printing system's graphics.
	public class TreeMapPrinter : IPrintable {
		readonly Func<Image> drawChart;
		public TreeMapPrinter(Func<Image> drawChart) {
			this.drawChart = drawChart;
		}
		public UserControl PropertyEditorControl { get { return null; } }
		public bool CreatesIntersectedBricks { get { return false; } }
		public bool HasPropertyEditor() {
			return false;
		}
		public bool SupportsHelp() {
			return false;
		}
		public void ShowHelp() { }
		public void AcceptChanges() { }
		public void RejectChanges() { }
		public void Initialize(IPrintingSystem ps, ILink link) { }
		public void Finalize(IPrintingSystem ps, ILink link) { }
		public void CreateArea(string areaName, IBrickGraphics graph) {
			graph.DrawImage(drawChart());
		}
	}
}
