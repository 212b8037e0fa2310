// Stand-in for the bar and ribbon library: bars, items, pages and categories as plain objects; bars show as tool strips, a window's ribbon as a strip of page tabs over a strip of item buttons.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Utils;
using DevExpress.Utils;
using DevExpress.Utils.Menu;
using DevExpress.XtraBars.Ribbon;

namespace DevExpress.XtraBars {
	public enum BarDockStyle { None, Top, Bottom, Left, Right, Standalone }

	// An item of a bar or a ribbon group; a click runs what the item stands for.
	public class BarItem {
		public BarItem() { Enabled = true; Caption = CaptionHelper.ConvertCompoundName(GetType().Name.Replace("Item", "")); }
		public int Id { get; set; }
		public string Name { get; set; }
		public string Caption { get; set; }
		public bool Enabled { get; set; }
		public event EventHandler ItemClick;
		public virtual void PerformClick() { if(ItemClick != null) ItemClick(this, EventArgs.Empty); }
		// Brings Enabled up to date with what the item stands for.
		public virtual void UpdateState() { }
		// A tool strip button that runs the item.
		internal ToolStripButton CreateButton() {
			var button = new ToolStripButton(Caption) { Name = Name, Tag = this };
			button.Click += (s, e) => PerformClick();
			return button;
		}
		public override string ToString() { return Caption; }
	}
	public class BarItemLink {
		public BarItemLink(BarItem item) { Item = item; }
		public BarItem Item { get; private set; }
		public string ItemName { get { return Item.Name; } }
	}
	public class BarItemLinkCollection : Collection<BarItemLink> {
		public BarItemLink Add(BarItem item) { var link = new BarItemLink(item); Add(link); return link; }
	}
	public class BarOptions { public bool DrawBorder { get; set; } }

	public class Bar {
		public Bar() { OptionsBar = new BarOptions(); ItemLinks = new BarItemLinkCollection(); Visible = true; DockStyle = BarDockStyle.Top; BarName = GetType().Name; }
		public BarManager Manager { get; internal set; }
		public BarOptions OptionsBar { get; private set; }
		public StandaloneBarDockControl StandaloneBarDockControl { get; set; }
		bool visible;
		int dockCol, dockRow;
		public BarDockStyle DockStyle { get; set; }
		public bool Visible { get { return visible; } set { visible = value; ApplyDockRowCol(); } }
		public string BarName { get; set; }
		public BarItemLinkCollection ItemLinks { get; private set; }
		public int DockCol { get { return dockCol; } set { dockCol = value; ApplyDockRowCol(); } }
		public int DockRow { get { return dockRow; } set { dockRow = value; ApplyDockRowCol(); } }
		public void RemoveLink(BarItemLink link) { ItemLinks.Remove(link); }
		public void ApplyDockRowCol() { if(Manager != null) Manager.UpdateDockControls(); }
		public override string ToString() { return BarName; }
	}
	public class BarCollection : Collection<Bar> {
		readonly BarManager manager;
		public BarCollection(BarManager manager) { this.manager = manager; }
		protected override void InsertItem(int index, Bar item) { item.Manager = manager; base.InsertItem(index, item); }
	}

	// The bars of one control; their layout (visibility and position by bar name) can be saved and restored.
	public class BarManager : Component {
		Control form;
		public BarManager() { Bars = new BarCollection(this); DockControls = new List<Control>(); HideBarsWhenMerging = true; AllowQuickCustomization = true; }
		public BarCollection Bars { get; private set; }
		public List<Control> DockControls { get; private set; }
		public bool HideBarsWhenMerging { get; set; }
		public bool AllowQuickCustomization { get; set; }
		public bool IsCustomizing { get; private set; }
		// The control that shows the bars: the dock controls go into it.
		public Control Form {
			get { return form; }
			set {
				form = value;
				if(form != null) foreach(Control dock in DockControls) if(dock.Parent != form) form.Controls.Add(dock);
				UpdateDockControls();
			}
		}
		public event EventHandler EndCustomization;
		public void Customize() { IsCustomizing = true; }
		public void HideCustomization() {
			if(!IsCustomizing) return;
			IsCustomizing = false;
			UpdateDockControls();
			if(EndCustomization != null) EndCustomization(this, EventArgs.Empty);
		}
		public void SaveLayoutToStream(Stream stream) {
			var layout = new XElement("Bars", Bars.Select(b => new XElement("Bar", new XAttribute("Name", b.BarName ?? ""), new XAttribute("Visible", b.Visible),
				new XAttribute("DockRow", b.DockRow), new XAttribute("DockCol", b.DockCol))));
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(layout.ToString());
			stream.Write(bytes, 0, bytes.Length);
		}
		// Bars named in the layout get its visibility and position; zero bytes after the layout are ignored.
		public void RestoreLayoutFromStream(Stream stream) {
			string text = new StreamReader(stream, System.Text.Encoding.UTF8).ReadToEnd().TrimEnd('\0');
			foreach(XElement element in XElement.Parse(text).Elements("Bar")) {
				Bar bar = Bars.FirstOrDefault(b => b.BarName == (string)element.Attribute("Name"));
				if(bar == null) continue;
				bar.Visible = (bool)element.Attribute("Visible");
				bar.DockRow = (int)element.Attribute("DockRow");
				bar.DockCol = (int)element.Attribute("DockCol");
			}
			UpdateDockControls();
		}
		internal void UpdateDockControls() {
			foreach(StandaloneBarDockControl dock in DockControls.OfType<StandaloneBarDockControl>()) {
				dock.Manager = this;
				if(!IsCustomizing) dock.ShowBars(Bars.Where(b => b.StandaloneBarDockControl == dock && b.Visible).OrderBy(b => b.DockRow).ThenBy(b => b.DockCol));
			}
		}
	}

	// Shows its visible bars as standard tool strips.
	public class StandaloneBarDockControl : FlowLayoutPanel {
		public StandaloneBarDockControl() { AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink; }
		public bool AllowTransparency { get; set; }
		public BarManager Manager { get; internal set; }
		internal void ShowBars(IEnumerable<Bar> bars) {
			foreach(Control control in Controls.Cast<Control>().ToList()) control.Dispose();
			foreach(Bar bar in bars) {
				var strip = new ToolStrip { Name = bar.BarName, GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.None, Font = Font };
				foreach(BarItemLink link in bar.ItemLinks) {
					BarItem item = link.Item;
					item.UpdateState();
					ToolStripButton button = item.CreateButton();
					button.Enabled = item.Enabled;
					strip.Items.Add(button);
				}
				Controls.Add(strip);
			}
		}
	}
}

namespace DevExpress.XtraBars.Ribbon {
	public class RibbonPageGroup {
		public RibbonPageGroup() { ShowCaptionButton = true; ItemLinks = new BarItemLinkCollection(); }
		public RibbonPageGroup(string text) : this() { Text = text; }
		public string Text { get; set; }
		public bool ShowCaptionButton { get; set; }
		public BarItemLinkCollection ItemLinks { get; private set; }
	}
	public class RibbonPageGroupCollection : Collection<RibbonPageGroup> { }
	public class RibbonPage {
		public RibbonPage() { Visible = true; Groups = new RibbonPageGroupCollection(); }
		public RibbonPage(string text) : this() { Text = text; }
		public string Text { get; set; }
		public bool Visible { get; set; }
		public RibbonPageGroupCollection Groups { get; private set; }
		public RibbonPageCategory Category { get; internal set; }
		public override string ToString() { return Text; }
	}
	// The pages of a category: a page added to one category leaves the one it was in (and moves when added to its own again).
	public class RibbonPageCollection : Collection<RibbonPage> {
		readonly RibbonPageCategory owner;
		public RibbonPageCollection(RibbonPageCategory owner) { this.owner = owner; }
		protected override void InsertItem(int index, RibbonPage item) {
			if(owner != null) {
				int old = IndexOf(item);
				if(old >= 0) { base.RemoveItem(old); if(old < index) index--; }
				else if(item.Category != null) item.Category.Pages.Remove(item);
				item.Category = owner;
			}
			base.InsertItem(index, item);
		}
		protected override void RemoveItem(int index) {
			if(owner != null && this[index].Category == owner) this[index].Category = null;
			base.RemoveItem(index);
		}
	}
	public class RibbonPageCategory {
		public RibbonPageCategory() { Visible = true; Pages = new RibbonPageCollection(this); }
		internal RibbonPageCategory(IEnumerable<RibbonPage> pages) { Visible = true; Pages = new RibbonPageCollection(null); foreach(RibbonPage page in pages) Pages.Add(page); }
		public string Text { get; set; }
		public bool Visible { get; set; }
		public RibbonPageCollection Pages { get; private set; }
		public override string ToString() { return Text; }
	}
	public class RibbonPageCategoryCollection : List<RibbonPageCategory> {
		public RibbonPageCategoryCollection() { }
		public RibbonPageCategoryCollection(IEnumerable<RibbonPageCategory> categories) : base(categories) { }
		public RibbonPageCategory GetCategoryByText(string text) { return this.FirstOrDefault(c => c.Text == text); }
	}

	// Default pages, contextual page categories, and a child ribbon merged in. Inside a control it takes no room; as a window's
	// ribbon it shows the visible pages by category as tabs, and the shown page's items as buttons, brought up to date when idle.
	public class RibbonControl : Control, IDXMenuManager {
		RibbonPage selectedPage;
		ToolStrip tabs, buttons;
		string shown;
		public RibbonControl() {
			DefaultPageCategory = new RibbonPageCategory();
			PageCategories = new RibbonPageCategoryCollection();
			Dock = DockStyle.Top;
			Height = 0;
		}
		public RibbonPageCategory DefaultPageCategory { get; private set; }
		public RibbonPageCollection Pages { get { return DefaultPageCategory.Pages; } }
		public RibbonPageCategoryCollection PageCategories { get; private set; }
		public RibbonControl MergedRibbon { get; private set; }
		// The categories of the merged ribbon and of the ribbons merged into it.
		public RibbonPageCategoryCollection MergedCategories {
			get { return new RibbonPageCategoryCollection(MergedRibbon == null ? Enumerable.Empty<RibbonPageCategory>() : MergedRibbon.PageCategories.Concat(MergedRibbon.MergedCategories)); }
		}
		// Every page: the default ones, then the merged ribbon's.
		public RibbonPageCategory TotalPageCategory {
			get { return new RibbonPageCategory(Pages.Concat(MergedRibbon != null ? MergedRibbon.TotalPageCategory.Pages : Enumerable.Empty<RibbonPage>())); }
		}
		public RibbonPage SelectedPage { get { return selectedPage; } set { selectedPage = value; Invalidate(); } }
		public DefaultBoolean ShowApplicationButton { get; set; }
		public void MergeRibbon(RibbonControl ribbon) { MergedRibbon = ribbon; Invalidate(); }
		public void UnMergeRibbon() { MergedRibbon = null; Invalidate(); }
		IEnumerable<RibbonPageCategory> ShownCategories { get { return PageCategories.Concat(MergedCategories).Where(c => c.Visible); } }
		// The page whose items are shown: the selected one when it is shown, else the first shown page.
		RibbonPage ShownPage {
			get {
				List<RibbonPage> pages = Pages.Concat(ShownCategories.SelectMany(c => c.Pages)).Where(p => p.Visible).ToList();
				return pages.Contains(selectedPage) ? selectedPage : pages.FirstOrDefault();
			}
		}
		// The visible pages by category, as shown.
		public string GetDisplayText() {
			var parts = new List<string> { string.Join(" ", Pages.Where(p => p.Visible).Select(PageText)) };
			foreach(RibbonPageCategory category in ShownCategories)
				parts.Add(category.Text + ": " + string.Join(" ", category.Pages.Where(p => p.Visible).Select(PageText)));
			return string.Join(" | ", parts.Where(p => p.Length > 0));
		}
		string PageText(RibbonPage page) { return page == selectedPage ? "[" + page.Text + "]" : page.Text; }
		// Makes this a window's ribbon: the tab strip over the button strip.
		internal void ShowInWindow() {
			if(tabs != null) return;
			Controls.Add(buttons = new ToolStrip { Name = "Items", GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top });
			Controls.Add(tabs = new ToolStrip { Name = "Pages", GripStyle = ToolStripGripStyle.Hidden, Dock = DockStyle.Top });
			Height = tabs.Height + buttons.Height;
			Application.Idle += Application_Idle;
		}
		void Application_Idle(object sender, EventArgs e) { if(Visible && !IsDisposed) UpdateStrips(); }
		// Rebuilds the strips when what is shown has changed; the buttons' enabled state follows their items.
		void UpdateStrips() {
			string text = GetDisplayText();
			if(text != shown) {
				shown = text;
				RibbonPage current = ShownPage;
				tabs.Items.Clear();
				buttons.Items.Clear();
				AddTabs(null, Pages, current);
				foreach(RibbonPageCategory category in ShownCategories) AddTabs(category.Text, category.Pages, current);
				if(current != null) foreach(RibbonPageGroup group in current.Groups) {
					if(buttons.Items.Count > 0) buttons.Items.Add(new ToolStripSeparator());
					foreach(BarItemLink link in group.ItemLinks) buttons.Items.Add(link.Item.CreateButton());
				}
			}
			foreach(ToolStripItem button in buttons.Items) {
				var item = button.Tag as BarItem;
				if(item != null) { item.UpdateState(); button.Enabled = item.Enabled; }
			}
		}
		void AddTabs(string category, IEnumerable<RibbonPage> pages, RibbonPage current) {
			if(category != null) tabs.Items.Add(new ToolStripLabel(category + ":"));
			foreach(RibbonPage page in pages.Where(p => p.Visible)) {
				RibbonPage tabPage = page;
				var tab = new ToolStripButton(page.Text) { Checked = page == current };
				tab.Click += (s, e) => { SelectedPage = tabPage; UpdateStrips(); };
				tabs.Items.Add(tab);
			}
		}
		protected override void Dispose(bool disposing) {
			if(tabs != null) Application.Idle -= Application_Idle;
			base.Dispose(disposing);
		}
	}

	public class RibbonForm : Form, IFrameTemplate {
		RibbonControl ribbon;
		public RibbonControl Ribbon {
			get { return ribbon; }
			set { ribbon = value; if(ribbon != null) ribbon.ShowInWindow(); }
		}
		// An MDI parent's ribbon has the active child's ribbon merged in; a closed child's ribbon leaves it.
		protected override void OnMdiChildActivate(EventArgs e) {
			MergeActiveChild();
			base.OnMdiChildActivate(e);
		}
		void MergeActiveChild() {
			var child = ActiveMdiChild as RibbonForm;
			if(Ribbon != null && child != null && child.Ribbon != null && !child.IsDisposed) {
				Ribbon.MergeRibbon(child.Ribbon);
				child.Ribbon.Visible = false;
				child.FormClosed -= Child_FormClosed;
				child.FormClosed += Child_FormClosed;
			}
			else if(Ribbon != null) Ribbon.UnMergeRibbon();
		}
		void Child_FormClosed(object sender, FormClosedEventArgs e) {
			if(Ribbon == null || Ribbon.MergedRibbon != ((RibbonForm)sender).Ribbon) return;
			Ribbon.UnMergeRibbon();
			if(IsHandleCreated) BeginInvoke(new Action(MergeActiveChild));
		}
	}
	public class RibbonStatusBar : Control {
		public RibbonStatusBar(RibbonControl ribbon) { Ribbon = ribbon; Dock = DockStyle.Bottom; Height = 4; }
		public RibbonControl Ribbon { get; private set; }
	}
}

namespace DevExpress.XtraBars.Commands.Ribbon {
	// A contextual category whose pages run commands of one control type.
	public class ControlCommandBasedRibbonPageCategory<TControl, TCommandId> : DevExpress.XtraBars.Ribbon.RibbonPageCategory { }
}

namespace DevExpress.XtraBars.Docking2010.Views {
	public class BaseDocument { public Control Control { get; set; } }
	public class DocumentEventArgs : EventArgs {
		public DocumentEventArgs(BaseDocument document) { Document = document; }
		public BaseDocument Document { get; private set; }
	}
	public delegate void DocumentEventHandler(object sender, DocumentEventArgs e);
	// The documents (MDI children) of a document manager; one is active at a time.
	public class BaseView {
		public BaseDocument ActiveDocument { get; private set; }
		public void ActivateDocument(BaseDocument document) {
			if(document == ActiveDocument) return;
			if(ActiveDocument != null && DocumentDeactivated != null) DocumentDeactivated(this, new DocumentEventArgs(ActiveDocument));
			ActiveDocument = document;
			if(document != null && DocumentActivated != null) DocumentActivated(this, new DocumentEventArgs(document));
		}
		public event DocumentEventHandler DocumentActivated;
		public event DocumentEventHandler DocumentDeactivated;
	}
	public class ViewEventArgs : EventArgs {
		public ViewEventArgs(BaseView view) { View = view; }
		public BaseView View { get; private set; }
	}
	public delegate void ViewEventHandler(object sender, ViewEventArgs e);
}

namespace DevExpress.XtraBars.Docking2010 {
	using DevExpress.XtraBars.Docking2010.Views;
	public class DocumentManager {
		BaseView view;
		public BaseView View {
			get { return view; }
			set { view = value; if(ViewChanged != null) ViewChanged(this, new ViewEventArgs(value)); }
		}
		public event ViewEventHandler ViewChanged;
	}
}

namespace DevExpress.ExpressApp.Templates {
	// A main window that shows views as MDI documents.
	public interface IDocumentsHostWindow {
		DevExpress.XtraBars.Docking2010.DocumentManager DocumentManager { get; }
	}
}
