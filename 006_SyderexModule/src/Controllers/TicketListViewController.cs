/*
 * Filters the Ticket list view on Time, using a range of days picked through two date actions. The
 * range is held in static fields, so every instance of the controller shares it and it lasts for
 * the whole process. On activation the range is set to today if it was never set, pushed into both
 * actions, and applied as the list filter.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;

namespace Syderex.Module.Controllers {
    public partial class TicketListViewController : ViewController {

        private static DateTime FromDate;
        private static DateTime ToDate;
        private static bool DatesInitialized;




        public TicketListViewController() {
            InitializeComponent();
        }

        protected override void OnActivated() {
            base.OnActivated();
            // The range is set to today only once per process; later activations reuse the last
            // range chosen.
            if (!DatesInitialized) {
                DatesInitialized = true;
                FromDate = DateTime.Now.Date;
                ToDate = FromDate;
            }
            TicketFromDateAction.Value = FromDate;
            TicketToDateAction.Value = ToDate;
            SetCriteria();
        }


        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
        }
        protected override void OnDeactivated() {
            base.OnDeactivated();
        }
        private void TicketFromDateAction_Execute(object sender, ParametrizedActionExecuteEventArgs e) {
            // Values that are not DateTime, such as a cleared editor, are ignored, and both the
            // range and the filter stay unchanged.
            if (e.ParameterCurrentValue is DateTime) {
                FromDate = ((DateTime)e.ParameterCurrentValue).Date;
                // Moving the start past the end drags the end forward with it, so FromDate never
                // ends up after ToDate.
                if (FromDate > ToDate) {
                    ToDate = FromDate.Date;
                    TicketToDateAction.Value = ToDate;
                }
                SetCriteria();
            }
        }

        private void TicketToDateAction_Execute(object sender, ParametrizedActionExecuteEventArgs e) {
            if (e.ParameterCurrentValue is DateTime) {
                ToDate = ((DateTime)e.ParameterCurrentValue).Date;
                // The same rule from the other side: an end before the start pulls the start back
                // to match it.
                if(ToDate < FromDate) {
                    FromDate = ToDate;
                    TicketFromDateAction.Value = FromDate;
                }
                SetCriteria();
            }
        }

        private void SetCriteria() {
            // The range runs from midnight on FromDate to one second before midnight after ToDate.
            // For example, a range from D to D gives D 00:00:00 to D 23:59:59.
            CriteriaOperator Filter = new BetweenOperator("Time", FromDate.Date, ToDate.AddDays(1).AddSeconds(-1));
            ListView view = (ListView)base.View;
            // Writing to the same "Filter1" key replaces the earlier range rather than adding
            // another condition.
            view.CollectionSource.Criteria["Filter1"] = Filter;
        }

    }
}
