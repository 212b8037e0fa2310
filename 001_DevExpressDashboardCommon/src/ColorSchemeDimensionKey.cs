namespace DevExpress.DashboardCommon {
	/// <summary>
	/// Defines a dimension key for the ColorScheme rule.
	/// </summary>
	[System.ComponentModel.Design.Serialization.DesignerSerializer("DevExpress.DashboardWin.Design.ColorSchemeDimensionKeyCodeDomSerializer, "+ AssemblyInfo.SRAssemblyDashboardWinDesign, "System.ComponentModel.Design.Serialization.CodeDomSerializer,System.Design")]
	public class ColorSchemeDimensionKey {
		/// <summary>
		/// Gets the dimension definition whose value affects the color used to paint UI elements.
		/// </summary>
		/// <value>A <see cref="T:DevExpress.DashboardCommon.DimensionDefinition"/> object that specifies a dimension definition.</value>
		public DimensionDefinition DimensionDefinition { get; private set; }
		/// <summary>
		/// Gets the value whose change affects the color used to paint UI elements.
		/// </summary>
		/// <value>An object representing a value of a data field.</value>
		public object Value { get; private set; }
		/// <summary>
		/// Initializes a new instance of the <see cref="T:DevExpress.DashboardCommon.ColorSchemeDimensionKey"/> class.
		/// </summary>
		/// <param name="dimensionDefinition">A <see cref="T:DevExpress.DashboardCommon.DimensionDefinition"/> object that specifies a dimension definition.</param>
		/// <param name="value">An object representing a value of a data field.</param>
		public ColorSchemeDimensionKey(DimensionDefinition dimensionDefinition, object value) {
			DevExpress.Utils.Guard.ArgumentNotNull(dimensionDefinition, "dimensionDefinition");
			this.DimensionDefinition = dimensionDefinition;
			this.Value = value;
		}
	}
}
