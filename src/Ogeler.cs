/*
 * Provides three owner-drawn UI pieces. The first is a sidebar menu entry with hover and selection
 * highlighting and a red count badge. The second is an info card that paints an icon in a tinted
 * circle plus three lines of text on top of the Kart base painting. The third is a pair of helpers
 * that build a details-view ListView and stretch its last column to fill the remaining width on
 * every resize.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DorviVik.Antivirus
{
    // ================= Sol kenar çubuğu ==================
    public class MenuOgesi : Control
    {
        public SimgeTuru Simge;
        public bool Secili;
        public int Rozet;
        /// <summary>
        /// Hover flag set by the mouse enter and leave handlers; together with Secili it decides
        /// whether the rounded highlight is painted.
        /// </summary>
        bool _ustunde;

        public MenuOgesi(string metin, SimgeTuru s)
        {
            Text = metin; Simge = s;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint
                     | ControlStyles.OptimizedDoubleBuffer, true);
            Height = Tema.D(46); Dock = DockStyle.Top; Cursor = Cursors.Hand;
            Font = Tema.Govde.Value; BackColor = Tema.Kenar;
            // TabStop combined with OnKeyDown lets keyboard users reach the item and activate it
            // with Enter or Space, which raises the same Click event as the mouse does.
            TabStop = true;
        }
        protected override void OnMouseEnter(EventArgs e) { _ustunde = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { _ustunde = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space) OnClick(EventArgs.Empty);
            base.OnKeyDown(e);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics; Tema.Kaliteli(g);
            // The whole surface is cleared to the sidebar colour first, because with
            // AllPaintingInWmPaint and UserPaint the background is not erased separately.
            g.Clear(Tema.Kenar);
            RectangleF r = new RectangleF(Tema.D(10), Tema.D(3), Width - Tema.D(20), Height - Tema.D(6));
            // The highlight pill is inset 10 scaled pixels at the sides and 3 at the top and
            // bottom. When the item is both selected and hovered, the selection colour wins.
            if (Secili || _ustunde)
                using (GraphicsPath p = Tema.Yuvarlak(r, Tema.D(8)))
                using (SolidBrush b = new SolidBrush(Secili ? Tema.KenarSecili : Color.FromArgb(40, 33, 37))) g.FillPath(b, p);
            // A selected item also gets a narrow red bar at the pill's left edge, inset 13 scaled
            // pixels from the top and bottom.
            if (Secili)
                using (SolidBrush b = new SolidBrush(Tema.Kirmizi))
                using (GraphicsPath p = Tema.Yuvarlak(new RectangleF(Tema.D(10), Tema.D(13), Tema.D(4), Height - Tema.D(26)), Tema.D(2))) g.FillPath(b, p);
            int sim = Tema.D(20);
            Color yaziRengi = Secili ? Color.White : Tema.KenarYazi;
            Cizim.Simge(g, Simge, new RectangleF(Tema.D(26), (Height - sim) / 2f, sim, sim),
                Secili ? Color.FromArgb(255, 120, 135) : Tema.KenarYazi, 1.8f);
            // A bold font is created only for the selected state and is disposed by the using
            // block; using with null is allowed. Otherwise the control's own Font is drawn and is
            // not disposed here.
            using (Font f = Secili ? Tema.Yazi(10f, FontStyle.Bold) : null)
                TextRenderer.DrawText(g, Text, f ?? Font, new Rectangle(Tema.D(56), 0, Width - Tema.D(90), Height), yaziRengi,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            if (Rozet > 0)
            {
                // The badge text is capped: for example, 150 shows "99+". A count of zero or below
                // draws no badge at all.
                string rt = Rozet > 99 ? "99+" : Rozet.ToString();
                Size ts = TextRenderer.MeasureText(rt, Tema.Kucuk.Value);
                // The badge sits 22 scaled pixels from the right edge, is the text width plus 10
                // wide and 20 tall, and is centred vertically. A corner radius of half the height
                // turns it into a pill.
                RectangleF rr = new RectangleF(Width - Tema.D(22) - ts.Width, (Height - Tema.D(20)) / 2f, ts.Width + Tema.D(10), Tema.D(20));
                using (GraphicsPath p = Tema.Yuvarlak(rr, rr.Height / 2)) using (SolidBrush b = new SolidBrush(Tema.Kirmizi)) g.FillPath(b, p);
                TextRenderer.DrawText(g, rt, Tema.Kucuk.Value, Rectangle.Round(rr), Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }
    }

    // ================= Bilgi kartı ==================
    public class BilgiKarti : Kart
    {
        public SimgeTuru Simge; public Color SimgeRengi = Tema.Kirmizi;
        public string Baslik = "", Deger = "", Alt = "";

        /// <summary>
        /// MinimumSize keeps enough room for the icon circle and the three text lines painted below
        /// it.
        /// </summary>
        public BilgiKarti(string baslik, SimgeTuru s) { Baslik = baslik; Simge = s; MinimumSize = new Size(Tema.D(150), Tema.D(128)); }
        public void Ayarla(string deger, string alt, Color renk) { Deger = deger; Alt = alt; SimgeRengi = renk; Invalidate(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The base Kart painting runs first so that the icon and text are drawn over it.
            base.OnPaint(e);
            Graphics g = e.Graphics; Tema.Kaliteli(g);
            int p = Tema.D(16), sim = Tema.D(34);
            // The icon's own colour at alpha 28 fills the circle behind the icon. The icon itself
            // is inset 7 scaled pixels on each side of the circle.
            using (SolidBrush b = new SolidBrush(Color.FromArgb(28, SimgeRengi))) g.FillEllipse(b, p, p, sim, sim);
            Cizim.Simge(g, Simge, new RectangleF(p + Tema.D(7), p + Tema.D(7), sim - Tema.D(14), sim - Tema.D(14)), SimgeRengi, 2f);
            int x = p, y = p + sim + Tema.D(10), w = Width - 2 * p;
            TextFormatFlags fl = TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine;
            // Line heights come from a fixed sample string rather than the actual values, so an
            // empty Baslik, Deger or Alt still keeps the lines below it in place.
            int h1 = TextRenderer.MeasureText("Ağ", Tema.Kucuk.Value).Height;
            TextRenderer.DrawText(g, Baslik, Tema.Kucuk.Value, new Rectangle(x, y, w, h1), Tema.Gri, fl); y += h1 + Tema.D(2);
            int h2 = TextRenderer.MeasureText("Ağ", Tema.KartBaslik.Value).Height;
            TextRenderer.DrawText(g, Deger, Tema.KartBaslik.Value, new Rectangle(x, y, w, h2), Tema.Murekkep, fl); y += h2 + Tema.D(1);
            TextRenderer.DrawText(g, Alt, Tema.Kucuk.Value, new Rectangle(x, y, w, h1), Tema.Gri, fl);
        }
    }

    // ================= Liste yardımcıları ==================
    public static class ListeYardimcisi
    {
        /// <summary>
        /// A negative width in a column tuple becomes -2, which tells the ListView to size that
        /// column to its header. Any other width is scaled through Tema.D.
        /// </summary>
        public static ListView Yeni(params (string ad, int gen)[] sutunlar)
        {
            ListView lv = new ListView
            {
                View = View.Details, FullRowSelect = true, HideSelection = false, BorderStyle = BorderStyle.None,
                Font = Tema.Govde.Value, Dock = DockStyle.Fill, HeaderStyle = ColumnHeaderStyle.Nonclickable,
                ShowItemToolTips = true
            };
            foreach (var c in sutunlar) lv.Columns.Add(c.ad, c.gen < 0 ? -2 : Tema.D(c.gen));
            // Tema.Gezgin runs each time the list's window handle is created rather than at
            // construction time.
            lv.HandleCreated += (o, e) => Tema.Gezgin(lv);
            lv.Resize += (o, e) => SonSutunuDoldur(lv);
            return lv;
        }
        /// <summary>
        /// Sums the widths of every column except the last and gives the remainder, minus 2 pixels,
        /// to the last column. For example, a 600-pixel client area with columns of 200 and 150
        /// sets the last column to 248. If the remainder is not above 120 scaled pixels, the last
        /// column is left unchanged.
        /// </summary>
        public static void SonSutunuDoldur(ListView lv)
        {
            if (lv.Columns.Count == 0) return;
            int toplam = 0;
            for (int i = 0; i < lv.Columns.Count - 1; i++) toplam += lv.Columns[i].Width;
            int kalan = lv.ClientSize.Width - toplam - 2;
            if (kalan > Tema.D(120)) lv.Columns[lv.Columns.Count - 1].Width = kalan;
        }
    }
}
