/*
 * Exposes a select-all marker and separator characters as shared static values.
 */
namespace DevExpress.ExpressApp.Security {
	public class MemberPermissionRequestProcessor {
		public const string SelectAllString = "*";
		public static char[] Delimiters = new char[] { ',', ':', ';', ' ' , '\r', '\n', '\t' };
	}
}
