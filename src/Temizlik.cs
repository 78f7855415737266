/*
 * Builds the cleanup page. The user starts a normal or deep scan, Temizleyici.Tara runs on a
 * worker thread, and the TemizlikSonucu it returns is drawn as cards of categories with
 * checkboxes. Selection state is stored on the result objects themselves, as category Acik and
 * item Secili. The page's category checkboxes and the OgeListesi dialog both read and write it,
 * and Secilenler gathers it into one de-duplicated list for the clean button. Deletion asks for
 * confirmation, runs Temizleyici.Sil in the background and then drops the result, so cleaning
 * again needs a new analysis.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace DorviVik.Antivirus
{
    /// <summary>Geçici ve gereksiz dosyalardan yer açar. Otomatik seçim
    /// yalnızca anlaşıldığından emin olunan gruplarda yapılır; her şey kullanıcıya gösterilir.</summary>
    public class SayfaTemizlik : KaydirmaliSayfa
    {
        /// <summary>
        /// Headline label: the state of a running scan, then the reclaimable size, then the space
        /// actually freed.
        /// </summary>
        private readonly Etiket _buyuk;
        private readonly Etiket _alt;
        /// <summary>
        /// Status line under the section. It shows scan progress, the analysis time and the outcome
        /// of the last cleanup.
        /// </summary>
        private readonly Etiket _durum;
        private readonly Dugme _analiz;
        private readonly Dugme _derin;
        private readonly Dugme _temizle;
        private readonly Dugme _durdur;

        /// <summary>
        /// Set only by a scan that succeeds and is not cancelled, and set back to null after
        /// deletion. Secilenler returns nothing while it is null.
        /// </summary>
        private TemizlikSonucu _sonuc;
        /// <summary>
        /// True after a cleanup finishes and cleared when a scan starts. While it is true, Yenile
        /// leaves the "space freed" message alone instead of writing the last-analysis summary.
        /// </summary>
        private bool _sonuclandi;
        /// <summary>
        /// Non-null exactly while a scan is running. Suruyor reads it, and the Stop button cancels
        /// through it.
        /// </summary>
        private CancellationTokenSource _iptal;
        public bool Suruyor { get { return _iptal != null; } }
        public TemizlikSonucu Sonuc { get { return _sonuc; } }

        public SayfaTemizlik(AnaForm f) : base(f, "Temizlik", "Gereksiz dosyaları bulun ve yer açın. Hiçbir şey size sorulmadan silinmez; büyük, eski ve kopya dosyalar yalnızca siz seçerseniz silinir.")
        {
            var yer = Bolum("Yer açın");
            _buyuk = new Etiket("Analiz edilmedi", Tema.Yazi(20, FontStyle.Bold), Tema.Altin) { Margin = new Padding(0, 0, 0, Tema.D(4)) };
            Ekle(yer, _buyuk);
            _alt = Bilgi(yer, "Geçici dosyaları, tarayıcı önbelleklerini, hata raporlarını, Geri Dönüşüm Kutusu'nu ve kişisel klasörlerdeki büyük, eski ve kopya dosyaları inceler.", Tema.Gri);

            var satir = Sira(yer);
            _analiz = new Dugme("Analiz et", DugmeTuru.Birincil, SimgeTuru.Tara);
            _derin = new Dugme("Derin analiz", DugmeTuru.Ikincil, SimgeTuru.Klasor);
            // Stop and clean stay hidden until a scan is running or a result is shown.
            _durdur = new Dugme("Durdur", DugmeTuru.Hayalet, SimgeTuru.Carpi) { Visible = false };
            _temizle = new Dugme("Seçilenleri temizle", DugmeTuru.Birincil, SimgeTuru.Tamam) { Visible = false };
            _analiz.Click += delegate { Baslat(false); };
            _derin.Click += delegate { Baslat(true); };
            _durdur.Click += delegate { if (_iptal != null) _iptal.Cancel(); };
            _temizle.Click += delegate { Temizle(); };
            foreach (var b in new Dugme[] { _analiz, _derin, _durdur, _temizle })
            {
                b.Margin = new Padding(0, 0, Tema.D(10), Tema.D(6));
                satir.Controls.Add(b);
            }
            _durum = Bilgi(yer, "", Tema.Gri);
        }

        /// <summary>Test: seçili öğeleri analize gitmeden siler (gerçek disk, gerçek silme).</summary>
        public (long, int, int) TestSil()
        {
            var sonuc = Temizleyici.Sil(Secilenler().ToList(), CancellationToken.None);
            _sonuc = null; _sonuclandi = true;
            DinamikTemizle();
            _temizle.Visible = false;
            _buyuk.Text = Bicim.Boyut(sonuc.Item1) + " yer açıldı";
            _durum.Text = Bicim.Sayi(sonuc.Item2) + " dosya silindi" + (sonuc.Item3 > 0 ? " · " + sonuc.Item3 + " atlandı" : "") + ". Açılan yer, gerçekten silinen dosyaların boyut toplamıdır.";
            return sonuc;
        }
        public Form TestListe(string anahtar)
        {
            // Looks for the key in both groups and returns null when there is no result or no
            // category matches. The list opens non-modally, offset from the main form.
            var kat = _sonuc == null ? null : _sonuc.Gereksiz.Concat(_sonuc.Incelenecek).FirstOrDefault(x => x.Anahtar == anahtar);
            if (kat == null) return null;
            var f = new OgeListesi(kat) { StartPosition = FormStartPosition.Manual, Location = F.Location + new Size(Tema.D(120), Tema.D(80)) };
            f.Show(F);
            return f;
        }
        public void Kaydir(int y) { Govde.AutoScrollPosition = new Point(0, y); }

        public override void Yenile()
        {
            // Analiz sayfaya yeniden girildiğinde kaybolmasın diye gösterilen sonuç elde tutulur.
            if (_sonuc == null && !Suruyor && !_sonuclandi)
            {
                var son = Temizleyici.SonOzet();
                long toplam = Ayarlar.G.TemizlenenToplam;
                _durum.Text = (son != null ? "Son analiz: " + Bicim.Gecen(son.Zaman) + ". " : "")
                    + (toplam > 0 ? "Bu programla bugüne kadar " + Bicim.Boyut(toplam) + " yer açıldı." : "");
            }
        }

        /// <summary>
        /// async void: the guard on Suruyor stops a second click from starting a parallel scan. The
        /// previous result cards are removed at once, but _sonuc is only replaced if the new scan
        /// succeeds.
        /// </summary>
        public async void Baslat(bool derin)
        {
            if (Suruyor) return;
            _iptal = new CancellationTokenSource(); _sonuclandi = false;
            _analiz.Enabled = _derin.Enabled = false;
            _durdur.Visible = true; _temizle.Visible = false;
            _buyuk.Text = derin ? "Derin analiz sürüyor…" : "Analiz sürüyor…";
            DinamikTemizle();

            // Progress<string> is created here on the UI thread, so Report calls from the worker
            // thread run the label update back on the UI thread.
            var ilerleme = new Progress<string>(delegate(string m) { _durum.Text = m + "…"; });
            var ct = _iptal.Token;
            TemizlikSonucu s = null;
            // Any exception from the scan is logged and leaves s null, which is then reported as
            // "could not complete" rather than as stopped.
            try { s = await Task.Run(delegate { return Temizleyici.Tara(ct, delegate(string m) { ((IProgress<string>)ilerleme).Report(m); }, derin); }); }
            catch (Exception ex) { Gunluk.Yaz("Temizlik analizi: " + ex.Message); }

            // The cancel state is read before _iptal is cleared, because once it is null Suruyor is
            // false and a new run may start. A run stopped by the user reports as stopped even if
            // the scan still returned a result.
            bool iptal = ct.IsCancellationRequested;
            _iptal = null;
            _analiz.Enabled = _derin.Enabled = true;
            _durdur.Visible = false;
            if (s == null || iptal)
            {
                _buyuk.Text = iptal ? "Analiz durduruldu" : "Analiz tamamlanamadı";
                _durum.Text = "";
                return;
            }
            _sonuc = s;
            Goster();
        }

        /// <summary>
        /// Removes from Akis and disposes every card recorded by DinamikBolum, so each new display
        /// starts from the fixed controls only.
        /// </summary>
        private void DinamikTemizle()
        {
            foreach (Control c in _dinamik) { Akis.Controls.Remove(c); c.Dispose(); }
            _dinamik.Clear();
        }
        /// <summary>
        /// Same as Bolum, but the card is recorded so that DinamikTemizle can remove it later.
        /// </summary>
        private Kart DinamikBolum(string b, string aciklama = null)
        {
            var k = Bolum(b, aciklama);
            _dinamik.Add(k);
            return k;
        }

        /// <summary>
        /// Rebuilds every result card from _sonuc. Layout is suspended while the cards are added
        /// and resumed at the end, and SecimYaz then sets the clean button's label from the
        /// selection the categories carry.
        /// </summary>
        private void Goster()
        {
            DinamikTemizle();
            var s = _sonuc;
            Akis.SuspendLayout();
            _buyuk.Text = Bicim.Boyut(s.Kazanilabilir) + " açılabilir";
            _durum.Text = "Analiz: " + Bicim.Tarih(s.Zaman) + ". İncelenecek dosyalar: " + Bicim.Boyut(s.Incelenecek.Sum(k => k.Toplam)) + ".";

            if (s.Gereksiz.Count > 0)
            {
                var k = DinamikBolum("Gereksiz dosyalar", "Seçili gelenler güvenle silinebilecek türlerdir. İsterseniz kaldırın.");
                foreach (var kat in s.Gereksiz) KategoriSatiri(k, kat);
            }
            else Bilgi(DinamikBolum("Gereksiz dosyalar"), "Silinecek gereksiz dosya bulunmadı.", Tema.Yesil);

            var cop = DinamikBolum("Geri Dönüşüm Kutusu");
            // A negative size means the bin could not be read. A readable bin with zero items is
            // shown as empty, and any other count gets an empty button.
            if (s.CopKutusuBoyut < 0) Bilgi(cop, "Geri Dönüşüm Kutusu okunamadı.", Tema.Gri);
            else if (s.CopKutusuSayi == 0) Bilgi(cop, "Boş.", Tema.Yesil);
            else
            {
                Bilgi(cop, Bicim.Sayi(s.CopKutusuSayi) + " öğe · " + Bicim.Boyut(s.CopKutusuBoyut) + ". Boşaltılınca bu dosyalar geri getirilemez.");
                var satir = Sira(cop);
                var bos = new Dugme("Geri Dönüşüm Kutusu'nu boşalt", DugmeTuru.Ikincil, SimgeTuru.Carpi);
                bos.Click += delegate
                {
                    // The default button is No, so pressing Enter does not empty the bin.
                    if (MessageBox.Show(F, "Geri Dönüşüm Kutusu'ndaki " + Bicim.Sayi(s.CopKutusuSayi) + " öğe (" + Bicim.Boyut(s.CopKutusuBoyut) + ") kalıcı olarak silinecek. Devam edilsin mi?",
                        "Temizlik", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
                    if (Temizleyici.CopKutusunuBosalt(F.Handle))
                    {
                        // After a successful empty, the bin size and count are read again into the
                        // result's fields and the whole view is rebuilt. A failed empty leaves the
                        // numbers as they were.
                        Temizleyici.CopKutusu(out s.CopKutusuBoyut, out s.CopKutusuSayi);
                        Goster();
                    }
                    else MessageBox.Show(F, "Geri Dönüşüm Kutusu boşaltılamadı.", "Temizlik", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                };
                satir.Controls.Add(bos);
            }

            // Windows güncelleme artıkları: bu dosyalara kendimiz dokunmayız; Windows'un güvenli
            // yolu Disk Temizleme'dir (yönetici ister; gerekirse ister).
            var wu = DinamikBolum("Windows güncelleme artıkları", "Eski Windows güncellemelerinin dosyaları yönetici izniyle ve Windows'un kendi Disk Temizleme aracıyla silinir. ZalraBex Antivirüs bu dosyalara dokunmaz.");
            // A negative value stands for a folder size that could not be read, the same
            // convention as the recycle bin.
            Bilgi(wu, s.GuncellemeArtigi >= 0 ? "Güncelleme indirme klasörü: " + Bicim.Boyut(s.GuncellemeArtigi) : "Güncelleme klasörünün boyutu bu kullanıcıyla okunamadı.", Tema.Murekkep);
            var artikSira = Sira(wu);
            var dt = new Dugme("Disk Temizleme'yi aç", DugmeTuru.Ikincil, SimgeTuru.Klasor);
            // Only launches Disk Cleanup through the shell. Any failure to start it is caught and
            // shown as a message.
            dt.Click += delegate { try { Process.Start(new ProcessStartInfo("cleanmgr.exe") { UseShellExecute = true }); } catch { MessageBox.Show(F, "Disk Temizleme açılamadı.", "Temizlik"); } };
            artikSira.Controls.Add(dt);

            if (s.Incelenecek.Count > 0)
            {
                var k = DinamikBolum("İncelenecek dosyalar", "Hiçbiri kendiliğinden seçilmez. “Öğeleri göster” ile listeyi açıp gerekmediğinden emin olduklarınızı seçin.");
                foreach (var kat in s.Incelenecek) KategoriSatiri(k, kat);
            }

            Akis.ResumeLayout();
            SecimYaz();
            _temizle.Visible = true;
        }

        /// <summary>
        /// Adds one row for a category: checkbox, size label and list button, followed by its
        /// description and optional warning.
        /// </summary>
        private void KategoriSatiri(Kart k, TemizlikKategorisi kat)
        {
            var satir = new TableLayoutPanel { ColumnCount = 3, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, BackColor = Color.Transparent, Margin = new Padding(0, 0, 0, Tema.D(10)) };
            satir.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            satir.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            satir.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            // In review categories the box is disabled and starts unticked. Items there can only
            // be chosen through the list dialog, and the box's CheckedChanged handler never runs
            // for them.
            var cb = new CheckBox
            {
                Text = kat.Ad,
                AutoSize = true,
                Font = Tema.KartBaslik.Value,
                ForeColor = Tema.Murekkep,
                Checked = !kat.Inceleme && kat.Acik,
                Enabled = !kat.Inceleme, // İncelenecek grupta hiçbir şey kendiliğinden seçilmez
                Margin = new Padding(0, 0, Tema.D(8), 0),
                Anchor = AnchorStyles.Left,
            };
            var boyut = new Etiket("", Tema.Govde.Value, Tema.Altin) { Margin = new Padding(0, 0, Tema.D(12), 0), Anchor = AnchorStyles.Right };
            var goster = new Dugme("Öğeleri göster", DugmeTuru.Hayalet, null) { Margin = new Padding(0) };

            // Review categories show selected against total, for example "12 öğe · 40 MB seçili /
            // 300 MB"; other categories show only the total.
            Action yaz = delegate
            {
                boyut.Text = kat.Ogeler.Count + " öğe · " + (kat.Inceleme ? Bicim.Boyut(kat.SeciliToplam) + " seçili / " + Bicim.Boyut(kat.Toplam) : Bicim.Boyut(kat.Toplam));
            };
            // Ticking or unticking the box applies to every item in the category, including any
            // chosen individually in the dialog.
            cb.CheckedChanged += delegate
            {
                kat.Acik = cb.Checked;
                foreach (var o in kat.Ogeler) o.Secili = cb.Checked;
                yaz();
                SecimYaz();
            };
            goster.Click += delegate
            {
                using (var l = new OgeListesi(kat)) l.ShowDialog(F);
                // Listede yapılan seçim de geri yansıtılsın
                if (!kat.Inceleme)
                {
                    // The list dialog can change individual items, so the category box follows
                    // them: it is ticked if any item is still selected. Setting Checked fires
                    // CheckedChanged, which copies the box state onto every item in the category,
                    // so the dialog's choice is put back afterwards.
                    var secim = kat.Ogeler.Select(x => x.Secili).ToList();
                    cb.Checked = secim.Contains(true);
                    for (int i = 0; i < secim.Count; i++) kat.Ogeler[i].Secili = secim[i];
                    // Set directly because CheckedChanged does not fire when the box already had
                    // this value.
                    kat.Acik = cb.Checked;
                }
                yaz();
                SecimYaz();
            };

            satir.Controls.Add(cb, 0, 0);
            satir.Controls.Add(boyut, 1, 0);
            satir.Controls.Add(goster, 2, 0);
            Ekle(k, satir);
            Bilgi(k, kat.Aciklama + (kat.Uyari != null ? " " + kat.Uyari : ""), Tema.Gri);
            yaz();
        }

        /// <summary>
        /// Junk categories count only while their box is ticked. Review categories count every
        /// selected item regardless of Acik. A path found in more than one category is taken once,
        /// case-insensitively, using the first occurrence.
        /// </summary>
        private IEnumerable<TemizlikOgesi> Secilenler()
        {
            if (_sonuc == null) return Enumerable.Empty<TemizlikOgesi>();
            return _sonuc.Gereksiz.Where(k => k.Acik).SelectMany(k => k.Ogeler.Where(o => o.Secili))
                .Concat(_sonuc.Incelenecek.SelectMany(k => k.Ogeler.Where(o => o.Secili)))
                .GroupBy(o => o.Yol, StringComparer.OrdinalIgnoreCase) // aynı yol bir kez sayılsın
                .Select(g => g.First()).ToList();
        }
        /// <summary>
        /// With nothing selected the button shows its plain label and is disabled. Otherwise it
        /// shows the count and total size, for example "Temizle · 3 öğe · 1,2 GB".
        /// </summary>
        private void SecimYaz()
        {
            var liste = Secilenler().ToList();
            _temizle.Text = liste.Count == 0 ? "Seçilenleri temizle"
                : "Temizle · " + Bicim.Sayi(liste.Count) + " öğe · " + Bicim.Boyut(liste.Sum(o => o.Boyut));
            _temizle.Enabled = liste.Count > 0;
            _temizle.Invalidate();
            // The row is laid out again after the label changes.
            if (_temizle.Parent != null) _temizle.Parent.PerformLayout();
        }

        private async void Temizle()
        {
            var liste = Secilenler().ToList();
            if (liste.Count == 0) return;
            // Becomes true when any item from a review category is selected. That adds an extra
            // sentence and switches the dialog to a warning icon.
            bool kisisel = _sonuc.Incelenecek.Any(k => k.Ogeler.Any(o => o.Secili));
            string mesaj = "Seçtiğiniz " + Bicim.Sayi(liste.Count) + " dosya (" + Bicim.Boyut(liste.Sum(o => o.Boyut)) + ") kalıcı olarak silinecek. Bu işlem geri alınamaz."
                + (kisisel ? "\n\nSeçiminizde kişisel dosyalar (büyük, eski ya da kopya) da var; gerekmediklerinden emin olun." : "")
                + "\n\nKullanımdaki dosyalar atlanır.";
            if (MessageBox.Show(F, mesaj, "Silinsin mi?", MessageBoxButtons.YesNo, kisisel ? MessageBoxIcon.Warning : MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;

            _analiz.Enabled = _derin.Enabled = false; _temizle.Enabled = false;
            _durum.Text = "Siliniyor…";
            // Runs with CancellationToken.None, so Stop has no effect on deletion.
            var sonuc = await Task.Run(delegate { return Temizleyici.Sil(liste, CancellationToken.None); });

            _analiz.Enabled = _derin.Enabled = true;
            // The old result is discarded because the files it lists may now be gone. Setting
            // _sonuclandi keeps the outcome text from being overwritten by Yenile.
            _sonuc = null; DinamikTemizle(); _temizle.Visible = false;
            _sonuclandi = true;
            _buyuk.Text = Bicim.Boyut(sonuc.Item1) + " yer açıldı";
            _durum.Text = Bicim.Sayi(sonuc.Item2) + " dosya silindi" + (sonuc.Item3 > 0 ? " · " + Bicim.Sayi(sonuc.Item3) + " dosya kullanımda olduğu ya da izin verilmediği için atlandı" : "") + ". Açılan yer, gerçekten silinen dosyaların boyut toplamıdır.";
            F.HerSeyiYenile();
        }

        private readonly List<Control> _dinamik = new List<Control>();
    }

    /// <summary>Bir temizlik grubundaki tüm öğelerin seçildiği pencere (en çok 5 000 satır).</summary>
    public class OgeListesi : Form
    {
        /// <summary>
        /// The dialog lists at most the first 5,000 items of the category. Its checkboxes are
        /// written back to the items only when OK is clicked. Closing it any other way, or any item
        /// past the first 5,000, keeps the earlier Secili value.
        /// </summary>
        public OgeListesi(TemizlikKategorisi kat)
        {
            Text = kat.Ad;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
            MinimizeBox = false;
            Font = Tema.Govde.Value;
            BackColor = Tema.Kagit;
            Size = new Size(Tema.D(860), Tema.D(560));
            MinimumSize = new Size(Tema.D(560), Tema.D(360));
            Padding = new Padding(Tema.D(14));

            var lv = ListeYardimcisi.Yeni(new[] { ("Dosya", 420), ("Boyut", 90), ("Tarih", 130), ("Not", -1) });
            lv.CheckBoxes = true;
            lv.Dock = DockStyle.Fill;
            // The cut-off list is kept so the info line can compare it with the full count, for
            // example 7,200 items becomes "ilk 5000 öğe gösteriliyor".
            var gosterilen = kat.Ogeler.Take(5000).ToList();
            lv.BeginUpdate();
            foreach (var o in gosterilen)
                lv.Items.Add(new ListViewItem(new[] { o.Yol, Bicim.Boyut(o.Boyut), Bicim.KisaTarih(o.Tarih), o.Not }) { Checked = o.Secili, Tag = o, ToolTipText = o.Yol });
            lv.EndUpdate();

            var alt = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft, BackColor = Color.Transparent, Padding = new Padding(0, Tema.D(10), 0, 0) };
            var tamam = new Dugme("Tamam", DugmeTuru.Birincil, SimgeTuru.Tamam);
            var tumu = new Dugme("Tümünü seç", DugmeTuru.Hayalet, null);
            var hic = new Dugme("Hiçbirini seçme", DugmeTuru.Hayalet, null);
            var ac = new Dugme("Konumunu aç", DugmeTuru.Hayalet, SimgeTuru.Klasor);
            var bilgi = new Etiket("", Tema.Kucuk.Value, Tema.Gri) { Margin = new Padding(0, Tema.D(10), Tema.D(16), 0) };
            Action yaz = delegate
            {
                // Counts and sums only the visible rows that are checked, read through each row's
                // Tag.
                var sec = lv.CheckedItems.Cast<ListViewItem>().Select(i => (TemizlikOgesi)i.Tag).ToList();
                bilgi.Text = sec.Count + " seçili · " + Bicim.Boyut(sec.Sum(x => x.Boyut)) + (kat.Ogeler.Count > gosterilen.Count ? " · ilk " + gosterilen.Count + " öğe gösteriliyor" : "");
            };
            lv.ItemChecked += delegate { yaz(); };
            tamam.Click += delegate
            {
                foreach (ListViewItem it in lv.Items) ((TemizlikOgesi)it.Tag).Secili = it.Checked;
                DialogResult = DialogResult.OK; Close();
            };
            // Select all and select none check every visible row. Each change raises ItemChecked,
            // so the info line stays current.
            tumu.Click += delegate { foreach (ListViewItem it in lv.Items) it.Checked = true; };
            hic.Click += delegate { foreach (ListViewItem it in lv.Items) it.Checked = false; };
            ac.Click += delegate
            {
                // Acts only when exactly one row is selected. Explorer opens the folder with that
                // file highlighted, and a failure to start it is ignored.
                if (lv.SelectedItems.Count == 1) try { Process.Start("explorer.exe", "/select,\"" + ((TemizlikOgesi)lv.SelectedItems[0].Tag).Yol + "\""); } catch { }
            };
            // The panel flows right to left, so OK ends up rightmost and the info label, added
            // last, ends up leftmost.
            foreach (var b in new[] { tamam, tumu, hic, ac }) { b.Margin = new Padding(Tema.D(8), 0, 0, 0); alt.Controls.Add(b); }
            alt.Controls.Add(bilgi);

            var kap = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
            kap.Controls.Add(lv);
            // The fill panel is added before the bottom bar, so docking gives the bar its height
            // first and the list takes the rest.
            Controls.Add(kap); Controls.Add(alt);
            // With no accept button, Enter does not press OK and does not commit the checkboxes.
            AcceptButton = null;
            yaz();
        }
    }
}
