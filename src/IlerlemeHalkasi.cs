/*
 * Draws a circular progress ring with two lines of centred text inside it. In determinate mode it
 * draws an arc from the top whose sweep follows a ratio clamped to 0–1. In indeterminate mode a
 * fixed 70-degree arc spins, driven by a 30 ms timer. Ayarla sets all of this state in one call.
 * Both Ayarla and OnVisibleChanged recompute whether the timer runs, so it ticks only while the
 * ring is indeterminate and visible.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DorviVik.Antivirus
{
    // ================= İlerleme halkası ==================
    public class IlerlemeHalkasi : Control
    {
        float _oran;
        bool _belirsiz;
        /// <summary>
        /// Start angle of the spinning arc in degrees. Each tick adds 6 and wraps at 360, so one
        /// full turn takes 60 ticks.
        /// </summary>
        float _faz;
        string _ortaYazi = "", _altYazi = "";
        public Color Renk = Tema.Kirmizi;
        readonly System.Windows.Forms.Timer _t = new System.Windows.Forms.Timer { Interval = 30 };

        public IlerlemeHalkasi()
        {
            // SupportsTransparentBackColor is needed for the transparent BackColor set below, and
            // double buffering keeps the repaint on every timer tick from flickering.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor
                     | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            _t.Tick += (s, e) => { _faz = (_faz + 6) % 360; Invalidate(); };
        }
        public void Ayarla(float oran, string orta, string alt, bool belirsiz)
        {
            // Out-of-range ratios are clamped rather than rejected: 1.3 becomes 1 and -0.2 becomes
            // 0. Null texts become empty strings so painting can measure them.
            _oran = Math.Max(0, Math.Min(1, oran));
            _ortaYazi = orta ?? ""; _altYazi = alt ?? ""; _belirsiz = belirsiz;
            _t.Enabled = belirsiz && Visible;
            Invalidate();
        }
        protected override void OnVisibleChanged(EventArgs e) { _t.Enabled = _belirsiz && Visible; base.OnVisibleChanged(e); }
        protected override void Dispose(bool disposing)
        {
            if (disposing) _t.Dispose();
            base.Dispose(disposing);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics; Tema.Kaliteli(g);
            // The ring's diameter is the smaller side minus a margin, so the stroke, which is
            // centred on the path, stays inside the control. The square is then centred in the
            // client area.
            float b = Math.Min(Width, Height) - Tema.D(16);
            RectangleF r = new RectangleF((Width - b) / 2f, (Height - b) / 2f, b, b);
            float kal = Tema.Df(12);
            using (Pen p = new Pen(Color.FromArgb(236, 228, 218), kal)) g.DrawEllipse(p, r);
            using (Pen a = new Pen(Renk, kal) { StartCap = LineCap.Round, EndCap = LineCap.Round })
            {
                // In GDI+, -90 degrees is twelve o'clock and angles run clockwise. For example, a
                // ratio of 0.25 sweeps 90 degrees to three o'clock. Max(1, …) keeps a tiny nonzero
                // ratio visible as a one-degree sweep, while zero draws no arc.
                if (_belirsiz) g.DrawArc(a, r, _faz - 90, 70);
                else if (_oran > 0) g.DrawArc(a, r, -90, Math.Max(1, 360 * _oran));
            }
            using (Font f1 = Tema.Yazi(22, FontStyle.Bold), f2 = Tema.Yazi(9.5f))
            {
                Size s1 = TextRenderer.MeasureText(_ortaYazi, f1);
                Size s2 = TextRenderer.MeasureText(_altYazi, f2);
                // Both text lines are stacked and centred vertically as one block inside the ring,
                // and inset horizontally by 14 scaled pixels on each side.
                float y0 = r.Y + (r.Height - s1.Height - s2.Height) / 2;
                Rectangle r1 = new Rectangle((int)(r.X + Tema.D(14)), (int)y0, (int)(r.Width - Tema.D(28)), s1.Height);
                TextRenderer.DrawText(g, _ortaYazi, f1, r1, Tema.Murekkep, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix);
                TextRenderer.DrawText(g, _altYazi, f2, new Rectangle(r1.X, r1.Bottom, r1.Width, s2.Height), Tema.Gri,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
        }
    }
}
