// Stand-in for the printing system: the printable interfaces are there, printing and document export are not part of this build.
using System;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraPrinting;

namespace DevExpress.XtraPrinting {
	public interface IPrintingSystem { }
	public interface ILink { }
	public interface IBrickGraphics { }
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
	public class PdfExportOptions { }
	public abstract class ComponentExporter : IDisposable {
		protected ComponentExporter(IPrintable component) {
			Component = component;
		}
		public IPrintable Component { get; }
		public void Print() {
			throw NotAvailable();
		}
		public void PrintDialog() {
			throw NotAvailable();
		}
		public void ShowPreview() {
			throw NotAvailable();
		}
		public void Export(string format, string filePath) {
			throw NotAvailable();
		}
		public void Export(string format, Stream stream) {
			throw NotAvailable();
		}
		static Exception NotAvailable() {
			return new NotSupportedException("Printing and document export are not part of this build; use image export.");
		}
		public void Dispose() { }
	}
	public class ComponentPrinter : ComponentExporter {
		public ComponentPrinter(IPrintable component) : base(component) { }
	}
}

namespace DevExpress.XtraTreeMap.Printing {
	public class PrintOptions { }
	public class TreeMapPrinter : IPrintable {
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
		public void CreateArea(string areaName, IBrickGraphics graph) { }
	}
}
