/*
 * Card layout templates keep a card's width range and the settings of its slots. They announce
 * every real edit through one Changed event, and they round-trip through XML. Each slot holds a
 * back reference, Context, to its template, so a slot's setters reach the template's OnChanged; a
 * slot with no Context raises nothing. Cloning saves the template into a new element and loads
 * that element into a fresh instance from CreateInstance, so whatever a derived class writes and
 * reads is copied too. Loading assigns fields directly and raises no Changed.
 */
namespace DevExpress.DashboardCommon {
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Xml.Linq;
    using DevExpress.DashboardCommon.Native;

    /// <summary>
    /// Base of the card layout templates: the width range of a card, the XML of the slots, and a
    /// Changed event that slots raise through their Context.
    /// </summary>
    public abstract class CardLayoutTemplate {
        const string xmlMinWidth = "MinWidth";
        const string xmlMaxWidth = "MaxWidth";

        int minWidth;
        int? maxWidth;

        /// <summary>
        /// The defaults come from virtual properties, so a derived class that overrides
        /// DefaultMinimumWidth or DefaultMaximumWidth starts with its own range; the overrides run
        /// here, before the derived constructor body.
        /// </summary>
        protected CardLayoutTemplate() {
            minWidth = DefaultMinimumWidth;
            maxWidth = DefaultMaximumWidth;
        }

        public event EventHandler Changed;
        public int MinWidth {
            get { return minWidth; }
            set {
                // Setting the current value does nothing, so Changed fires only on a real change.
                if(value != minWidth) {
                    minWidth = value;
                    OnChanged();
                }
            }
        }
        /// <summary>
        /// Null means the card may grow to any width.
        /// </summary>
        public int? MaxWidth {
            get { return maxWidth; }
            set {
                // The lifted comparison treats null as equal to null, so assigning null to a
                // template that has no limit raises nothing; going from null to 300 counts as a
                // change.
                if(value != maxWidth) {
                    maxWidth = value;
                    OnChanged();
                }
            }
        }
        protected internal abstract CardLayoutTemplateType Type { get; }
        protected abstract string ClassName { get; }
        protected virtual int DefaultMinimumWidth { get { return 200; } }
        protected virtual int? DefaultMaximumWidth { get { return null; } }

        public abstract CardLayout GetLayout();
        protected internal abstract CardLayoutTemplate CreateInstance();

        public CardLayoutTemplate Clone() {
            // The clone starts from CreateInstance's defaults. Widths that SaveToXml skipped
            // because they matched those defaults therefore come back as the same defaults.
            CardLayoutTemplate clone = CreateInstance();
            XElement element = new XElement(ClassName);
            SaveToXml(element);
            clone.LoadFromXml(element);
            return clone;
        }
        /// <summary>
        /// Widths are written only when they differ from the template's defaults; an empty MaxWidth
        /// stands for no limit.
        /// </summary>
        protected internal virtual void SaveToXml(XElement element) {
            if(minWidth != DefaultMinimumWidth)
                element.Add(new XAttribute(xmlMinWidth, minWidth));
            // Example: with a default of null and MaxWidth 400, the element gets MaxWidth="400".
            // With a derived default of 600 and MaxWidth null, it gets MaxWidth="", which
            // LoadFromXml reads back as null.
            if(maxWidth != DefaultMaximumWidth)
                element.Add(new XAttribute(xmlMaxWidth, maxWidth.HasValue ? maxWidth.Value.ToString(CultureInfo.InvariantCulture) : string.Empty));
        }
        protected internal virtual void LoadFromXml(XElement element) {
            // An absent attribute leaves the current value, which right after CreateInstance is
            // the default.
            string attrMinWidth = XmlHelper.GetAttributeValue(element, xmlMinWidth);
            if(attrMinWidth != null)
                minWidth = XmlHelper.FromString<int>(attrMinWidth);
            string attrMaxWidth = XmlHelper.GetAttributeValue(element, xmlMaxWidth);
            if(attrMaxWidth != null)
                maxWidth = attrMaxWidth.Length == 0 ? (int?)null : XmlHelper.FromString<int>(attrMaxWidth);
        }
        /// <summary>
        /// Every width and slot edit ends here; subscribers run synchronously, inside the setter
        /// that made the change.
        /// </summary>
        internal void OnChanged() {
            if(Changed != null)
                Changed(this, EventArgs.Empty);
        }
        public override string ToString() {
            return ClassName;
        }
    }

    /// <summary>
    /// A slot of a card template. It is saved as a child element named after the slot, with every
    /// setting written, so that a reload restores the slot whatever its constructed defaults were.
    /// </summary>
    public class CardLayoutTemplateElement {
        const string xmlVisible = "Visible";
        bool visible = true;

        [DefaultValue(true)]
        public bool Visible {
            get { return visible; }
            set {
                if(value != visible) {
                    visible = value;
                    OnChanged();
                }
            }
        }
        /// <summary>
        /// The owning template sets this; while it is null, slot edits still change the value but
        /// notify nobody.
        /// </summary>
        internal CardLayoutTemplate Context { get; set; }

        protected void OnChanged() {
            if(Context != null)
                Context.OnChanged();
        }
        /// <summary>
        /// Wraps the slot's settings in a new child element with the given name and appends it to
        /// parent. The load side must be called with the same name to find it.
        /// </summary>
        internal void SaveToXml(XElement parent, string name) {
            XElement element = new XElement(name);
            SaveToXml(element);
            parent.Add(element);
        }
        /// <summary>
        /// A missing child leaves every setting unchanged. If several children share the name,
        /// Element returns the first.
        /// </summary>
        internal void LoadFromXml(XElement parent, string name) {
            XElement element = parent.Element(name);
            if(element != null)
                LoadFromXml(element);
        }
        /// <summary>
        /// Visible is written even when it is true, unlike the template's widths, which are written
        /// only when they differ from the defaults.
        /// </summary>
        protected virtual void SaveToXml(XElement element) {
            element.Add(new XAttribute(xmlVisible, visible));
        }
        protected virtual void LoadFromXml(XElement element) {
            string attrVisible = XmlHelper.GetAttributeValue(element, xmlVisible);
            if(attrVisible != null)
                visible = XmlHelper.FromString<bool>(attrVisible);
        }
    }

    /// <summary>
    /// A slot bound to data: which kind of value it shows and the dimension index it uses. Both are
    /// written on every save.
    /// </summary>
    public class CardLayoutTemplateDataElement : CardLayoutTemplateElement {
        const string xmlValueType = "ValueType";
        const string xmlDimensionIndex = "DimensionIndex";
        CardRowDataElementType valueType;
        int dimensionIndex;

        public CardRowDataElementType ValueType {
            get { return valueType; }
            set {
                if(value != valueType) {
                    valueType = value;
                    OnChanged();
                }
            }
        }
        [DefaultValue(0)]
        public int DimensionIndex {
            get { return dimensionIndex; }
            set {
                if(value != dimensionIndex) {
                    dimensionIndex = value;
                    OnChanged();
                }
            }
        }
        protected override void SaveToXml(XElement element) {
            base.SaveToXml(element);
            // XAttribute stores the enum by its member name, which EnumFromString parses back on
            // load.
            element.Add(new XAttribute(xmlValueType, valueType));
            element.Add(new XAttribute(xmlDimensionIndex, dimensionIndex));
        }
        /// <summary>
        /// The base reads Visible first. Each attribute is optional and an absent one keeps the
        /// current value. Fields are set directly, so loading raises no Changed.
        /// </summary>
        protected override void LoadFromXml(XElement element) {
            base.LoadFromXml(element);
            string attrValueType = XmlHelper.GetAttributeValue(element, xmlValueType);
            if(attrValueType != null)
                valueType = XmlHelper.EnumFromString<CardRowDataElementType>(attrValueType);
            string attrDimensionIndex = XmlHelper.GetAttributeValue(element, xmlDimensionIndex);
            if(attrDimensionIndex != null)
                dimensionIndex = XmlHelper.FromString<int>(attrDimensionIndex);
        }
    }
}
