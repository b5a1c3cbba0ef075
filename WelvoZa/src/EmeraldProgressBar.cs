/*
 * A flat progress bar drawn by hand: a light grey track with an emerald fill for Value percent.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WelvoZa {
    internal class EmeraldProgressBar : Control {
        int value;

        public EmeraldProgressBar() {
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.ResizeRedraw, true);
        }

        /// <summary>Percent filled, 0 to 100; setting it redraws the bar.</summary>
        public int Value {
            get { return value; }
            set { this.value = Math.Max(0, Math.Min(100, value)); Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e) {
            e.Graphics.Clear(Color.FromArgb(226, 232, 240));
            int fill = Width * value / 100;
            if (fill > 0) {
                using (var brush = new SolidBrush(Color.FromArgb(16, 185, 129))) e.Graphics.FillRectangle(brush, 0, 0, fill, Height);
            }
        }
    }
}
