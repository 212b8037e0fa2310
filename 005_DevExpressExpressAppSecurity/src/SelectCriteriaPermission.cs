/*
 * Holds a criteria-based permission: its criteria string, criteria level, role name and grant
 * flag. All four values are fixed by the constructor and are read-only from outside afterwards.
 */
using DevExpress.ExpressApp;
namespace DevExpress.ExpressApp.Security {
	[System.Diagnostics.DebuggerDisplay("SelectCriteriaPermission, {Criteria}, {CriteriaLevel}, {RoleName}, {IsGranted}")]
	public class SelectCriteriaPermission : IOperationStatePermission, ICriteriaContainer {
		public SelectCriteriaPermission(string criteria, CriteriaLevel criteriaLevel, string roleName, bool isGranted) {
			Criteria = criteria;
			CriteriaLevel = criteriaLevel;
			RoleName = roleName;
			IsGranted = isGranted;
		}
		public string Criteria { get; private set; }
		public CriteriaLevel CriteriaLevel { get; private set; }
		public string RoleName { get; private set; }
		public bool IsGranted { get; private set; }
	}
}
