/*
 * Strips SVG icons from rich edit popup menus and suppresses default SVG images while a callback
 * runs, but only when the static Active flag is set; with it off, every entry point just passes
 * through. The flag is shared process-wide and is checked when a control is attached, so it must
 * be set before attaching.
 */
using DevExpress.Utils.Svg;
using DevExpress.XtraEditors;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.Menu;
using System;
using System.Drawing;

namespace DevExpress.ExpressApp.Office.Win {
    internal class SVGIconsRemover {
        private static bool active;
        public static bool Active {
            get { return active; }
            set { active = value; }
        }
        public static void AttachRemover(RichEditControl control) {
            if(Active) {
                SVGIconsRemover remover = new SVGIconsRemover();
                remover.Attach(control);
            }
        }
        public static T Execute<T>(Func<T> action) {
            if(Active) {
                // The global setting is switched off only for this call and restored in finally,
                // so an exception from action cannot leave it disabled.
                var oldValue = WindowsFormsSettings.AllowDefaultSvgImages;
                WindowsFormsSettings.AllowDefaultSvgImages = DevExpress.Utils.DefaultBoolean.False;
                try {
                    return action();
                } finally {
                    WindowsFormsSettings.AllowDefaultSvgImages = oldValue;
                }
            }
            else {
                return action();
            }
        }
        public void Attach(RichEditControl control) {
            if(Active) {
                DevExpress.ExpressApp.Utils.Guard.ArgumentNotNull(control, "RichEditControl");
                // Removing before adding keeps this instance subscribed once, even if Attach runs
                // twice on the same control.
                control.PopupMenuShowing -= new PopupMenuShowingEventHandler(Control_PopupMenuShowing);
                control.PopupMenuShowing += new PopupMenuShowingEventHandler(Control_PopupMenuShowing);
            }
        }
        private void Control_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e) {
            RemoveSVGIcons(e.Menu);
        }
        internal static void RemoveSVGIcons(RichEditPopupMenu menu) {
            foreach(DevExpress.Utils.Menu.DXMenuItem menuItem in menu.Items) {
                menuItem.ImageOptions.SvgImage = null;
                menuItem.ImageOptions.SvgImageSize = Size.Empty;
            }
        }
    }
}
