/*
 * Sayfa is the base panel for AnaForm's pages: it fills its parent, keeps the form for subclasses
 * and offers Yenile as an override point. Labels registered with Sar get a MaximumSize width tied
 * to the inner width, which is applied at once and again on every resize. If the width is not yet
 * positive, nothing is applied until OnResize. BaslikOlustur builds a self-sizing header that
 * registers its description this way, and DugmeSirasi makes a bottom-docked button row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace DorviVik.Antivirus
{
    public abstract class Sayfa : Panel
    {
        protected readonly AnaForm F;
        // İçerik genişliğine göre katlanan etiketler ve her birinin genişlikten düşülecek payı.
        protected readonly List<KeyValuePair<Label, int>> Sarililar = new List<KeyValuePair<Label, int>>();

        protected Sayfa(AnaForm f)
        {
            F = f;
            Dock = DockStyle.Fill;
            BackColor = Tema.Kagit;
            Padding = new Padding(Tema.D(28), Tema.D(22), Tema.D(28), Tema.D(22));
        }

        /// <summary>
        /// The base version does nothing; subclasses override it to reload their content.
        /// </summary>
        public virtual void Yenile() { }

        // Etiketin en geniş boyutunu sayfanın iç genişliğine bağlar; metin bu genişlikte satırlara katlanır.
        protected void Sar(Label e, int eksik)
        {
            Sarililar.Add(new KeyValuePair<Label, int>(e, eksik));
            SarGuncelle();
        }

        /// <summary>
        /// Subclasses may override this to change which width the wrapped labels follow.
        /// </summary>
        protected virtual int IcGenislik { get { return ClientSize.Width - Padding.Horizontal; } }

        protected void SarGuncelle()
        {
            int en = IcGenislik;
            if (en <= 0) return;
            foreach (KeyValuePair<Label, int> p in Sarililar)
            {
                // The width is the inner width minus the label's margin, never below Tema.D(160);
                // e.g. 500 − 12 gives 488. Height 0 leaves the height unlimited.
                var boyut = new Size(Math.Max(Tema.D(160), en - p.Value), 0);
                // Boyut değişmediyse düzen tekrarlanmaz (sonsuz düzen döngülerine karşı).
                if (p.Key.MaximumSize != boyut)
                {
                    p.Key.MaximumSize = boyut;
                    // The parent relays out so the containers reflow around the label's new size.
                    p.Key.Parent?.PerformLayout();
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            SarGuncelle();
        }

        // Denetimleri alt alta dizer ve panel yüksekliğini içeriğe göre ayarlar.
        private class BaslikPaneli : Panel
        {
            protected override void OnLayout(LayoutEventArgs e)
            {
                int y = 0;
                foreach (Control c in Controls)
                {
                    Size boyut = c.GetPreferredSize(new Size(Width, 0));
                    // Each child sits at x 0 at its preferred size, clipped to the panel width, at
                    // least 1. The running y adds each height plus Tema.D(2), and the panel height
                    // becomes the total plus Tema.D(12). Setting Height triggers another layout,
                    // and the equality check ends that loop.
                    c.SetBounds(0, y, Math.Min(boyut.Width, Math.Max(1, Width)), boyut.Height);
                    y += boyut.Height + Tema.D(2);
                }
                int gerekli = y + Tema.D(12);
                if (Height != gerekli)
                {
                    Height = gerekli;
                    // Yükseklik değişince üstteki düzen, geçerli düzen turu bittikten sonra yenilenir.
                    if (IsHandleCreated)
                        BeginInvoke((Action)(() => Parent?.PerformLayout()));
                }
            }
        }

        protected Control BaslikOlustur(string baslik, string aciklama)
        {
            // Başlık ve açıklama, genişliği bu panelce verilen etiketler olarak alt alta dizilir.
            var alan = new BaslikPaneli { Dock = DockStyle.Top, BackColor = Color.Transparent, Margin = new Padding(0) };
            alan.Controls.Add(new Etiket(baslik, Tema.Baslik.Value) { Margin = new Padding(0) });
            if (!string.IsNullOrEmpty(aciklama))
            {
                var n = new Etiket(aciklama, Tema.Govde.Value, Tema.Gri) { Margin = new Padding(0) };
                alan.Controls.Add(n);
                Sar(n, Tema.D(12));
            }
            return alan;
        }

        protected static FlowLayoutPanel DugmeSirasi()
        {
            // Each call returns a new row docked at the bottom that grows and shrinks with its
            // buttons and wraps them to more rows when narrow; the caller adds it to the page.
            return new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = true,
                BackColor = Color.Transparent,
                Padding = new Padding(0, Tema.D(12), 0, 0),
                Margin = new Padding(0)
            };
        }
    }
}
