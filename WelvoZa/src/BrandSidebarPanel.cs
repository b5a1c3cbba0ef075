/*
 * The wizard's dark navy left panel. Its labels are transparent, so they show this colour; the
 * separator line on it is the lighter navy (30, 58, 95).
 */
using System.Drawing;
using System.Windows.Forms;

namespace WelvoZa {
    internal class BrandSidebarPanel : Panel {
        public BrandSidebarPanel() {
            this.BackColor = Color.FromArgb(15, 23, 42);
            this.DoubleBuffered = true;
        }
    }
}
