// Stand-in for the framework's image library: the images are not part of this build, so every image is empty.
using System.Drawing;

namespace DevExpress.ExpressApp.Utils {
	public class ImageInfo {
		public ImageInfo(string imageName, Image image) { ImageName = imageName; Image = image; }
		public string ImageName { get; private set; }
		public Image Image { get; private set; }
		public bool IsEmpty { get { return Image == null; } }
	}
	public class ImageLoader {
		static readonly ImageLoader instance = new ImageLoader();
		public static ImageLoader Instance { get { return instance; } }
		public ImageInfo GetImageInfo(string imageName) { return new ImageInfo(imageName, null); }
	}
}
