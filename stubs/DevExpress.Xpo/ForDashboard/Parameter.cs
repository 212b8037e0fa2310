// Stand-in for the data library's parameter contract (a named value passed to data sources).
namespace DevExpress.Data {
	public interface IParameter {
		string Name { get; }
		object Value { get; set; }
	}
}
