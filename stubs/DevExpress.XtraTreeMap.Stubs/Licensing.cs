// Stand-in for the licence provider and the about/trial notice: no licence is ever granted in full, the trial notice is only logged.
using System;
using System.ComponentModel;
using DevExpress.Utils.About;

namespace DevExpress.Utils.About {
	public enum DXLicenseType { Trial }
	public enum ProductKind { DXperienceWin }
	public class DXLicense : License {
		public DXLicense(DXLicenseType licType) {
			LicType = licType;
		}
		public DXLicenseType LicType { get; }
		public override string LicenseKey { get { return string.Empty; } }
		public override void Dispose() { }
	}
	public class ProductStringInfoWin {
		public ProductStringInfoWin(string productName) {
			ProductName = productName;
		}
		public string ProductName { get; }
	}
	public class ProductInfo {
		public ProductInfo(ProductKind kind, ProductStringInfoWin stringInfo) {
			Kind = kind;
			ProductName = stringInfo.ProductName;
		}
		public ProductKind Kind { get; }
		public string ProductName { get; }
	}
	// Never a dialog: the notice goes to the error output once per product, so a run or a test is never blocked.
	public static class AboutHelper {
		static readonly System.Collections.Generic.HashSet<string> shown = new System.Collections.Generic.HashSet<string>();
		public static void ShowStatic(ProductInfo info) {
			lock(shown)
				if(shown.Add(info.ProductName))
					Console.Error.WriteLine(info.ProductName + ": trial version, no licence.");
		}
		public static void Show(ProductKind kind, ProductStringInfoWin info) {
			Console.Error.WriteLine(info.ProductName + ": trial version, no licence.");
		}
	}
}

namespace DevExpress.Utils {
	public class DXWinLicenseProvider : LicenseProvider {
		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions) {
			return new DXLicense(DXLicenseType.Trial);
		}
	}
}
