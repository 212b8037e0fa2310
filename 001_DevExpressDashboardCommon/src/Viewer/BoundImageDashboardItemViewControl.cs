/*
 * Shows a bound image on an image dashboard item. Update picks one source per call: the view
 * model's default Base64 image when no image dimension is bound, bytes from the data in binary
 * mode, or otherwise a URI built by inserting the bound value into a pattern. It then hands the
 * source, size mode and alignment to the image control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.DashboardCommon.Printing;
using DevExpress.DashboardCommon.ViewerData;
using DevExpress.DashboardCommon.ViewModel;
namespace DevExpress.DashboardCommon.Viewer {
	public class BoundImageDashboardItemViewControl {
		readonly IBoundDashboardImage dashboardImage;
		public BoundImageDashboardItemViewControl(IBoundDashboardImage dashboardImage) {
			this.dashboardImage = dashboardImage;
		}
		public void Update(MultiDimensionalData data, BoundImageDashboardItemViewModel viewModel, IExportUriResolver uriResolver) {
			byte[] imageSource = null;
			string uri = null;
			bool isDefaultImage = false;
			// Without a bound dimension, the default image is decoded and flagged as default so
			// the image control can tell it apart from data.
			if(string.IsNullOrEmpty(viewModel.ImageDimensionId)) {
				imageSource = Convert.FromBase64String(viewModel.DefaultImageBase64String);
				isDefaultImage = true;
			} else if(viewModel.DataBindingMode == ImageBindingMode.BinaryData) {
				imageSource = GetImageValue<byte[]>(data, viewModel);
			} else {
				// With no pattern the value itself is the URI. For example, pattern "{0}.png" and
				// value "a" give "a.png". A null value is formatted as an empty string.
				string urlPattern = viewModel.UriPattern ?? "{0}";
				uri = string.Format(urlPattern, GetImageValue<string>(data, viewModel));
			}
			dashboardImage.UpdateImage(imageSource, uri, isDefaultImage, uriResolver);
			dashboardImage.SetSizeMode(viewModel.SizeMode);
			dashboardImage.SetAlignment(viewModel.HorizontalAlignment, viewModel.VerticalAlignment);
		}
		/// <summary>
		/// Returns only the first axis point's value for the dimension. It returns null when the
		/// data is null or empty, when there are no points, or when the value is not a T.
		/// </summary>
		T GetImageValue<T>(MultiDimensionalData data, BoundImageDashboardItemViewModel viewModel) where T : class {
			var result = default(T);
			if(data != null && !data.IsEmpty) {
				IList<AxisPoint> axisPoints = data.GetAxisPointsByDimensionId(viewModel.ImageDimensionId);
				if(axisPoints.Count > 0)
					result = axisPoints.First().Value as T;
			}
			return result;
		}
	}
}
