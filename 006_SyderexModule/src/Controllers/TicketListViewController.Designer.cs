namespace Syderex.Module.Controllers {
    partial class TicketListViewController {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            TicketFromDateAction = new DevExpress.ExpressApp.Actions.ParametrizedAction(this.components);
            TicketToDateAction = new DevExpress.ExpressApp.Actions.ParametrizedAction(this.components);
            // 
            // TicketFromDateAction
            // 
            TicketFromDateAction.Caption = "From Date";
            TicketFromDateAction.Category = "View";
            TicketFromDateAction.ConfirmationMessage = null;
            TicketFromDateAction.Id = "TicketFromDateAction";
            TicketFromDateAction.NullValuePrompt = null;
            TicketFromDateAction.ShortCaption = "GO!";
            TicketFromDateAction.ToolTip = "Select the starting date of the ticket date range";
            TicketFromDateAction.TypeOfView = typeof(DevExpress.ExpressApp.View);
            TicketFromDateAction.ValueType = typeof(System.DateTime);
            TicketFromDateAction.Execute += TicketFromDateAction_Execute;
            // 
            // TicketToDateAction
            // 
            TicketToDateAction.Caption = "To Date";
            TicketToDateAction.Category = "View";
            TicketToDateAction.ConfirmationMessage = null;
            TicketToDateAction.Id = "5532c468-a7a6-4ecf-980c-a1df67a6063f";
            TicketToDateAction.NullValuePrompt = null;
            TicketToDateAction.ShortCaption = "GO!";
            TicketToDateAction.ToolTip = "Select the ending date of the ticket date range";
            TicketToDateAction.TypeOfView = typeof(DevExpress.ExpressApp.View);
            TicketToDateAction.ValueType = typeof(System.DateTime);
            TicketToDateAction.Execute += TicketToDateAction_Execute;
            // 
            // TicketListViewController
            // 
            this.Actions.Add(this.TicketFromDateAction);
            this.Actions.Add(this.TicketToDateAction);
            this.TargetObjectType = typeof(BusinessObjects.Ticket);
            this.TargetViewType = DevExpress.ExpressApp.ViewType.ListView;

        }
        private DevExpress.ExpressApp.Actions.ParametrizedAction TicketFromDateAction;
        private DevExpress.ExpressApp.Actions.ParametrizedAction TicketToDateAction;

        #endregion
    }
}
