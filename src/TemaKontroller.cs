/*
 * Custom-drawn WinForms controls that take their colours, fonts, rounded paths and drawing quality
 * from Tema, and their sizes from Tema.D. Most of them turn on user painting with double
 * buffering. They keep hover, press and focus in private flags, and each event handler calls
 * Invalidate so OnPaint redraws from those flags. Etiket replaces Label's own layout with a cached
 * greedy word wrapper, and both GetPreferredSize and OnPaint use its line list, so the measured
 * size and the drawn text agree. AyarSatiri places two Etiket controls and an Anahtar in a
 * two-column table and recomputes the labels' wrap widths on every resize.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DorviVik.Antivirus {

    /// <summary>
    /// Rounded button that sizes its width to its text and optional icon, and raises Click from the
    /// mouse or from Enter or Space.
    /// </summary>
    public class Dugme : Control {
        /// <summary>
        /// Chooses the palette in OnPaint; any value without its own case gets the white bordered
        /// look from the default branch.
        /// </summary>
        public DugmeTuru Tur;
        public SimgeTuru? Simge;
        private bool _ustunde;
        private bool _basili;
        public Dugme(string metin, DugmeTuru tur = DugmeTuru.Birincil, SimgeTuru? simge = null) {
            Text = metin;
            Tur = tur;
            Simge = simge;
            // Background erasing is merged into WM_PAINT, and OnPaint draws every visible pixel,
            // which avoids flicker; SupportsTransparentBackColor is required for the Transparent
            // BackColor set below.
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor
                     | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Font = Tema.GovdeKalin.Value; Cursor = Cursors.Hand; Height = Tema.D(38);
            Margin = new Padding(0, 0, Tema.D(10), Tema.D(8));
            BackColor = Color.Transparent;
            // Runs after Font is assigned because the measurement depends on it; the proposed size
            // is ignored.
            Width = GetPreferredSize(Size.Empty).Width;
            TabStop = true;
        }

        public override Size GetPreferredSize(Size proposedSize) {
            // Width is text width plus D(36) of side padding, plus D(26) when there is an icon,
            // which matches the D(18) icon and D(8) gap in OnPaint; height is always D(38).
            return new Size(TextRenderer.MeasureText(Text ?? "", Font).Width + Tema.D(36)
                            + (Simge.HasValue ? Tema.D(26) : 0), Tema.D(38));
        }
        /// <summary>
        /// Any text change recomputes the width, so a button never keeps a stale size.
        /// </summary>
        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Width = GetPreferredSize(Size.Empty).Width; Invalidate(); }
        protected override void OnMouseEnter(EventArgs e) { _ustunde = true; Invalidate(); base.OnMouseEnter(e); }
        /// <summary>
        /// Pressed is cleared here too, so dragging off the button and releasing outside does not
        /// leave it drawn pressed.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e) { _ustunde = false; _basili = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { _basili = true; Invalidate(); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { _basili = false; Invalidate(); base.OnMouseUp(e); }
        protected override void OnEnabledChanged(EventArgs e) { Invalidate(); base.OnEnabledChanged(e); }
        protected override void OnKeyDown(KeyEventArgs e) {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space) OnClick(EventArgs.Empty);
            base.OnKeyDown(e);
        }
        protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
        protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }
        protected override void OnPaint(PaintEventArgs e) {
            Graphics g = e.Graphics;
            Tema.Kaliteli(g);
            // The half-pixel inset puts a 1 px pen on pixel centres, and subtracting 1.5 keeps the
            // right and bottom edges inside the control.
            RectangleF r = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);

            Color zemin, yaz, kenar;
            // Only Birincil has a pressed colour; the other kinds only react to hover. Hayalet is
            // transparent with no border until hovered.
            switch (Tur) {
                case DugmeTuru.Birincil: zemin = _basili ? Tema.KoyuKirmizi : _ustunde ? Color.FromArgb(176, 14, 40) : Tema.Kirmizi; yaz = Color.White; kenar = zemin; break;
                case DugmeTuru.Tehlike: zemin = _ustunde ? Color.FromArgb(250, 224, 228) : Color.White; yaz = Tema.KoyuKirmizi; kenar = Color.FromArgb(230, 170, 178); break;
                case DugmeTuru.Hayalet: zemin = _ustunde ? Color.FromArgb(240, 233, 223) : Color.Transparent; yaz = Tema.Murekkep; kenar = Color.Transparent; break;
                default:                zemin = _ustunde ? Color.FromArgb(250, 246, 240) : Color.White; yaz = Tema.Murekkep; kenar = Tema.Cizgi; break;
            }
            // A disabled button overrides fill and text colour but keeps the border colour chosen
            // above.
            if (!Enabled) { zemin = Tur == DugmeTuru.Birincil ? Color.FromArgb(226, 170, 178) : Color.FromArgb(245, 242, 238); yaz = Tur == DugmeTuru.Birincil ? Color.White : Tema.AcikGri; }

            using (GraphicsPath yol = Tema.Yuvarlak(r, Tema.D(8))) {
                // Fully transparent fills or borders are skipped, so Hayalet at rest draws nothing
                // but its icon and text.
                if (zemin.A > 0) using (SolidBrush b = new SolidBrush(zemin)) g.FillPath(b, yol);
                if (kenar.A > 0) using (Pen k = new Pen(kenar)) g.DrawPath(k, yol);
                // The gold focus ring appears only when Windows shows focus cues, which normally
                // means after keyboard navigation.
                if (Focused && ShowFocusCues)
                    using (Pen odak = new Pen(Tema.Altin, 2f)) g.DrawPath(odak, yol);
            }
            // The icon sits D(18) from the left and is vertically centred; the text then starts
            // after the icon plus a D(8) gap.
            int x = Tema.D(18);
            if (Simge.HasValue) {
                int b = Tema.D(18);
                Cizim.Simge(g, Simge.Value, new RectangleF(x, (Height - b) / 2f, b, b), yaz, 2f);
                x += b + Tema.D(8);
            }
            // The text box ends D(14) before the right edge. EndEllipsis trims the text if Width
            // was set below the preferred width, and NoPrefix shows '&' literally.
            Rectangle metin = new Rectangle(x, 0, Width - x - Tema.D(14), Height);
            TextRenderer.DrawText(g, Text, Font, metin, yaz, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
        }
    }

    /// <summary>
    /// Panel painted as a rounded card, with an optional coloured strip Serit down its left edge.
    /// </summary>
    public class Kart : Panel {
        public Color Zemin = Tema.Kart;
        public Color Kenar = Tema.Cizgi;
        public Color? Serit;
        public Kart() {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // The corners outside the rounded path keep this background colour.
            BackColor = Tema.Kagit;
            Padding = new Padding(Tema.D(18));
        }
        protected override void OnPaint(PaintEventArgs e) {
            Graphics g = e.Graphics;
            Tema.Kaliteli(g);
            RectangleF r = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
            using (GraphicsPath yol = Tema.Yuvarlak(r, Tema.D(12))) {
                using (SolidBrush z = new SolidBrush(Zemin)) g.FillPath(z, yol);
                if (Serit.HasValue) {
                    // The graphics state is saved and restored so the clip to the rounded path
                    // shapes only the strip, and the border drawn afterwards is not clipped.
                    GraphicsState durum = g.Save();
                    g.SetClip(yol);
                    using (SolidBrush s = new SolidBrush(Serit.Value))
                        g.FillRectangle(s, 0, 0, Tema.D(5), Height);
                    g.Restore(durum);
                }
                // The border is drawn last so it lies on top of the strip.
                using (Pen k = new Pen(Kenar)) g.DrawPath(k, yol);
            }
            // Calling base raises the Paint event, so handlers attached to the card can draw over
            // it.
            base.OnPaint(e);
        }
    }

    /// <summary>
    /// Label whose AutoSize layout and painting are replaced by its own wrapper; with AutoSize off
    /// or AutoEllipsis on, it falls back to plain Label behaviour.
    /// </summary>
    public class Etiket : Label {
        /// <summary>
        /// Single line, no padding and no clipping, so the widths measured in Gen match exactly
        /// what OnPaint draws.
        /// </summary>
        private const TextFormatFlags Tek = TextFormatFlags.NoClipping | TextFormatFlags.NoPrefix
                                            | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;
        // Kendi satır sarıcımız: sınırsız ölçülür, önbellekli
        private string _sonMetin;
        /// <summary>
        /// Cache key for the wrapped lines: the text, the font instance and the wrap width they
        /// were computed with.
        /// </summary>
        private Font _sonFont;
        private List<string> _satirlar;
        /// <summary>
        /// The cache is also never used while _satirlar is null, which covers the first call.
        /// </summary>
        private int _sonGen = -2;
        public Etiket(string metin, Font f = null, Color? renk = null) {
            Text = metin;
            Font = f ?? Tema.Govde.Value;
            ForeColor = renk ?? Tema.Murekkep;
            AutoSize = true;
            BackColor = Color.Transparent;
            UseMnemonic = false;
            Margin = new Padding(0, 0, 0, Tema.D(4));
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }

        /// <summary>
        /// Line height is measured again on every call, from a two-character sample, with the same
        /// flags as the drawing.
        /// </summary>
        private int SatirYuk { get { return TextRenderer.MeasureText("Ağ", Font, new Size(int.MaxValue, int.MaxValue), Tek).Height; } }
        /// <summary>
        /// An empty string returns 0 without measuring.
        /// </summary>
        private int Gen(string t) { return t.Length == 0 ? 0 : TextRenderer.MeasureText(t, Font, new Size(int.MaxValue, int.MaxValue), Tek).Width; }

        /// <summary>
        /// Greedy wrap: words are added to the current line until the next word would exceed max.
        /// The result is cached until the text, width or font changes.
        /// </summary>
        private List<string> Satirlar(int max) {
            // The font is compared by reference, so assigning a new but equal Font object still
            // forces a rewrap.
            if (_satirlar != null && _sonMetin == Text && _sonGen == max && ReferenceEquals(_sonFont, Font))
                return _satirlar;
            List<string> liste = new List<string>();
            // Removing CR makes CRLF and LF behave the same; every paragraph starts on a new line,
            // even an empty one.
            string[] paragraflar = (Text ?? "").Replace("\r", "").Split('\n');
            foreach (string par in paragraflar) {
                // A max of 0 or less means no wrapping, and a paragraph that already fits is kept
                // whole.
                if (max <= 0 || Gen(par) <= max) { liste.Add(par); continue; }
                string[] sozcukler = par.Split(' ');
                string satir = "";
                foreach (string s in sozcukler) {
                    string aday = satir.Length == 0 ? s : satir + " " + s;
                    // Example with max 100: the words 60 and 50 wide give 60, then "a b" at 115
                    // which is too wide, so "a" is emitted and "b" starts a new line. A single
                    // word wider than max is accepted on an empty line and never broken.
                    if (Gen(aday) <= max || satir.Length == 0) satir = aday;
                    else { liste.Add(satir); satir = s; }
                }
                liste.Add(satir);
            }
            // The cache is stored only after the whole list has been built.
            _sonMetin = Text; _sonGen = max; _sonFont = Font; _satirlar = liste;
            return liste;
        }

        private int SarmaGenisligi {
            // The wrap width is 94% of the maximum width minus horizontal padding and D(4). For
            // example, MaximumSize.Width 300 with no padding gives (296 − D(4) + 4) × 0.94 when
            // D(4) is 4, about 278. It is 0 when no maximum width is set.
            get { return MaximumSize.Width > 0 ? (int)((MaximumSize.Width - Padding.Horizontal - Tema.D(4)) * 0.94) : 0; }
        }

        public override Size GetPreferredSize(Size proposed) {
            if (!AutoSize || AutoEllipsis) return base.GetPreferredSize(proposed);
            var satirlar = Satirlar(SarmaGenisligi);
            int en = 0;
            foreach (string s in satirlar) en = Math.Max(en, Gen(s));
            if (MaximumSize.Width > 0)
                en = Math.Min((int)(en * 1.08) + 2, MaximumSize.Width - Padding.Horizontal);
            // Height is the line count times SatirYuk plus vertical padding; the + 1 gives the
            // width a pixel of slack.
            return new Size(en + Padding.Horizontal + 1, Math.Max(1, satirlar.Count) * SatirYuk + Padding.Vertical);
        }

        /// <summary>
        /// Clearing the cache forces a rewrap even if the text compares equal; Invalidate repaints
        /// with the new lines.
        /// </summary>
        protected override void OnTextChanged(EventArgs e) { _satirlar = null; base.OnTextChanged(e); Invalidate(); }
        protected override void OnFontChanged(EventArgs e) { _satirlar = null; base.OnFontChanged(e); }

        protected override void OnPaint(PaintEventArgs e) {
            // This is the same condition as in GetPreferredSize, so the size and the painting
            // always use the same path.
            if (!AutoSize || AutoEllipsis) { base.OnPaint(e); return; }
            int y = Padding.Top;
            int h = SatirYuk;
            // Disabled labels are painted in Tema.Gri regardless of ForeColor.
            Color renk = Enabled ? ForeColor : Tema.Gri;
            foreach (string s in Satirlar(SarmaGenisligi)) {
                // Lines are left-aligned at the left padding and step down by one line height
                // each, so TextAlign has no effect on this path.
                TextRenderer.DrawText(e.Graphics, s, Font, new Point(Padding.Left, y), renk, Tek);
                y += h;
            }
        }

        /// <summary>Verilen genişliğe göre ölçülür ve sarar; uzun metinle aşırı genişleyemez.</summary>
        public static Etiket Sarili(string metin, int genislik, Font f = null, Color? renk = null) {
            // A height of 0 in MaximumSize leaves the height unlimited, so only the width is
            // bounded.
            return new Etiket(metin, f, renk) { MaximumSize = new Size(genislik, 0) };
        }
    }

    /// <summary>Uzun metni tek satırda kısaltarak çizen etiket; yol kipinde ortadan kısaltır.</summary>
    public class SatirEtiketi : Control {
        /// <summary>
        /// When true, PathEllipsis trims the middle of the text so its start and end stay visible;
        /// otherwise the end is trimmed.
        /// </summary>
        public bool Yol;
        public SatirEtiketi(Font f, Color renk) {
            Font = f; ForeColor = renk;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor
                     | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            // The height is fixed here from the constructor font and is not updated if Font
            // changes later.
            Height = TextRenderer.MeasureText("Ağ", f).Height + 2;
        }
        protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }
        protected override void OnPaint(PaintEventArgs e) {
            TextFormatFlags bay = TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix
                                  | (Yol ? TextFormatFlags.PathEllipsis : TextFormatFlags.EndEllipsis);
            TextRenderer.DrawText(e.Graphics, Text ?? "", Font, ClientRectangle, ForeColor, bay);
        }
    }

    /// <summary>Çizilmiş açma/kapama anahtarı.</summary>
    public class Anahtar : Control {
        private bool _acik;
        public event EventHandler Degisti;
        /// <summary>
        /// The setter only repaints, and only on a real change; setting Acik from code never raises
        /// Degisti.
        /// </summary>
        public bool Acik { get { return _acik; } set { if (_acik != value) { _acik = value; Invalidate(); } } }
        public Anahtar() {
            SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor
                     | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            Size = new Size(Tema.D(46), Tema.D(26));
            Cursor = Cursors.Hand;
            BackColor = Color.Transparent;
            TabStop = true;
        }
        /// <summary>
        /// The state is flipped before Degisti fires, so handlers read the new value; the Click
        /// event is raised afterwards.
        /// </summary>
        protected override void OnClick(EventArgs e) { Acik = !Acik; if (Degisti != null) Degisti(this, EventArgs.Empty); base.OnClick(e); }
        /// <summary>
        /// Only Space toggles the switch; Enter does not.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e) { if (e.KeyCode == Keys.Space) OnClick(EventArgs.Empty); base.OnKeyDown(e); }
        protected override void OnGotFocus(EventArgs e) { Invalidate(); base.OnGotFocus(e); }
        protected override void OnLostFocus(EventArgs e) { Invalidate(); base.OnLostFocus(e); }
        protected override void OnPaint(PaintEventArgs e) {
            Graphics g = e.Graphics;
            Tema.Kaliteli(g);
            // The track is inset 1 px so the rounded ends and the focus outline stay inside the
            // bounds.
            RectangleF r = new RectangleF(1, 1, Width - 3, Height - 3);
            using (var yol = Tema.Yuvarlak(r, r.Height / 2f))
            using (SolidBrush z = new SolidBrush(Enabled ? (Acik ? Tema.Yesil : Color.FromArgb(200, 193, 187)) : Color.FromArgb(225, 220, 215)))
                g.FillPath(z, yol);
            // The knob diameter is the track height minus D(6). It is placed D(3) from the right
            // edge when on and D(3) from the left edge when off.
            float top = r.Height - Tema.D(6);
            float x = Acik ? r.Right - top - Tema.D(3) : r.X + Tema.D(3);
            using (SolidBrush b = new SolidBrush(Color.White))
                g.FillEllipse(b, x, r.Y + Tema.D(3), top, top);
            // Unlike Dugme, the focus outline ignores ShowFocusCues and is drawn whenever the
            // switch has focus.
            if (Focused)
                using (Pen p = new Pen(Tema.Altin, 1.5f))
                using (var yol = Tema.Yuvarlak(r, r.Height / 2f))
                    g.DrawPath(p, yol);
        }
    }

    /// <summary>Metni sarılan, anahtarlı ayar satırı: metin asla anahtarı itmez.</summary>
    public class AyarSatiri : TableLayoutPanel {
        /// <summary>
        /// Column 0 takes the full remaining width while column 1 auto-sizes to the switch, so the
        /// text wraps instead of pushing the switch aside.
        /// </summary>
        public readonly Anahtar Anahtar = new Anahtar();
        public AyarSatiri(string baslik, string aciklama, bool deger, Action<bool> degisince) {
            ColumnCount = 2; RowCount = 2; AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Dock = DockStyle.Top; BackColor = Color.Transparent; Margin = new Padding(0, 0, 0, Tema.D(14));
            Padding = new Padding(0);
            ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100)); ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            Etiket b = new Etiket(baslik, Tema.GovdeKalin.Value) { Margin = new Padding(0, 0, Tema.D(12), Tema.D(2)) };
            Etiket a = new Etiket(aciklama, Tema.Kucuk.Value, Tema.Gri) { AutoSize = true, Margin = new Padding(0, 0, Tema.D(12), 0) };
            Controls.Add(b, 0, 0); Controls.Add(a, 0, 1);
            Anahtar.Acik = deger;
            Anahtar.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            Anahtar.Margin = new Padding(0, Tema.D(4), 0, 0);
            // The callback receives the state after the toggle, and runs only for user toggles
            // because it is attached to Degisti.
            Anahtar.Degisti += (s, e) => degisince(Anahtar.Acik);
            Controls.Add(Anahtar, 1, 0);
            // The switch spans both text rows and stays anchored top-right.
            SetRowSpan(Anahtar, 2);
            // The label wrap width is Width minus the switch width minus D(16), but never below
            // D(120). For example, Width 500 with a 46 px switch and D(16) as 16 gives 438.
            Resize += (s, e) => { int genis = Math.Max(Tema.D(120), Width - Anahtar.Width - Tema.D(16)); b.MaximumSize = new Size(genis, 0); a.MaximumSize = new Size(genis, 0); };
        }
    }

    /// <summary>
    /// Large round scan button with a pulsing ring, driven by _faz, which runs from 0 to 1 and then
    /// wraps to 0.
    /// </summary>
    public class BuyukTaraDugmesi : Control {
        private bool _ustunde, _basili;
        private float _faz;
        public string AltYazi = "Hızlı tarama";
        /// <summary>
        /// Each 40 ms tick adds 0.025 to the phase, so one pulse lasts 40 ticks, about 1.6 s.
        /// </summary>
        readonly Timer _t = new Timer { Interval = 40 };
        public BuyukTaraDugmesi() {
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor
                     | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            Cursor = Cursors.Hand;
            Text = "TARA";
            TabStop = true;
            _t.Tick += (s, e) => { _faz += 0.025f; if (_faz > 1f) _faz = 0; Invalidate(); };
        }
        /// <summary>
        /// The animation runs only while the control is visible; showing it again after Durgun
        /// restarts the timer.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e) { _t.Enabled = Visible; base.OnVisibleChanged(e); }
        protected override void OnMouseEnter(EventArgs e) { _ustunde = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { _ustunde = false; _basili = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { _basili = true; Invalidate(); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { _basili = false; Invalidate(); base.OnMouseUp(e); }
        protected override void OnKeyDown(KeyEventArgs e) {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space) OnClick(EventArgs.Empty);
            base.OnKeyDown(e);
        }
        /// <summary>
        /// The timer is owned by the control and disposed with it.
        /// </summary>
        protected override void Dispose(bool disposing) { if (disposing) _t.Dispose(); base.Dispose(disposing); }
        /// <summary>Animasyonu durdurur ve dalgayı sabit bir konumda bırakır.</summary>
        public void Durgun() { _t.Enabled = false; _faz = 0.35f; }
        protected override void OnPaint(PaintEventArgs e) {
            Graphics g = e.Graphics;
            Tema.Kaliteli(g);
            // All geometry is relative to the smaller side minus 2. The main circle radius is 0.40
            // of it, and the wave radius grows from 0.36 to 0.50 of it while its alpha falls from
            // 90 to 0. With cap 200, the wave grows from 72 to 100 around a circle of 80.
            float cap = Math.Min(Width, Height) - 2;
            float cx = Width / 2f, cy = Height / 2f;
            // Yayılan dalgalar
            float dalgaR = cap * (0.36f + 0.14f * _faz);
            using (Pen p = new Pen(Color.FromArgb((int)(90 * (1f - _faz)), Tema.Kirmizi), Tema.Df(3f)))
                g.DrawEllipse(p, cx - dalgaR, cy - dalgaR, dalgaR * 2, dalgaR * 2);
            float r = cap * 0.40f;
            // Arka parıltı
            using (SolidBrush b = new SolidBrush(Color.FromArgb(40, Tema.Kirmizi)))
                g.FillEllipse(b, cx - r - Tema.D(8), cy - r - Tema.D(8), (r + Tema.D(8)) * 2, (r + Tema.D(8)) * 2);
            RectangleF daire = new RectangleF(cx - r, cy - r, r * 2, r * 2);
            // The pressed state darkens both gradient ends; hover only brightens the upper colour.
            Color ust = _basili ? Tema.KoyuKirmizi : _ustunde ? Color.FromArgb(222, 30, 60) : Color.FromArgb(214, 24, 54);
            Color alt = _basili ? Color.FromArgb(110, 8, 26) : Tema.KoyuKirmizi;
            using (LinearGradientBrush gb = new LinearGradientBrush(daire, ust, alt, 60f))
                g.FillEllipse(gb, daire);
            // A translucent white inner ring, inset D(7) from the circle, gives a highlight rim.
            using (Pen p = new Pen(Color.FromArgb(120, 255, 255, 255), Tema.Df(2f)))
                g.DrawEllipse(p, daire.X + Tema.D(7), daire.Y + Tema.D(7), daire.Width - Tema.D(14), daire.Height - Tema.D(14));
            if (Focused && ShowFocusCues)
                using (Pen p = new Pen(Tema.Altin, Tema.Df(3f))) g.DrawEllipse(p, daire);
            // Both fonts are created and disposed on every paint.
            using (Font ana = Tema.Yazi(24f, FontStyle.Bold), alt2 = Tema.Yazi(10f, FontStyle.Regular)) {
                Size a1 = TextRenderer.MeasureText(Text, ana), a2 = TextRenderer.MeasureText(AltYazi, alt2);
                // The title and caption are stacked as one block centred on the circle's middle
                // and centred horizontally across its width.
                float top = cy - (a1.Height + a2.Height) / 2f;
                TextRenderer.DrawText(g, Text, ana, new Rectangle((int)daire.X, (int)top, (int)daire.Width, a1.Height),
                    Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.NoPrefix);
                TextRenderer.DrawText(g, AltYazi, alt2, new Rectangle((int)daire.X, (int)top + a1.Height, (int)daire.Width, a2.Height),
                    Color.FromArgb(255, 235, 238), TextFormatFlags.HorizontalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
        }
    }

    /// <summary>Hap biçimli seçici.</summary>
    public class Segment : Control {
        /// <summary>
        /// Pill selector that splits its width equally among the options; clicking picks one and
        /// raises Degisti.
        /// </summary>
        public string[] Secenekler;
        private int _secili;
        public event EventHandler Degisti;
        /// <summary>
        /// The setter neither checks the range nor raises Degisti; only mouse clicks raise the
        /// event.
        /// </summary>
        public int Secili { get { return _secili; } set { _secili = value; Invalidate(); } }
        public Segment(params string[] s) {
            Secenekler = s;
            SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor
                     | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            Font = Tema.GovdeKalin.Value;
            Height = Tema.D(40);
            Cursor = Cursors.Hand;
            int w = 0; foreach (string t in s) w = Math.Max(w, TextRenderer.MeasureText(t, Font).Width);
            // Each segment is as wide as the widest option plus D(32), plus D(8) overall. For
            // example, 3 options with the widest at 60 give (60 + D(32)) × 3 + D(8).
            Width = (w + Tema.D(32)) * s.Length + Tema.D(8);
        }
        protected override void OnMouseDown(MouseEventArgs e) {
            // The index is x divided by the full width per option, clamped to a valid range. For
            // example, Width 300 with 3 options and x 250 gives 2.
            int i = Math.Max(0, Math.Min(Secenekler.Length - 1, (int)(e.X / (Width / (float)Secenekler.Length))));
            // The event fires only when the selection actually changes.
            if (i != _secili) { _secili = i; Invalidate(); if (Degisti != null) Degisti(this, EventArgs.Empty); }
            base.OnMouseDown(e);
        }
        protected override void OnPaint(PaintEventArgs e) {
            Graphics g = e.Graphics;
            Tema.Kaliteli(g);
            RectangleF dis = new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f);
            using (var yol = Tema.Yuvarlak(dis, dis.Height / 2f))
            using (SolidBrush z = new SolidBrush(Color.FromArgb(238, 231, 221)))
                g.FillPath(z, yol);
            // In drawing, the segments share the width minus a D(4) inset on each side.
            float w = (Width - Tema.D(8)) / (float)Secenekler.Length;
            for (int i = 0; i < Secenekler.Length; i++) {
                RectangleF bolge = new RectangleF(Tema.D(4) + i * w, Tema.D(4), w, Height - Tema.D(8) - 1);
                // The selected option gets a white pill with a light border and red text; the
                // others have grey text on the track.
                if (i == _secili) {
                    using (var yol = Tema.Yuvarlak(bolge, bolge.Height / 2f))
                    using (SolidBrush z = new SolidBrush(Color.White))
                        g.FillPath(z, yol);
                    using (var yol = Tema.Yuvarlak(bolge, bolge.Height / 2f))
                    using (Pen k = new Pen(Color.FromArgb(225, 214, 200)))
                        g.DrawPath(k, yol);
                }
                TextRenderer.DrawText(g, Secenekler[i], Font, Rectangle.Round(bolge),
                    i == _secili ? Tema.Kirmizi : Tema.Gri,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
            }
        }
    }
}
