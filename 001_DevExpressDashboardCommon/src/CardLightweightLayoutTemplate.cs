/*
 * Describes a compact card of up to three centered text rows plus an optional sparkline, and
 * builds a CardLayout from that description on request. Five element objects held in fields carry
 * all the per-template settings. The designer edits them through read-only properties, GetLayout
 * reads their Visible, ValueType and DimensionIndex to build rows, and SaveToXml and LoadFromXml
 * store them under fixed child names after the base class handles its own data. The overrides
 * report the Lightweight template type and a default width range of 100 to 150.
 */
namespace DevExpress.DashboardCommon {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Linq;
    using DevExpress.Data.Utils;
    using DevExpress.Utils;
    using DevExpress.DataAccess.Native;
    using DevExpress.DataAccess.Native.DataProcessingMode;
    using DevExpress.DataAccess.Native.DataProcessingMode.DataProcessors;
    using DevExpress.DashboardCommon.Localization;
    using DevExpress.DashboardCommon.Native;
    using DevExpress.DashboardCommon.ViewModel;

    public class CardLightweightLayoutTemplate : CardLayoutTemplate {
        /// <summary>
        /// SaveToXml and LoadFromXml use the same constant for each element, so renaming one means
        /// data saved under the old name is no longer found for that element.
        /// </summary>
        const string xmlMainValue = "MainValue";
        const string xmlSubValue = "SubValue";
        const string xmlBottomValue = "BottomValue";
        const string xmlDeltaIndicator = "DeltaIndicator";
        const string xmlSparkline = "Sparkline";

        const string Name = "CardLightweightLayoutTemplate";

        const int DefaultMinWidth = 100;
        const int DefaultMaxWidth = 150;

        /// <summary>
        /// Each slot starts with its own value type: the actual value as the main line, with the
        /// title and subtitle beneath it. Every new instance, including one from CreateInstance,
        /// begins with these.
        /// </summary>
        CardLayoutTemplateDataElement mainValue = new CardLayoutTemplateDataElement() { ValueType = CardRowDataElementType.ActualValue };
        CardLayoutTemplateDataElement subValue = new CardLayoutTemplateDataElement() { ValueType = CardRowDataElementType.Title };
        CardLayoutTemplateDataElement bottomValue = new CardLayoutTemplateDataElement() { ValueType = CardRowDataElementType.Subtitle };
        /// <summary>
        /// The indicator and sparkline start hidden, so a fresh template yields only the three text
        /// rows until they are switched on.
        /// </summary>
        CardLayoutTemplateElement deltaIndicator = new CardLayoutTemplateElement() { Visible = false };
        CardLayoutTemplateElement sparkline = new CardLayoutTemplateElement() { Visible = false };

        /// <summary>
        /// The properties return the element objects themselves and have no setter, so designer
        /// edits change these fields in place. Content serialization visibility persists each
        /// element's members rather than replacing the object.
        /// </summary>
        [DevExpressDashboardCoreLocalizedDescription("CardLightweightLayoutTemplateMainValue")]
        [TypeConverter("DevExpress.DashboardWin.Design.DisplayNameObjectConverter, " + AssemblyInfo.SRAssemblyDashboardWinDesign)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public CardLayoutTemplateDataElement MainValue { get { return mainValue; } }
        [
        DevExpressDashboardCoreLocalizedDescription("CardLightweightLayoutTemplateSubValue"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        TypeConverter("DevExpress.DashboardWin.Design.DisplayNameObjectConverter, " + AssemblyInfo.SRAssemblyDashboardWinDesign),
        ]
        public CardLayoutTemplateDataElement SubValue { get { return subValue; } }
        [
        DevExpressDashboardCoreLocalizedDescription("CardLightweightLayoutTemplateBottomValue"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        TypeConverter("DevExpress.DashboardWin.Design.DisplayNameObjectConverter, " + AssemblyInfo.SRAssemblyDashboardWinDesign),
        ]
        public CardLayoutTemplateDataElement BottomValue { get { return bottomValue; } }
        [
        DevExpressDashboardCoreLocalizedDescription("CardLightweightLayoutTemplateDeltaIndicator"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        TypeConverter("DevExpress.DashboardWin.Design.DisplayNameObjectConverter, " + AssemblyInfo.SRAssemblyDashboardWinDesign),
        ]
        public CardLayoutTemplateElement DeltaIndicator { get { return deltaIndicator; } }
        [
        DevExpressDashboardCoreLocalizedDescription("CardLightweightLayoutTemplateSparkline"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        TypeConverter("DevExpress.DashboardWin.Design.DisplayNameObjectConverter, " + AssemblyInfo.SRAssemblyDashboardWinDesign),
        ]
        public CardLayoutTemplateElement Sparkline { get { return sparkline; } }

        protected internal override CardLayoutTemplateType Type { get { return CardLayoutTemplateType.Lightweight; } }
        /// <summary>
        /// These supply 100 as the default minimum width and 150 as the default maximum width.
        /// </summary>
        protected override int DefaultMinimumWidth { get { return DefaultMinWidth; } }
        protected override int? DefaultMaximumWidth { get { return DefaultMaxWidth; } }
        protected override string ClassName { get { return Name; } }


        /// <summary>
        /// Only the main and sub value elements receive this template as their Context.
        /// </summary>
        public CardLightweightLayoutTemplate() {
            this.mainValue.Context = this;
            this.subValue.Context = this;
        }

        /// <summary>
        /// Builds a new CardLayout on each call from the current element settings, so later edits
        /// show only in layouts built afterwards.
        /// </summary>
        public override CardLayout GetLayout() {
            CardLayout layout = new CardLayout();

            // The first row holds the 16-point main value followed by the delta indicator, both
            // centered. A hidden element is simply not added, so this row can end up empty.
            CardRow row1 = new CardRow();
            row1.VerticalAlignment = CardVerticalAlignment.Center;
            if(mainValue.Visible) {
                CardRowDataElement element = new CardRowDataElement();
                element.HorizontalAlignment = CardHorizontalAlignment.Center;
                element.DimensionIndex = mainValue.DimensionIndex;
                element.ValueType = mainValue.ValueType;
                element.FontSize = 16;
                // Value types for which IsDeltaVariation is true get Accent. Any other type uses
                // Accent2 in this main slot, while the 9-point rows below fall back to
                // Subordinate.
                element.PredefinedForeColor = mainValue.ValueType.IsDeltaVariation() ? CardPredefinedColor.Accent : CardPredefinedColor.Accent2;
                row1.Elements.Add(element);
            }
            if(deltaIndicator.Visible) {
                var variationIndicatorElement = new CardRowIndicatorElement();
                variationIndicatorElement.HorizontalAlignment = CardHorizontalAlignment.Center;
                row1.Elements.Add(variationIndicatorElement);
            }
            CardRow row2 = new CardRow();
            row2.VerticalAlignment = CardVerticalAlignment.Center;
            row2.Indent = 0;
            if(subValue.Visible) {
                CardRowDataElement element = new CardRowDataElement();
                element.HorizontalAlignment = CardHorizontalAlignment.Center;
                element.ValueType = subValue.ValueType;
                element.DimensionIndex = subValue.DimensionIndex;
                element.FontSize = 9;
                element.PredefinedForeColor = subValue.ValueType.IsDeltaVariation() ? CardPredefinedColor.Accent : CardPredefinedColor.Subordinate;
                row2.Elements.Add(element);
            }

            CardRow row3 = new CardRow();
            row3.VerticalAlignment = CardVerticalAlignment.Center;
            if(bottomValue.Visible) {
                CardRowDataElement element = new CardRowDataElement();
                element.HorizontalAlignment = CardHorizontalAlignment.Center;
                element.DimensionIndex = bottomValue.DimensionIndex;
                element.ValueType = bottomValue.ValueType;
                element.FontSize = 9;
                element.PredefinedForeColor = bottomValue.ValueType.IsDeltaVariation() ? CardPredefinedColor.Accent : CardPredefinedColor.Subordinate;
                row3.Elements.Add(element);
            }

            // All three text rows are added even when empty. For example, with only the bottom
            // value visible, the layout still has three rows and the bottom value stays in the
            // third.
            layout.Rows.AddRange(new CardRowBase[] { row1, row2, row3 });

            // The sparkline is appended after the text rows as a separate row, making four rows
            // when it is visible.
            if(sparkline.Visible) {
                var sparklineRow = new CardSparklineRow();
                sparklineRow.VerticalAlignment = CardVerticalAlignment.Center;
                layout.Rows.Add(sparklineRow);
            }

            return layout;
        }

        /// <summary>
        /// Returns a template with field defaults, not a copy of this instance's element settings.
        /// </summary>
        protected internal override CardLayoutTemplate CreateInstance() {
            return new CardLightweightLayoutTemplate();
        }
        /// <summary>
        /// The base class writes first, then each element writes under its constant name.
        /// LoadFromXml mirrors this order and these names, so a new element needs a matching line
        /// in both methods.
        /// </summary>
        protected internal override void SaveToXml(XElement element) {
            base.SaveToXml(element);
            mainValue.SaveToXml(element, xmlMainValue);
            subValue.SaveToXml(element, xmlSubValue);
            bottomValue.SaveToXml(element, xmlBottomValue);
            deltaIndicator.SaveToXml(element, xmlDeltaIndicator);
            sparkline.SaveToXml(element, xmlSparkline);
        }
        protected internal override void LoadFromXml(XElement element) {
            base.LoadFromXml(element);
            mainValue.LoadFromXml(element, xmlMainValue);
            subValue.LoadFromXml(element, xmlSubValue);
            bottomValue.LoadFromXml(element, xmlBottomValue);
            deltaIndicator.LoadFromXml(element, xmlDeltaIndicator);
            sparkline.LoadFromXml(element, xmlSparkline);
        }
    }
}
