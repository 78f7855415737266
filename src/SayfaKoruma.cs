/*
 * Builds settings pages as a column of white cards that scrolls vertically, plus the protection
 * page built on that base. The base constructor puts a single-column auto-sized table inside a
 * scrolling panel. On every resize it pins that table and each card in it to the panel's width.
 * Bolum creates a card, appends it to the table and keeps the card's inner row table in Tag, so
 * Ekle, EkleSerbest, Bilgi and Sira can add to it later. The protection page saves each control's
 * setting on every change, and Yenile refreshes the Windows Security status and the exclusions
 * list.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
namespace DorviVik.Antivirus
{
    /// <summary>
    /// Abstract page base whose content is a vertically scrolling column of cards. Subclasses add
    /// cards with Bolum in the order they should appear.
    /// </summary>
    public abstract class KaydirmaliSayfa : Sayfa
    {
        /// <summary>Sayfa içeriğinin içine yerleştirildiği, dikey kayan saha. Bölüm, satır ve metin bunun içine eklenir.</summary>
        protected readonly Panel Govde;
        /// <summary>Kayan sahanın içine yerleştirilen akış tablosu.</summary>
        protected readonly TableLayoutPanel Akis;
        protected KaydirmaliSayfa(AnaForm f, string baslik, string aciklama = null) : base(f)
        {
            // The body must stay AutoScroll so the auto-sizing table can grow taller than the page
            // and be scrolled; Akis is the only control placed in Govde.
            Govde = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.Transparent };
            Akis = new TableLayoutPanel
            {
                ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent, Location = new Point(0, 0)
            };
            Akis.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            Govde.Controls.Add(Akis);
            // Kayan sahanın genişliğine göre boyutlandır.
            Govde.Resize += (s, e) => Genislik();
            // The fill body is added before the header. Under WinForms docking order, this lets a
            // header docked to an edge take its space first, and the body fills what remains.
            Controls.Add(Govde);
            Controls.Add(BaslikOlustur(baslik, aciklama));
        }
        void Genislik()
        {
            // Leaves two scaled units of slack, or four when the vertical scrollbar is showing, so
            // the content stays narrower than the visible area.
            int en = Govde.ClientSize.Width - Tema.D(2);
            if (Govde.VerticalScroll.Visible) en = Govde.ClientSize.Width - Tema.D(4);
            // Setting the minimum and maximum to the same width with zero height fixes the width
            // but leaves the height free, so the auto-sized table grows only downward.
            Akis.MinimumSize = new Size(en, 0); Akis.MaximumSize = new Size(en, 0); Akis.Width = en;
            // Each card is pinned to the same width as the column. Without this, auto-sized cards
            // would size to their own content.
            foreach (Control c in Akis.Controls)
            {
                c.MaximumSize = new Size(en, 0);
                c.MinimumSize = new Size(en, 0);
                c.Width = en;
            }
            SarGuncelle();
        }
        /// <summary>
        /// Always subtracts the system scrollbar width, whether or not the scrollbar is visible, so
        /// this width does not change when scrolling appears or disappears.
        /// </summary>
        protected override int IcGenislik { get { return ClientSize.Width - Padding.Horizontal - SystemInformation.VerticalScrollBarWidth - Tema.D(4); } }
        /// <summary>Konuyla ilgili denetimlerin gruplandığı beyaz kart; bölüm başlığı ve açıklamasını kendisi verir.</summary>
        protected Kart Bolum(string baslik, string aciklama = null)
        {
            Kart k = new Kart
            {
                AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(0, 0, 0, Tema.D(12)),
                Padding = new Padding(Tema.D(20), Tema.D(16), Tema.D(20), Tema.D(6)), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            TableLayoutPanel sat = new TableLayoutPanel
            {
                Dock = DockStyle.Top, ColumnCount = 1, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent
            };
            sat.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // The title's bottom margin is 4 units when a description follows and 12 when none
            // does. Either way the gap before the card's own controls is 12 units.
            sat.Controls.Add(new Etiket(baslik, Tema.AltBaslik.Value) { Margin = new Padding(0, 0, 0, Tema.D(aciklama == null ? 12 : 4)) });
            if (aciklama != null)
            {
                Etiket a = new Etiket(aciklama, Tema.Govde.Value, Tema.Gri) { Margin = new Padding(0, 0, 0, Tema.D(12)) };
                sat.Controls.Add(a); Sar(a, Tema.D(64));
            }
            // The inner row table is kept in Tag, and Ekle, EkleSerbest and Bilgi cast Tag back to
            // TableLayoutPanel. They therefore work only with cards returned by this method.
            k.Controls.Add(sat); k.Tag = sat;
            // Cards are appended to the column at once, so they appear in the order Bolum is
            // called.
            Akis.Controls.Add(k);
            return k;
        }
        protected void Ekle(Kart k, Control c)
        {
            TableLayoutPanel sat = (TableLayoutPanel)k.Tag;
            // Docking to the top stretches the control across the card; EkleSerbest is the variant
            // that leaves a control's own size and docking alone.
            c.Dock = DockStyle.Top;
            sat.Controls.Add(c);
        }
        /// <summary>Kart içine bir denetimi yerleşimine dokunmadan koyar.</summary>
        protected void EkleSerbest(Kart k, Control c)
        {
            ((TableLayoutPanel)k.Tag).Controls.Add(c);
        }
        protected Etiket Bilgi(Kart k, string metin, Color? renk = null)
        {
            TableLayoutPanel sat = (TableLayoutPanel)k.Tag;
            // With no colour given, the text uses Tema.Murekkep. The label is passed to Sar with
            // 64 scaled units, the same as a section description.
            Etiket e = new Etiket(metin, Tema.Govde.Value, renk ?? Tema.Murekkep) { Margin = new Padding(0, 0, 0, Tema.D(10)) };
            sat.Controls.Add(e); Sar(e, Tema.D(64));
            return e;
        }
        /// <summary>Kart içine denetimlerin yan yana dizildiği bir sıra ekler.</summary>
        protected FlowLayoutPanel Sira(Kart k)
        {
            // WrapContents moves buttons to a new line when the card is too narrow. The panel is
            // added without docking, so it keeps its content size.
            FlowLayoutPanel p = new FlowLayoutPanel
            {
                AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, BackColor = Color.Transparent, WrapContents = true,
                Margin = new Padding(0, 0, 0, Tema.D(6))
            };
            EkleSerbest(k, p);
            return p;
        }
    }
    /// <summary>Gerçek zamanlı koruma, otomatik denetimler, tarama seçenekleri ve istisnalar.</summary>
    public class SayfaKoruma : KaydirmaliSayfa
    {
        /// <summary>
        /// Windows Security status line; it shows a placeholder until Yenile fills it from
        /// F.Defender.
        /// </summary>
        readonly Etiket _defender;
        /// <summary>
        /// Lists the exclusion paths; Yenile rebuilds its items from Ayarlar.G.Istisnalar each time
        /// it runs.
        /// </summary>
        readonly ListBox _istisna;
        public SayfaKoruma(AnaForm f) : base(f, "Koruma", "Arka planda neyin korunduğunu buradan ayarlayabilirsiniz.")
        {
            // All controls read and write this one settings object. Each change handler updates it
            // and calls Ayarlar.Kaydet at once, so the page has no separate save step.
            Ayarlar a = Ayarlar.G;
            Kart defk = Bolum("Gerçek zamanlı koruma", "TürkAta Antivirüs dosyaları açılma anında engellemez; Windows'ta bu görevi Windows Güvenliği yapar. İkisi birlikte çalışır, TürkAta Antivirüs Windows Güvenliği'ni kapatmaz.");
            _defender = Bilgi(defk, "Durum okunuyor…");
            FlowLayoutPanel defd = Sira(defk);
            Dugme wbtn = new Dugme("Windows Güvenliği'ni aç", DugmeTuru.Ikincil, SimgeTuru.Kalkan);
            wbtn.Click += (sd, ed) => F.WindowsGuvenligiAc();
            defd.Controls.Add(wbtn);
            Kart otokart = Bolum("Otomatik denetimler");
            // Besides saving, this toggle calls F.IzleyiciyiAyarla, so the downloads watcher
            // follows the new value immediately.
            Ekle(otokart, new AyarSatiri("İndirilen dosyaları tara", "İndirilenler klasörüne yeni bir dosya inince, indirme biter bitmez taranır.", a.IndirilenleriIzle, v => { a.IndirilenleriIzle = v; Ayarlar.Kaydet(); F.IzleyiciyiAyarla(); }));
            Ekle(otokart, new AyarSatiri("USB bellek takılınca sor", "Çıkarılabilir bir disk takıldığında taransın mı diye sorulur.", a.UsbSor, v => { a.UsbSor = v; Ayarlar.Kaydet(); }));
            Ekle(otokart, new AyarSatiri("USB belleği sormadan tara", "Açıksa takılan çıkarılabilir diskler doğrudan taranır.", a.UsbOtomatikTara, v => { a.UsbOtomatikTara = v; Ayarlar.Kaydet(); }));
            Ekle(otokart, new AyarSatiri("Tehditleri kendiliğinden karantinaya al", "Kapalıysa her bulguda size sorulur.", a.OtomatikKarantina, v => { a.OtomatikKarantina = v; Ayarlar.Kaydet(); }));
            // Baslangic.Uygula receives the new value, so starting with Windows is applied as well
            // as stored.
            Ekle(otokart, new AyarSatiri("Windows açılınca arka planda başlat", "USB ve indirme denetimi için program bildirim alanında çalışır.", a.BaslangictaCalis, v => { a.BaslangictaCalis = v; Ayarlar.Kaydet(); Baslangic.Uygula(v); }));
            Kart tarakart = Bolum("Tarama ayarları");
            Ekle(tarakart, new AyarSatiri("Arşivlerin içini tara", "ZIP, RAR, 7z ve kurulum paketlerinin içindeki dosyalar da taranır.", a.ArsivleriTara, v => { a.ArsivleriTara = v; Ayarlar.Kaydet(); }));
            Ekle(tarakart, new AyarSatiri("İstenmeyen yazılımları da bildir", "Reklam yazılımı, araç çubuğu ve şüpheli araçlar da bildirilir. Yanlış alarm olasılığı daha yüksektir.", a.IstenmeyenYazilim, v => { a.IstenmeyenYazilim = v; Ayarlar.Kaydet(); }));
            FlowLayoutPanel boyp = new FlowLayoutPanel
            {
                AutoSize = true, BackColor = Color.Transparent, WrapContents = true, Margin = new Padding(0, 0, 0, Tema.D(12))
            };
            boyp.Controls.Add(new Etiket("Bu boyuttan büyük dosyaları atla:", Tema.Govde.Value) { Margin = new Padding(0, Tema.D(6), Tema.D(8), 0) });
            // The stored size is clamped to 10–2000 before assignment, because NumericUpDown
            // throws when Value lies outside Minimum and Maximum. A stored 5 shows as 10 and 5000
            // as 2000; the clamped value is saved only once the user changes it.
            NumericUpDown boy = new NumericUpDown
            {
                Minimum = 10, Maximum = 2000, Increment = 10,
                Value = Math.Max(10, Math.Min(2000, a.AzamiDosyaMb)), Width = Tema.D(80), Font = Tema.Govde.Value
            };
            // The handler is attached after Value is set, so building the page does not trigger a
            // save.
            boy.ValueChanged += (s, e) => { a.AzamiDosyaMb = (int)boy.Value; Ayarlar.Kaydet(); };
            boyp.Controls.Add(boy);
            boyp.Controls.Add(new Etiket("MB", Tema.Govde.Value) { Margin = new Padding(Tema.D(6), Tema.D(6), 0, 0) });
            EkleSerbest(tarakart, boyp);
            // This card holds only explanatory text, so its return value is not kept.
            Bolum("Sağ tık menüsü", "Dosya Gezgini'nde bir dosyaya, klasöre ya da sürücüye sağ tıklayıp “TürkAta ile tara” diyebilirsiniz. Windows 11'de bu seçenek “Daha fazla seçenek göster” altındadır.");
            Kart istkart = Bolum("Hariç tutulanlar", "Bu klasör ve dosyalar taramalarda atlanır. Yalnızca güvendiğiniz konumları ekleyin.");
            // With IntegralHeight off, the box keeps its exact height instead of rounding to whole
            // rows. The horizontal scrollbar lets long paths be read in full.
            _istisna = new ListBox { Height = Tema.D(110), Font = Tema.Govde.Value, BorderStyle = BorderStyle.FixedSingle, IntegralHeight = false, Margin = new Padding(0, 0, 0, Tema.D(8)), HorizontalScrollbar = true };
            Ekle(istkart, _istisna);
            FlowLayoutPanel istd = Sira(istkart);
            Dugme ekle = new Dugme("Klasör ekle…", DugmeTuru.Ikincil, SimgeTuru.Klasor);
            ekle.Click += (s, e) =>
            {
                // A folder is added only when the dialog returns OK and the path is not already
                // listed. The comparison ignores case, so C:\Temp and c:\temp count as the same.
                // Yenile then redraws the list.
                using (FolderBrowserDialog fb = new FolderBrowserDialog { Description = "Taramalarda atlanacak klasörü seçin" })
                    if (fb.ShowDialog(F) == DialogResult.OK && !a.Istisnalar.Contains(fb.SelectedPath, StringComparer.OrdinalIgnoreCase))
                    { a.Istisnalar.Add(fb.SelectedPath); Ayarlar.Kaydet(); Yenile(); }
            };
            Dugme sil = new Dugme("Seçileni kaldır", DugmeTuru.Hayalet);
            // SelectedItem is null when nothing is selected, and then nothing happens. The item
            // strings are copied from Istisnalar itself, so the selected text names an entry of
            // that list.
            sil.Click += (s, e) => { string x = _istisna.SelectedItem as string; if (x != null) { a.Istisnalar.Remove(x); Ayarlar.Kaydet(); Yenile(); } };
            Dugme sifir = new Dugme("Bir daha uyarılmayan dosyaları sıfırla", DugmeTuru.Hayalet);
            sifir.Click += (s, e) =>
            {
                // The question shows the current count from Karantina.IzinSayisi, and the
                // permissions are cleared only if the user answers Yes.
                if (MessageBox.Show(F, "Geri yüklerken “bir daha uyarma” dediğiniz " + Karantina.IzinSayisi() + " dosya yeniden taranmaya başlanacak. Devam edilsin mi?", "Sıfırla", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    Karantina.IzinleriTemizle();
            };
            istd.Controls.AddRange(new Control[] { ekle, sil, sifir });
        }
        public override void Yenile()
        {
            // Handles three cases. With no status yet, a placeholder is shown. An unreadable
            // status is shown in yellow, naming any other registered protection programs. A
            // readable status is green when real-time protection is on and red when it is off.
            DefenderDurumu d = F.Defender;
            if (d == null) _defender.Text = "Windows Güvenliği durumu okunuyor…";
            else if (!d.Okunabildi)
            {
                _defender.Text = "Windows Güvenliği durumu okunamadı." + (d.DigerKoruyucular.Count > 0 ? " Kayıtlı koruma programı: " + string.Join(", ", d.DigerKoruyucular) + "." : "");
                _defender.ForeColor = Tema.Sari;
            }
            else
            {
                // The signature age is left out when ImzaTarihi.Hic() is true.
                _defender.Text = "Windows Güvenliği gerçek zamanlı koruması: " + (d.GercekZamanli ? "AÇIK" : "KAPALI") +
                    (d.ImzaTarihi.Hic() ? "" : " · imzaları " + Bicim.Gecen(d.ImzaTarihi) + " güncellendi");
                _defender.ForeColor = d.GercekZamanli ? Tema.Yesil : Tema.Kirmizi;
            }
            // Clearing and refilling keeps the list in step after an exclusion is added or
            // removed.
            _istisna.Items.Clear();
            foreach (string iz in Ayarlar.G.Istisnalar) _istisna.Items.Add(iz);
        }
    }
}
