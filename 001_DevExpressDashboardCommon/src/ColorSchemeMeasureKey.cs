using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
namespace DevExpress.DashboardCommon {
	/// <summary>
	/// Defines measure keys for the ColorScheme rule.
	/// </summary>
	[System.ComponentModel.Design.Serialization.DesignerSerializer("DevExpress.DashboardWin.Design.ColorSchemeMeasureKeyCodeDomSerializer, "+ AssemblyInfo.SRAssemblyDashboardWinDesign, "System.ComponentModel.Design.Serialization.CodeDomSerializer,System.Design")]
	public class ColorSchemeMeasureKey {
		/// <summary>
		/// Gets a list of measure definitions for a key.
		/// </summary>
		/// <value>A collection of <see cref="T:DevExpress.DashboardCommon.MeasureDefinition"/> objects that specify the measure definitions for a key.</value>
		public ReadOnlyCollection<MeasureDefinition> MeasureDefinitions { get; private set; }
		/// <summary>
		/// Initializes a new instance of the <see cref="T:DevExpress.DashboardCommon.ColorSchemeMeasureKey"/> class.
		/// </summary>
		/// <param name="measureDefinitions">A list of measure definitions for the key.</param> 
		public ColorSchemeMeasureKey(params MeasureDefinition[] measureDefinitions) : this((IEnumerable<MeasureDefinition>)measureDefinitions) {}
		/// <summary>
		/// Initializes a new instance of the <see cref="T:DevExpress.DashboardCommon.ColorSchemeMeasureKey"/> class.
		/// </summary>
		/// <param name="measureDefinitions">A collection of measure definitions for a key.</param>
		public ColorSchemeMeasureKey(IEnumerable<MeasureDefinition> measureDefinitions) {
			DevExpress.Utils.Guard.ArgumentNotNull(measureDefinitions, "measureDefinitions");
			this.MeasureDefinitions = new ReadOnlyCollection<MeasureDefinition>(measureDefinitions.ToArray());
		}
	}
}
