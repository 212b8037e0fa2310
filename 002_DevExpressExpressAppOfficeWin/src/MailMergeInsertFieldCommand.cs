/*
 * Mail-merge field insertion that looks up the chosen field name among a type's members: members
 * that ModelNodesGeneratorBase.IsBinaryImage accepts become picture fields, while unknown names
 * and all other members use the standard merge-field insertion.
 */
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Utils;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Commands;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraPrinting;
using DevExpress.Utils.Commands;

namespace DevExpress.ExpressApp.Office.Win {
	public class MailMergeInsertFieldCommand : InsertMergeFieldCommand {
		private ITypeInfo typeInfo;
		public MailMergeInsertFieldCommand(RichEditControl control, ITypeInfo typeInfo)
			: base(control) {
			Guard.ArgumentNotNull(typeInfo, "typeInfo");
			this.typeInfo = typeInfo;
		}	   
		protected override void ExecuteCore() {
			IMemberInfo member = typeInfo.FindMember(FieldArgument);
			bool isBinaryImage = member != null && ModelNodesGeneratorBase.IsBinaryImage(member);
			if(isBinaryImage) {
				InsertFieldCommand insertFieldCommand = new InsertFieldCommand(Control) { FieldCode = string.Format("INCLUDEPICTURE {0}{1}", "dbimg://", FieldArgument) };
				insertFieldCommand.CommandSourceType = CommandSourceType;
				insertFieldCommand.Execute();
			}
			else {
				base.ExecuteCore();
			}
		}
	}
}
