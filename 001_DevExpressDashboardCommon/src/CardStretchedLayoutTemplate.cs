/*
 * Describes a card whose text rows stack top-aligned, centered and bottom-aligned, with a delta
 * indicator and an optional sparkline, and builds a CardLayout from it on request. Seven element
 * objects held in fields carry all the per-template settings. The designer edits them through
 * read-only properties, GetLayout reads their Visible, ValueType and DimensionIndex, and SaveToXml
 * and LoadFromXml store them under fixed child names after the base class handles its own data. No
 * width defaults are overridden, so the base class implementations of those apply.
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

    public class CardStretchedLayoutTemplate : CardLayoutTemplate {
        /// <summary>
        /// Each constant names one element's XML data and is shared by SaveToXml and LoadFromXml.
        /// Renaming one means data saved earlier for that element is no longer found.
        /// </summary>
        const string xmlTopValue = "TopValue";
        const string xmlMainValue = "MainValue";
        const string xmlSubValue = "SubValue";
        const string xmlBottomValue1 = "BottomValue1";
        const string xmlBottomValue2 = "BottomValue2";
        const string xmlDeltaIndicator = "DeltaIndicator";
        const string xmlSparkline = "Sparkline";

        const string Name = "CardStretchedLayoutTemplate";

        /// <summary>
        /// Each slot starts with its own value type: the actual value at top, the title as the
        /// large center line and the subtitle below it. Percent and absolute variation sit along
        /// the bottom right. Every new instance, including one from CreateInstance, begins with
        /// these.
        /// </summary>
        CardLayoutTemplateDataElement topValue = new CardLayoutTemplateDataElement() { ValueType = CardRowDataElementType.ActualValue };
        CardLayoutTemplateDataElement mainValue = new CardLayoutTemplateDataElement() { ValueType = CardRowDataElementType.Title };
        CardLayoutTemplateDataElement subValue = new CardLayoutTemplateDataElement() { ValueType = CardRowDataElementType.Subtitle };
        CardLayoutTemplateDataElement bottomValue1 = new CardLayoutTemplateDataElement() { ValueType = CardRowDataElementType.PercentVariation };
        CardLayoutTemplateDataElement bottomValue2 = new CardLayoutTemplateDataElement() { ValueType = CardRowDataElementType.AbsoluteVariation };
        /// <summary>
        /// These elements carry no value type, and GetLayout reads only their Visible flag.
        /// </summary>
        CardLayoutTemplateElement deltaIndicator = new CardLayoutTemplateElement();
        CardLayoutTemplateElement sparkline = new CardLayoutTemplateElement();

        /// <summary>
        /// The properties return the element objects themselves and have no setter, so designer
        /// edits change these fields in place. Content serialization visibility persists each
        /// element's members rather than the reference.
        /// </summary>
        [
        DevExpressDashboardCoreLocalizedDescription("CardStretchedLayoutTemplateTopValue"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        TypeConverter("DevExpress.DashboardWin.Design.DisplayNameObjectConverter, " + AssemblyInfo.SRAssemblyDashboardWinDesign),
        ]
        public CardLayoutTemplateDataElement TopValue { get { return topValue; } }
        [
        DevExpressDashboardCoreLocalizedDescription("CardStretchedLayoutTemplateMainValue"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        TypeConverter("DevExpress.DashboardWin.Design.DisplayNameObjectConverter, " + AssemblyInfo.SRAssemblyDashboardWinDesign),
        ]
        public CardLayoutTemplateDataElement MainValue { get { return mainValue; } }
        [
        DevExpressDashboardCoreLocalizedDescription("CardStretchedLayoutTemplateSubValue"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        TypeConverter("DevExpress.DashboardWin.Design.DisplayNameObjectConverter, " + AssemblyInfo.SRAssemblyDashboardWinDesign),
        ]
        public CardLayoutTemplateDataElement SubValue { get { return subValue; } }
        [
        DevExpressDashboardCoreLocalizedDescription("CardStretchedLayoutTemplateBottomValue1"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        TypeConverter("DevExpress.DashboardWin.Design.DisplayNameObjectConverter, " + AssemblyInfo.SRAssemblyDashboardWinDesign),
        ]
        public CardLayoutTemplateDataElement BottomValue1 { get { return bottomValue1; } }
        [
        DevExpressDashboardCoreLocalizedDescription("CardStretchedLayoutTemplateBottomValue2"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        TypeConverter("DevExpress.DashboardWin.Design.DisplayNameObjectConverter, " + AssemblyInfo.SRAssemblyDashboardWinDesign),
        ]
        public CardLayoutTemplateDataElement BottomValue2 { get { return bottomValue2; } }
        [
        DevExpressDashboardCoreLocalizedDescription("CardStretchedLayoutTemplateDeltaIndicator"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        TypeConverter("DevExpress.DashboardWin.Design.DisplayNameObjectConverter, " + AssemblyInfo.SRAssemblyDashboardWinDesign),
        ]
        public CardLayoutTemplateElement DeltaIndicator { get { return deltaIndicator; } }
        [
        DevExpressDashboardCoreLocalizedDescription("CardStretchedLayoutTemplateSparkline"),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
        TypeConverter("DevExpress.DashboardWin.Design.DisplayNameObjectConverter, " + AssemblyInfo.SRAssemblyDashboardWinDesign),
        ]
        public CardLayoutTemplateElement Sparkline { get { return sparkline; } }

        protected internal override CardLayoutTemplateType Type { get { return CardLayoutTemplateType.Stretched; } }
        protected override string ClassName { get { return Name; } }

        /// <summary>
        /// All seven elements receive this template as their Context.
        /// </summary>
        public CardStretchedLayoutTemplate() {
            this.mainValue.Context = this;
            this.subValue.Context = this;
            this.topValue.Context = this;
            this.bottomValue1.Context = this;
            this.bottomValue2.Context = this;
            this.deltaIndicator.Context = this;
            this.sparkline.Context = this;
        }

        /// <summary>
        /// Builds a fresh CardLayout from the current element settings on each call. The rows come
        /// out in a fixed order: top value with delta indicator, main value, sub value, first
        /// bottom value, then second bottom value. The sparkline follows when visible, giving five
        /// or six rows.
        /// </summary>
        public override CardLayout GetLayout() {
            CardLayout layout = new CardLayout();

            // The top-aligned first row pairs the 11-point top value on the left with the delta
            // indicator on the right. Either can be absent when hidden, leaving the row partly or
            // wholly empty.
            CardRow row1 = new CardRow();
            row1.VerticalAlignment = CardVerticalAlignment.Top;

            if(TopValue.Visible) {
                CardRowDataElement element = new CardRowDataElement();
                element.HorizontalAlignment = CardHorizontalAlignment.Left;
                element.ValueType = TopValue.ValueType;
                element.DimensionIndex = TopValue.DimensionIndex;
                element.FontSize = 11;
                // IsDeltaVariation picks Accent for variation types. Otherwise the top and sub
                // values use Subordinate, while the main and both bottom values use Accent2, so
                // the same value type can be colored differently depending on its slot.
                element.PredefinedForeColor = TopValue.ValueType.IsDeltaVariation() ? CardPredefinedColor.Accent : CardPredefinedColor.Subordinate;
                row1.Elements.Add(element);
            }
            if(deltaIndicator.Visible) {
                var variationIndicatorElement = new CardRowIndicatorElement();
                variationIndicatorElement.HorizontalAlignment = CardHorizontalAlignment.Right;
                row1.Elements.Add(variationIndicatorElement);
            }
            CardRow row2 = new CardRow();
            row2.VerticalAlignment = CardVerticalAlignment.Center;
            // The main value is the centered 18-point line in the middle row.
            if(MainValue.Visible) {
                CardRowDataElement element = new CardRowDataElement();
                element.HorizontalAlignment = CardHorizontalAlignment.Center;
                element.DimensionIndex = MainValue.DimensionIndex;
                element.ValueType = MainValue.ValueType;
                element.FontSize = 18;
                element.PredefinedForeColor = MainValue.ValueType.IsDeltaVariation() ? CardPredefinedColor.Accent : CardPredefinedColor.Accent2;
                row2.Elements.Add(element);
            }

            CardRow row3 = new CardRow();
            row3.VerticalAlignment = CardVerticalAlignment.Center;

            if(SubValue.Visible) {
                CardRowDataElement element = new CardRowDataElement();
                element.HorizontalAlignment = CardHorizontalAlignment.Center;
                element.ValueType = SubValue.ValueType;
                element.DimensionIndex = SubValue.DimensionIndex;
                element.FontSize = 11;
                element.PredefinedForeColor = SubValue.ValueType.IsDeltaVariation() ? CardPredefinedColor.Accent : CardPredefinedColor.Subordinate;
                row3.Elements.Add(element);
            }

            // Both bottom rows are bottom-aligned with their value on the right. The second uses
            // 20 points, larger than the 18-point main value, so with the default types the
            // absolute variation is the biggest text on the card.
            CardRow row4 = new CardRow();
            row4.VerticalAlignment = CardVerticalAlignment.Bottom;
            if(BottomValue1.Visible) {
                CardRowDataElement element = new CardRowDataElement();
                element.HorizontalAlignment = CardHorizontalAlignment.Right;
                element.ValueType = BottomValue1.ValueType;
                element.DimensionIndex = BottomValue1.DimensionIndex;
                element.FontSize = 11;
                element.PredefinedForeColor = BottomValue1.ValueType.IsDeltaVariation() ? CardPredefinedColor.Accent : CardPredefinedColor.Accent2;
                row4.Elements.Add(element);
            }


            CardRow row5 = new CardRow();
            row5.VerticalAlignment = CardVerticalAlignment.Bottom;
            if(BottomValue2.Visible) {
                CardRowDataElement element = new CardRowDataElement();
                element.HorizontalAlignment = CardHorizontalAlignment.Right;
                element.ValueType = BottomValue2.ValueType;
                element.DimensionIndex = BottomValue2.DimensionIndex;
                element.FontSize = 20;
                element.PredefinedForeColor = BottomValue2.ValueType.IsDeltaVariation() ? CardPredefinedColor.Accent : CardPredefinedColor.Accent2;
                row5.Elements.Add(element);
            }

            // All five text rows are added whether or not their element is visible. The row count
            // and the position of each value therefore do not depend on which elements are shown.
            layout.Rows.AddRange(new CardRowBase[] { row1, row2, row3, row4, row5 });
            // The sparkline row is appended after every text row and aligned to the bottom.
            if(sparkline.Visible) {
                var sparklineRow = new CardSparklineRow();
                sparklineRow.VerticalAlignment = CardVerticalAlignment.Bottom;
                layout.Rows.Add(sparklineRow);
            }
            return layout;
        }

        /// <summary>
        /// Returns a template with field defaults rather than a copy of this instance's settings.
        /// </summary>
        protected internal override CardLayoutTemplate CreateInstance() {
            return new CardStretchedLayoutTemplate();
        }
        /// <summary>
        /// Base data is written first, then each element under its constant name. LoadFromXml
        /// mirrors this order and these names, so adding an element needs a matching line in both
        /// methods.
        /// </summary>
        protected internal override void SaveToXml(XElement element) {
            base.SaveToXml(element);
            topValue.SaveToXml(element, xmlTopValue);
            mainValue.SaveToXml(element, xmlMainValue);
            subValue.SaveToXml(element, xmlSubValue);
            bottomValue1.SaveToXml(element, xmlBottomValue1);
            bottomValue2.SaveToXml(element, xmlBottomValue2);
            deltaIndicator.SaveToXml(element, xmlDeltaIndicator);
            sparkline.SaveToXml(element, xmlSparkline);
        }
        /// <summary>
        /// Reads the base data and then each element by the same names SaveToXml wrote.
        /// </summary>
        protected internal override void LoadFromXml(XElement element) {
            base.LoadFromXml(element);
            topValue.LoadFromXml(element, xmlTopValue);
            mainValue.LoadFromXml(element, xmlMainValue);
            subValue.LoadFromXml(element, xmlSubValue);
            bottomValue1.LoadFromXml(element, xmlBottomValue1);
            bottomValue2.LoadFromXml(element, xmlBottomValue2);
            deltaIndicator.LoadFromXml(element, xmlDeltaIndicator);
            sparkline.LoadFromXml(element, xmlSparkline);
        }
    }
}
