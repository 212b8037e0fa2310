/*
 * Weighing record that takes its creation time on construction and its number on save. A positive
 * Number is passed to the sequencer's SetNextSitedValue under the "TicketNumber" key; zero or less
 * is replaced by GetNextSitedValue. Choosing a scale in the UI copies that scale's tare and tare
 * date and fills Gross from Client.GetNet. Net is derived from Gross and Tare whenever it is read.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Syderex.Module.Services;

namespace Syderex.Module.BusinessObjects {
    [DefaultClassOptions()]
    [ImageName("Book")]
    [NavigationItem("Syderex")]
    public class Ticket : BaseObject {

        private Customer _Customer;
        private double _Gross;
        [Persistent("Net")]
        private double _Net;
        private int _Number;
        private Product _Product;
        private ScaleDefinition _Scale;
        private double _Tare;
        private DateTime _TareDate;
        private DateTime _Time;

        public Ticket(Session session) : base(session) { }

        public override void AfterConstruction() {
            base.AfterConstruction();
            Time = DateTime.Now;
        }
        protected override void OnSaving() {
            // Any failure from the sequencer is rethrown as a UserFriendlyException carrying only
            // the original message, so the save stops and the user sees that text.
            try {
                if (Number > 0) Sequencer.XpoSiteId.SetNextSitedValue(Session.DataLayer, "TicketNumber", Number);
                else Number = Sequencer.XpoSiteId.GetNextSitedValue(Session.DataLayer, "TicketNumber");
            }
            catch (Exception ex) {
                throw new UserFriendlyException(ex.Message);
            }
            // Numbering runs before the base save logic, so Number is set before the base class
            // handles the object.
            base.OnSaving();
        }

        public Customer Customer {
            get {
                return _Customer;
            }
            set {
                SetPropertyValue<Customer>(nameof(Customer), ref _Customer, value);
            }
        }
        public double Gross {
            get {
                return _Gross;
            }
            set {
                SetPropertyValue(nameof(Gross), ref _Gross, value);
            }
        }
        /// <summary>
        /// The alias points queries at the stored "Net" column, while the getter recomputes the
        /// value on every read and writes it back into the field. The result is never negative:
        /// Gross 1200 and Tare 1500 give 300.
        /// </summary>
        [PersistentAlias("_Net")]
        public double Net {
            get {
                _Net = Math.Abs(Gross - Tare);
                return _Net;
            }
        }
        public int Number {
            get {
                return _Number;
            }
            set {
                SetPropertyValue(nameof(Number), ref _Number, value);
            }
        }
        public Product Product {
            get {
                return _Product;
            }
            set {
                SetPropertyValue<Product>(nameof(Product), ref _Product, value);
            }
        }
        /// <summary>
        /// The editor posts a new scale straight away, so the tare and gross filled in by the
        /// setter show up without waiting for the view to commit.
        /// </summary>
        [ImmediatePostData]
        public ScaleDefinition Scale {
            get {
                return _Scale;
            }
            set {
                SetPropertyValue<ScaleDefinition>(nameof(Scale), ref _Scale, value);
                // The guard skips the copy while the object is loading or saving, so stored tare
                // and gross values are not overwritten and Client is not called. Clearing the
                // scale to null leaves the earlier values in place.
                if (!IsLoading && !IsSaving && Scale != null) {
                    Tare = Scale.Tare;
                    TareDate = Scale.TareDate;
                    // The value from GetNet for the chosen scale's Oid is stored as Gross; Net is
                    // then worked out against the copied Tare.
                    Gross = Client.GetNet(Scale.Oid);
                }
            }
        }

        public double Tare {
            get {
                return _Tare;
            }
            set {
                SetPropertyValue(nameof(Tare), ref _Tare, value);
            }
        }
        public DateTime TareDate {
            get {
                return _TareDate;
            }
            set {
                SetPropertyValue(nameof(TareDate), ref _TareDate, value);
            }
        }
        public DateTime Time {
            get {
                return _Time;
            }
            set {
                SetPropertyValue(nameof(Time), ref _Time, value);
            }
        }
    }
}
