/*
 * A description attribute whose constructor argument is a resource key. On first read, it replaces
 * that key with the matching string from a ResourceManager shared by every instance.
 */
using System;
using System.ComponentModel;
using System.Resources;
[AttributeUsage(AttributeTargets.All)]
internal class DevExpressExpressAppOfficeWinLocalizedDescriptionAttribute : DescriptionAttribute {
	private static ResourceManager rm;
	private bool loaded;
	public DevExpressExpressAppOfficeWinLocalizedDescriptionAttribute(string name)
		: base(name) {
	}
	public override string Description {
		get {
			// The flag is set before the lookup, so each instance looks its key up at most once.
			// Later reads return the cached value.
			if(!this.loaded) {
				this.loaded = true;
				if(rm == null) {
					lock(typeof(DevExpressExpressAppOfficeWinLocalizedDescriptionAttribute)) {
						if(rm == null) {
							rm = new ResourceManager("DevExpress.ExpressApp.Office.Win.Descriptions", typeof(DevExpressExpressAppOfficeWinLocalizedDescriptionAttribute).Assembly);
						}
					}
				}
				this.DescriptionValue = rm.GetString(base.Description);
			}
			return base.Description;
		}
	}
}
