/*
 * Lists three ways to treat a dictionary item whose key already exists.
 */
namespace DevExpress.ExpressApp.Security.ClientServer {
	public enum DuplicateDictionaryItemMode {
		Override = 0,
		KeepExisting = 1,
		ThrowException = 2
	}
}
