using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace DorviVik.Antivirus
{
    /// <summary>
    /// Scan page: the running scan (progress ring, current file, findings as they arrive), then its
    /// result with the actions on the findings; before any scan in this session, the scan choices.
    /// </summary>
    public class SayfaTarama : Sayfa
    {
        readonly IlerlemeHalkasi _halka;
        readonly Etiket _baslik, _sayilar, _asama, _bos;
        readonly SatirEtiketi _hedef, _dosya;
        readonly ListView _liste;
        readonly Dugme _hizli, _tam, _ozel, _durdur, _karantina, _denetle, _rapor;
        long _toplam, _taranan;

        /// <summary>True from Basladi until Bitti.</summary>
        public bool Suruyor { get; private set; }
        /// <summary>The scan shown; during a scan, AnaForm's own result, which collects the findings as they arrive.</summary>
        public TaramaSonucu Sonuc { get; set; }

        public SayfaTarama(AnaForm f) : base(f)
        {
            Kart kart = new Kart { Dock = DockStyle.Fill, Padding = new Padding(Tema.D(16), Tema.D(14), Tema.D(16), Tema.D(12)) };

            // Üst bölüm: solda halka, sağda başlık, hedef, sayılar, aşama ve taranan dosya.
            TableLayoutPanel ust = new TableLayoutPanel { Dock = DockStyle.Top, Height = Tema.D(190), ColumnCount = 2, RowCount = 1, BackColor = Color.Transparent };
            ust.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, Tema.D(190)));
            ust.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            _halka = new IlerlemeHalkasi { Dock = DockStyle.Fill, Margin = new Padding(0) };
            ust.Controls.Add(_halka, 0, 0);
            TableLayoutPanel bilgi = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, BackColor = Color.Transparent, Padding = new Padding(Tema.D(12), Tema.D(22), 0, 0) };
            bilgi.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            _baslik = new Etiket("", Tema.Buyuk.Value);
            _hedef = new SatirEtiketi(Tema.Govde.Value, Tema.Gri) { Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Margin = new Padding(0, 0, 0, Tema.D(8)) };
            _sayilar = new Etiket("", Tema.GovdeKalin.Value);
            _asama = new Etiket("", Tema.Kucuk.Value, Tema.Gri);
            // The file being scanned is shortened in the middle, so its folder start and name both stay readable.
            _dosya = new SatirEtiketi(Tema.Kucuk.Value, Tema.Gri) { Yol = true, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            bilgi.Controls.AddRange(new Control[] { _baslik, _hedef, _sayilar, _asama, _dosya });
            ust.Controls.Add(bilgi, 1, 0);
            // The ring column, both card paddings and the info padding are taken off the wrap width.
            foreach (Etiket e in new[] { _baslik, _sayilar, _asama }) Sar(e, Tema.D(250));

            Panel taban = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
            _liste = ListeYardimcisi.Yeni(("Tehdit", 220), ("Dosya", 340), ("Durum", 100), ("Not", -1));
            _bos = new Etiket("", Tema.Govde.Value, Tema.Gri) { Dock = DockStyle.Fill, AutoSize = false, TextAlign = ContentAlignment.MiddleCenter };
            taban.Controls.Add(_liste);
            taban.Controls.Add(_bos);
            _liste.SelectedIndexChanged += delegate { Ayarla(); };

            FlowLayoutPanel dugmeler = DugmeSirasi();
            _hizli = new Dugme("Hızlı tarama", DugmeTuru.Birincil, SimgeTuru.Tara);
            _tam = new Dugme("Tam tarama", DugmeTuru.Ikincil, SimgeTuru.Tara);
            _ozel = new Dugme("Klasör veya dosya seç…", DugmeTuru.Ikincil, SimgeTuru.Klasor);
            _durdur = new Dugme("Durdur", DugmeTuru.Tehlike, SimgeTuru.Carpi);
            _karantina = new Dugme("Karantinaya al", DugmeTuru.Birincil, SimgeTuru.Karantina);
            _denetle = new Dugme("Windows Güvenliği ile denetle", DugmeTuru.Ikincil, SimgeTuru.Kalkan);
            _rapor = new Dugme("Raporu kaydet", DugmeTuru.Hayalet, SimgeTuru.Rapor);
            _hizli.Click += delegate { F.TaramaBaslat(TaramaTuru.Hizli); };
            _tam.Click += delegate { F.TaramaBaslat(TaramaTuru.Tam); };
            _ozel.Click += delegate { F.OzelTaramaSec(); };
            // The button stays off until the next scan starts, so a second press cannot look like a second stop.
            _durdur.Click += delegate { F.TaramaDurdur(); _durdur.Enabled = false; _asama.Text = "Durduruluyor…"; };
            _karantina.Click += delegate { F.KarantinayaAl(Alinacaklar()); };
            _denetle.Click += delegate { Denetle(); };
            _rapor.Click += delegate { F.RaporKaydet(Sonuc); };
            dugmeler.Controls.AddRange(new Control[] { _hizli, _tam, _ozel, _durdur, _karantina, _denetle, _rapor });

            // Fill is added first so the top and bottom parts are docked before it.
            kart.Controls.Add(taban);
            kart.Controls.Add(ust);
            kart.Controls.Add(dugmeler);
            Controls.Add(kart);
            Controls.Add(BaslikOlustur("Tarama", "Taramanın ilerleyişi ve bulunan tehditler. Bulunan dosyaları karantinaya alabilir, Windows Güvenliği'ne de denetletebilir ya da raporu kaydedebilirsiniz."));

            // The ring's spinner only starts while it is visible, and AnaForm starts a scan before it shows the page.
            VisibleChanged += delegate { if (Visible) Halka(); };
            Yenile();
        }

        public override void Yenile()
        {
            if (Suruyor || Sonuc != null) { Ayarla(); return; }
            _baslik.Text = "Taramaya hazır";
            _hedef.Text = "Bu oturumda henüz tarama yapılmadı.";
            _sayilar.Text = _asama.Text = _dosya.Text = "";
            Halka();
            ListeyiDoldur();
        }

        public void Basladi(TaramaSonucu sonuc, string hedefAdi)
        {
            Suruyor = true;
            Sonuc = sonuc;
            _toplam = _taranan = 0;
            _baslik.Text = (sonuc.Tur ?? "Tarama") + " sürüyor";
            _baslik.ForeColor = Tema.Murekkep;
            _hedef.Text = hedefAdi ?? "";
            _sayilar.Text = "Dosyalar sayılıyor…";
            _asama.Text = _dosya.Text = "";
            _durdur.Enabled = true;
            Halka();
            ListeyiDoldur();
        }

        public void Ilerledi(TaramaIlerleme i)
        {
            // A report posted before the scan ended can arrive after Bitti; its finding is already in the final result.
            if (!Suruyor) return;
            _toplam = i.Toplam;
            _taranan = i.Taranan;
            _sayilar.Text = Bicim.Sayi(i.Taranan) + (i.Toplam > 0 ? " / " + Bicim.Sayi(i.Toplam) : "") + " dosya tarandı · " + i.Tehdit + " tehdit";
            // Once stopping, "Durduruluyor…" stays until the scan ends.
            if (!string.IsNullOrEmpty(i.Asama) && _durdur.Enabled) _asama.Text = i.Asama;
            if (!string.IsNullOrEmpty(i.SonDosya)) _dosya.Text = i.SonDosya;
            if (i.YeniBulgu != null)
            {
                // Kept in Sonuc too, so the menu badge counts it while the scan runs.
                Sonuc.Bulgular.Add(i.YeniBulgu);
                _liste.Items.Add(Satir(i.YeniBulgu));
                BosGuncelle();
            }
            Halka();
        }

        public void Bitti(TaramaSonucu s)
        {
            Suruyor = false;
            Sonuc = s;
            int n = s.Bulgular.Count;
            _baslik.Text = !string.IsNullOrEmpty(s.Hata) ? "Tarama tamamlanamadı" : s.Iptal ? "Tarama durduruldu" : n > 0 ? n + " tehdit bulundu" : "Tehdit bulunmadı";
            _baslik.ForeColor = n > 0 ? Tema.KoyuKirmizi : Tema.Murekkep;
            _hedef.Text = s.Tur + (string.IsNullOrEmpty(s.Hedef) ? "" : " · " + s.Hedef);
            _sayilar.Text = Bicim.Sayi(s.TaranmisDosya) + " dosya tarandı · " + Bicim.Sayi(s.Okunamayan) + " okunamadı · " + n + " tehdit · " + Bicim.Sure(s.Bitis - s.Baslangic);
            _asama.Text = s.Hata ?? "";
            _dosya.Text = "";
            Halka();
            ListeyiDoldur();
        }

        /// <summary>Rebuilds the findings list from Sonuc, e.g. after AnaForm changed their status.</summary>
        public void ListeyiDoldur()
        {
            _liste.BeginUpdate();
            _liste.Items.Clear();
            if (Sonuc != null) foreach (Bulgu b in Sonuc.Bulgular) _liste.Items.Add(Satir(b));
            _liste.EndUpdate();
            BosGuncelle();
            Ayarla();
        }

        static ListViewItem Satir(Bulgu b)
        {
            // Findings still waiting for a decision are drawn in dark red.
            return new ListViewItem(new[] { b.Tehdit, b.Yol, b.Durum, b.Not }) { Tag = b, ToolTipText = b.Yol, ForeColor = b.Durum == "Bulundu" ? Tema.KoyuKirmizi : Tema.Murekkep };
        }

        void BosGuncelle()
        {
            bool bos = _liste.Items.Count == 0;
            _bos.Text = Suruyor ? "Şu ana kadar tehdit bulunmadı." : Sonuc != null ? "Tehdit bulunmadı." : "Hızlı tarama sık kullanılan konumlara, tam tarama tüm sabit disklere bakar; özel taramada klasörü ya da dosyayı siz seçersiniz.";
            _bos.Visible = bos;
            _liste.Visible = !bos;
            if (!bos) ListeYardimcisi.SonSutunuDoldur(_liste);
        }

        /// <summary>Idle, running and result views differ only in the ring, the texts and which buttons show.</summary>
        void Ayarla()
        {
            bool bosta = !Suruyor && Sonuc == null, bitti = !Suruyor && Sonuc != null;
            _hizli.Visible = _tam.Visible = _ozel.Visible = bosta;
            _durdur.Visible = Suruyor;
            _karantina.Visible = _denetle.Visible = _rapor.Visible = bitti;
            _karantina.Enabled = Alinacaklar().Count > 0;
            _denetle.Enabled = _liste.SelectedItems.Count == 1;
        }

        void Halka()
        {
            if (Suruyor)
            {
                // Dosya sayısı bilinene kadar halka döner; sonra taranan payını gösterir.
                _halka.Renk = Tema.Kirmizi;
                if (_toplam > 0) _halka.Ayarla((float)_taranan / _toplam, "%" + Math.Min(100, _taranan * 100 / _toplam), Bicim.Sayi(_taranan) + " / " + Bicim.Sayi(_toplam), false);
                else _halka.Ayarla(0, Bicim.Sayi(_taranan), "dosya tarandı", true);
            }
            else if (Sonuc == null) _halka.Ayarla(0, "Hazır", "", false);
            else
            {
                TaramaSonucu s = Sonuc;
                int n = s.Bulgular.Count;
                _halka.Renk = n > 0 ? Tema.Kirmizi : s.Iptal || !string.IsNullOrEmpty(s.Hata) ? Tema.Sari : Tema.Yesil;
                // A stopped scan keeps the share it reached; any other ends with a full ring.
                float oran = s.Iptal && s.ToplamDosya > 0 ? (float)s.TaranmisDosya / s.ToplamDosya : 1f;
                _halka.Ayarla(oran, n > 0 ? n.ToString() : !string.IsNullOrEmpty(s.Hata) ? "Hata" : s.Iptal ? "Durdu" : "Temiz", n > 0 ? "tehdit" : "", false);
            }
        }

        /// <summary>
        /// The selected findings not already quarantined or gone; with nothing selected, every
        /// finding still "Bulundu". A quarantined file sent again would be missing and marked "Silindi".
        /// </summary>
        List<Bulgu> Alinacaklar()
        {
            if (Suruyor || Sonuc == null) return new List<Bulgu>();
            if (_liste.SelectedItems.Count == 0) return Sonuc.Bulgular.Where(b => b.Durum == "Bulundu").ToList();
            return _liste.SelectedItems.Cast<ListViewItem>().Select(i => (Bulgu)i.Tag).Where(b => b.Durum != "Karantinada" && b.Durum != "Silindi").ToList();
        }

        async void Denetle()
        {
            if (_liste.SelectedItems.Count != 1) return;
            Bulgu b = (Bulgu)_liste.SelectedItems[0].Tag;
            _denetle.Enabled = false;
            int r = await DefenderDurumu.IleTaraAsync(b.Yol);
            Ayarla();
            string m = r == 1 ? "Windows Güvenliği de bu dosyayı tehdit olarak buldu."
                : r == 0 ? "Windows Güvenliği bu dosyada tehdit bulmadı."
                : "Windows Güvenliği bu dosyayı denetleyemedi: bu bilgisayarda yok ya da kapalı, ya da dosya artık yerinde değil.";
            MessageBox.Show(F, Path.GetFileName(b.Yol) + "\n\n" + m, "Windows Güvenliği", MessageBoxButtons.OK, r == 1 ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }
    }
}
