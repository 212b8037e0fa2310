namespace DevExpress.DataAccess.ConnectionParameters {
	/// <summary>
	/// Base of the connection parameters that a connection page edits; a page's parameters are assigned
	/// to another set, and sets holding credentials report it.
	/// </summary>
	public abstract class DataConnectionParametersBase : IConnectionPage {
		internal virtual void Assign(IConnectionPage source) {
		}
		internal virtual bool HasSensitiveInfo {
			get { return false; }
		}
	}
}
