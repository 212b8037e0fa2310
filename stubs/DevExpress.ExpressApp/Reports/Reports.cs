// Stand-in for the report engine's report object and the framework's report storage: a report is kept as its layout bytes.
using System;
using System.IO;
using DevExpress.Persistent.BaseImpl;

namespace DevExpress.XtraReports.UI {
	public class XtraReport : IDisposable {
		byte[] layout;
		public string DisplayName { get; set; }
		public string Name { get; set; }
		public byte[] LayoutData { get { return layout; } }
		/// <summary>
		/// Keeps the bytes as given in this stub, while XtraReports' LoadLayout rebuilds the
		/// report's bands and controls from them.
		/// </summary>
		public void LoadLayout(Stream stream) {
			var buffer = new MemoryStream();
			stream.CopyTo(buffer);
			layout = buffer.ToArray();
		}
		public void LoadLayout(string fileName) { using(Stream stream = File.OpenRead(fileName)) LoadLayout(stream); }
		/// <summary>
		/// Writes nothing when no layout was loaded, unlike XtraReports, which serializes the
		/// report's current definition.
		/// </summary>
		public void SaveLayout(Stream stream) { if(layout != null) stream.Write(layout, 0, layout.Length); }
		public void SaveLayout(string fileName) { using(Stream stream = File.Create(fileName)) SaveLayout(stream); }
		public void Dispose() { }
	}
}

namespace DevExpress.ExpressApp.ReportsV2 {
	using DevExpress.XtraReports.UI;

	public sealed class ReportsModuleV2 : ModuleBase { }

	public interface IReportStorage {
		void SaveReport(ReportDataV2 reportData, XtraReport report);
		XtraReport LoadReport(ReportDataV2 reportData);
	}
	// Saving writes the report's layout bytes into the record's Content and its display name, when set, into DisplayName.
	public class ReportStorage : IReportStorage {
		public void SaveReport(ReportDataV2 reportData, XtraReport report) {
			var buffer = new MemoryStream();
			report.SaveLayout(buffer);
			reportData.Content = buffer.ToArray();
			if(!string.IsNullOrEmpty(report.DisplayName)) reportData.DisplayName = report.DisplayName;
		}
		public XtraReport LoadReport(ReportDataV2 reportData) {
			var report = new XtraReport { DisplayName = reportData.DisplayName };
			if(reportData.Content != null) report.LoadLayout(new MemoryStream(reportData.Content));
			return report;
		}
	}
	public static class ReportDataProvider {
		static IReportStorage reportsStorage = new ReportStorage();
		public static IReportStorage ReportsStorage { get { return reportsStorage; } set { reportsStorage = value ?? new ReportStorage(); } }
	}
}
