/*
 * Main antivirus window: a left sidebar menu switches between pages kept in a dictionary, and a
 * tray icon with a context menu and balloon notices keeps the program reachable while hidden.
 * Creating the window handle starts the one-time setup: paths, Defender status, the downloads
 * watcher, the hourly check timer and a first signature download if none exists. Scans follow one
 * path: TaramaBaslat fills in the targets, reports progress to the scan page through a Progress
 * callback, then quarantines or notifies. Commands from another instance (KomutAl) and
 * drive-arrival messages (WndProc) also lead into these same methods. A user close only hides the
 * window to the tray, except when TamamenKapat sets the flag that lets it really close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DorviVik.Antivirus
{
    public class AnaForm : Form
    {
        /// <summary>
        /// _kenar is the left sidebar holding the logo, menu and version label. _icerik fills the
        /// rest and hosts every page, with only one page visible at a time.
        /// </summary>
        readonly Panel _kenar, _icerik;
        /// <summary>
        /// Pages use the same short keys as the menu items, and Git, HerSeyiYenile and the badge
        /// code look both up by key. A new page therefore needs a matching entry in both
        /// dictionaries.
        /// </summary>
        readonly Dictionary<string, Sayfa> _sayfalar = new Dictionary<string, Sayfa>();
        readonly Dictionary<string, MenuOgesi> _menu = new Dictionary<string, MenuOgesi>();
        /// <summary>
        /// Key of the page on screen. It stays null until the constructor's Git("ana") call, which
        /// is why HerSeyiYenile checks it.
        /// </summary>
        string _aktif;
        readonly NotifyIcon _tepsi;
        /// <summary>
        /// Set only by TamamenKapat, so that OnFormClosing lets the close go ahead instead of
        /// hiding the window.
        /// </summary>
        bool _tamamenKapat;
        /// <summary>
        /// Makes the "running in the background" balloon appear at most once per process.
        /// </summary>
        bool _tepsiBilgisiGosterildi;
        public DefenderDurumu Defender;
        /// <summary>
        /// A new source is made for each scan, and TaramaDurdur cancels whichever one is current.
        /// </summary>
        CancellationTokenSource _taramaIptal;
        readonly IndirmeIzleyici _izleyici;
        public readonly bool ArkaPlanModu;
        /// <summary>
        /// When set, no first signature download is started at startup, a finished clean scan
        /// always gets a balloon, findings bring the window up, and a hidden window exits 9 seconds
        /// after a clean scan.
        /// </summary>
        public bool ZamanliCalisma;
        /// <summary>
        /// When set, OtoTemizlikCalistir exits the application 12 seconds after it finishes, if the
        /// window is still hidden and no scan is running.
        /// </summary>
        public bool TemizlikCalisma;

        /// <summary>
        /// Runs the cleanup scan on a pool thread. Only categories flagged Guvenli are deleted, and
        /// only when the setting allows it; the outcome is reported by balloon. Exceptions are
        /// caught and logged, because one escaping this async void method would reach the UI
        /// message loop unhandled.
        /// </summary>
        public async void OtoTemizlikCalistir()
        {
            try
            {
                var sonuc = await Task.Run(() => Temizleyici.Tara(CancellationToken.None, m => { }, false));
                long silinen = 0;
                if (Ayarlar.G.OtoTemizlikSil)
                {
                    // Flattens the items of every safe category into one deletion list. When the
                    // list is empty the delete call is skipped and silinen stays 0.
                    var guvenli = sonuc.Gereksiz.Where(k => k.Guvenli).SelectMany(k => k.Ogeler).ToList();
                    if (guvenli.Count > 0) silinen = (await Task.Run(() => Temizleyici.Sil(guvenli, CancellationToken.None))).Silinen;
                }
                // With deletion on, only unsafe categories still count, since the safe ones were
                // just deleted; with deletion off, every category counts. The recycle-bin size is
                // clamped at 0. Example: deletion off, categories of 60 MB and 50 MB, bin size -1,
                // gives kalan = 110 MB.
                long kalan = sonuc.Gereksiz.Where(k => !Ayarlar.G.OtoTemizlikSil || !k.Guvenli).Sum(k => k.Toplam) + Math.Max(0, sonuc.CopKutusuBoyut);
                // A balloon appears if anything was deleted or at least 100 MiB (104,857,600
                // bytes) can be freed. Clicking it opens the cleanup page through the "temizlik"
                // target.
                if (silinen > 0 || kalan >= 100L * 1024 * 1024)
                    Bildir(silinen > 0 ? Bicim.Boyut(silinen) + " temizlendi" : Bicim.Boyut(kalan) + " yer açılabilir",
                        (silinen > 0 ? "Otomatik temizlik güvenli türleri sildi. " : "") + (kalan > 0 ? "Gözden geçirmek için tıklayın: " + Bicim.Boyut(kalan) + "." : ""), ToolTipIcon.Info, "temizlik");
                Gunluk.Yaz("Otomatik temizlik: silinen " + silinen + " bayt, kalan " + kalan + " bayt");
            }
            catch (Exception ex) { Gunluk.Yaz("Otomatik temizlik: " + ex.Message); }
            // The 12-second wait leaves the balloon time to show before exiting. The exit is
            // skipped if a scan started in the meantime.
            if (TemizlikCalisma && !Visible)
            {
                await Task.Delay(12000);
                if (!Visible && !Motor.TaramaSuruyor) TamamenKapat();
            }
        }
        readonly SayfaTarama _tarama;
        public SayfaTemizlik TemizlikSayfasi;
        readonly SayfaGuncelleme _guncelleme;
        /// <summary>
        /// Hourly (3,600,000 ms) WinForms timer whose Tick runs GunlukDenetim on the UI thread. It
        /// is started in OnHandleCreated.
        /// </summary>
        readonly System.Windows.Forms.Timer _gunluk = new System.Windows.Forms.Timer { Interval = 60 * 60 * 1000 };
        /// <summary>
        /// Guards the one-time setup in OnHandleCreated, because a window handle can be created
        /// more than once.
        /// </summary>
        bool _baslatildi;
        /// <summary>
        /// True until the first UygulamaDenetle completes, so the yes/no dialog for a new version
        /// is offered only on that first check.
        /// </summary>
        bool _uygDenetimIlk = true;
        /// <summary>
        /// Page that a click on the last balloon opens. Each Bildir overwrites it, so only the
        /// newest balloon's target is used.
        /// </summary>
        string _tepsiHedef;

        public AnaForm(bool arkaPlan)
        {
            ArkaPlanModu = arkaPlan;
            Text = "ZalraBex Antivirüs";
            Icon = Tema.Simge();
            Font = Tema.Govde.Value;
            BackColor = Tema.Kagit;
            AutoScaleMode = AutoScaleMode.None;
            StartPosition = FormStartPosition.CenterScreen;
            MinimumSize = new Size(Tema.D(1040), Tema.D(700));
            var ekran = Screen.PrimaryScreen.WorkingArea;
            // Starts from the design size, capped to the primary screen's work area minus a
            // margin.
            Size = new Size(Math.Min(ekran.Width - Tema.D(40), Tema.D(1120)), Math.Min(ekran.Height - Tema.D(40), Tema.D(740)));
            // If that cap left the window below the minimum, the minimum is lowered to the screen
            // size so the form still fits on small screens.
            if (Width < MinimumSize.Width || Height < MinimumSize.Height)
                MinimumSize = new Size(Math.Min(MinimumSize.Width, ekran.Width), Math.Min(MinimumSize.Height, ekran.Height));
            DoubleBuffered = true;

            _icerik = new Panel { Dock = DockStyle.Fill, BackColor = Tema.Kagit };
            _kenar = new Panel { Dock = DockStyle.Left, Width = Tema.D(232), BackColor = Tema.Kenar };
            // The Fill panel is added before the Left panel. WinForms docks the most recently
            // added control first, so the sidebar takes its width and the content fills what
            // remains.
            Controls.Add(_icerik);
            Controls.Add(_kenar);

            // marka bloğu
            var logo = new Panel { Dock = DockStyle.Top, Height = Tema.D(96), BackColor = Tema.Kenar };
            // The logo bitmap is built once and captured by the Paint handler, instead of being
            // rebuilt on every repaint.
            var logoResim = Tema.Logo(Tema.D(44));
            logo.Paint += (s, e) => {
                var g = e.Graphics; Tema.Kaliteli(g);
                g.DrawImage(logoResim, Tema.D(22), Tema.D(26));
                using (var fb = Tema.Yazi(13f, FontStyle.Bold))
                using (var fk = Tema.Yazi(9f, FontStyle.Regular))
                {
                    var wm = Marka.Wordmark;
                    if (wm != null)
                    {
                        // The wordmark gets the width to the right of the logo minus a 12-unit
                        // margin, at a target height of 20. Height is then recomputed from the
                        // final width to keep the aspect ratio. Example: a 400x100 image gives
                        // width 80 and height 20; if the cap cuts the width to 60, the height
                        // becomes 15. Math.Max(1, …) avoids dividing by zero.
                        int bosGenislik = logo.Width - Tema.D(76) - Tema.D(12), wmYuk = Tema.D(20);
                        int wmGenislik = Math.Min(bosGenislik, wm.Width * wmYuk / Math.Max(1, wm.Height));
                        g.DrawImage(wm, new Rectangle(Tema.D(76), Tema.D(28), wmGenislik, wmGenislik * wm.Height / Math.Max(1, wm.Width)));
                    }
                    else TextRenderer.DrawText(g, "ZalraBex", fb, new Point(Tema.D(76), Tema.D(26)), Color.White, TextFormatFlags.NoPrefix);
                    TextRenderer.DrawText(g, "Antivirüs", fk, new Point(Tema.D(77), Tema.D(50)), Marka.UrunRengi, TextFormatFlags.NoPrefix);
                }
            };
            var altEtiket = new Etiket("Sürüm 1.1.0\nZalraBex Vakfı\nTeknoloji Ofisi", Tema.Kucuk.Value, Color.FromArgb(150, 140, 136)) { Dock = DockStyle.Bottom, AutoSize = false, Height = Tema.D(72), Padding = new Padding(Tema.D(22), 0, 0, Tema.D(12)), TextAlign = ContentAlignment.BottomLeft };
            var ogeler = new[] { ("ana", "Ana sayfa", SimgeTuru.Ev), ("tarama", "Tarama", SimgeTuru.Tara), ("karantina", "Karantina", SimgeTuru.Karantina),
                ("temizlik", "Temizlik", SimgeTuru.Supurge), ("baslangic", "Başlangıç", SimgeTuru.Roket), ("raporlar", "Raporlar", SimgeTuru.Rapor),
                ("koruma", "Koruma", SimgeTuru.Kalkan), ("zamanlama", "Zamanlama", SimgeTuru.Saat), ("guncelleme", "Güncelleme", SimgeTuru.Yenile), ("hakkinda", "Hakkında", SimgeTuru.Bilgi) };
            var menuKutu = new Panel { Dock = DockStyle.Fill, BackColor = Tema.Kenar, Padding = new Padding(0, Tema.D(8), 0, 0) };
            // Each click handler captures the kod of its own loop iteration, so every item opens
            // its own page.
            foreach (var (kod, yazi, simge) in ogeler.Reverse())
            {
                var og = new MenuOgesi(yazi, simge);
                og.Click += (s, e) => Git(kod);
                _menu[kod] = og; menuKutu.Controls.Add(og);
            }
            // Children are added Fill first, then Bottom, then Top, so the logo and version label
            // are docked first and the menu box fills the space between them.
            _kenar.Controls.Add(menuKutu); _kenar.Controls.Add(altEtiket); _kenar.Controls.Add(logo);

            _sayfalar["ana"] = new SayfaAna(this);
            _sayfalar["tarama"] = _tarama = new SayfaTarama(this);
            _sayfalar["karantina"] = new SayfaKarantina(this);
            _sayfalar["temizlik"] = TemizlikSayfasi = new SayfaTemizlik(this);
            _sayfalar["baslangic"] = new SayfaBaslangic(this);
            _sayfalar["raporlar"] = new SayfaRaporlar(this);
            _sayfalar["koruma"] = new SayfaKoruma(this);
            _sayfalar["zamanlama"] = new SayfaZamanlama(this);
            _sayfalar["guncelleme"] = _guncelleme = new SayfaGuncelleme(this);
            _sayfalar["hakkinda"] = new SayfaHakkinda(this);
            // Every page starts hidden inside the content panel; Git decides which one is shown.
            foreach (var s in _sayfalar.Values) { s.Visible = false; _icerik.Controls.Add(s); }

            // The tray icon is visible from construction onward, including background mode where
            // no window appears.
            _tepsi = new NotifyIcon { Icon = Tema.Simge(), Text = "ZalraBex Antivirüs", Visible = true };
            var tepsiMenu = new ContextMenuStrip { Font = Tema.Govde.Value };
            tepsiMenu.Items.Add("Aç", null, (s, e) => Goster());
            tepsiMenu.Items.Add("Hızlı tarama", null, (s, e) => { Goster(); TaramaBaslat(TaramaTuru.Hizli); });
            tepsiMenu.Items.Add("İmzaları güncelle", null, (s, e) => ImzaGuncelle(false));
            tepsiMenu.Items.Add(new ToolStripSeparator());
            tepsiMenu.Items.Add("Çıkış", null, (s, e) => TamamenKapat());
            _tepsi.ContextMenuStrip = tepsiMenu;
            _tepsi.DoubleClick += (s, e) => Goster();
            // A balloon click reopens the window and, if the last Bildir gave a target, jumps to
            // that page.
            _tepsi.BalloonTipClicked += (s, e) => { Goster(); if (_tepsiHedef != null) Git(_tepsiHedef); };

            _izleyici = new IndirmeIzleyici(this);
            _gunluk.Tick += (s, e) => GunlukDenetim();
            // Selects the home page here so _aktif is set before any refresh.
            Git("ana");
        }

        protected override void SetVisibleCore(bool value)
        {
            // In background mode the first show request only creates the handle and keeps the
            // window hidden. OnHandleCreated's startup still runs, and BeginInvoke and device
            // messages work without a visible window. Once the handle exists, later calls pass
            // through unchanged.
            if (ArkaPlanModu && !IsHandleCreated) { CreateHandle(); value = false; }
            base.SetVisibleCore(value);
        }

        protected override async void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (_baslatildi) return;
            _baslatildi = true;
            Yollar.Hazirla();
            // Defender status is read on a pool thread. The pages are refreshed only after the
            // result arrives.
            Defender = await Task.Run(() => DefenderDurumu.Oku());
            HerSeyiYenile();
            IzleyiciyiAyarla();
            _gunluk.Start();
            // With no signature database yet, an update starts right away, except in scheduled-run
            // mode.
            if (!ImzaBilgisi.Oku().Var && !ZamanliCalisma) ImzaGuncelle(false);
            // Uygulama denetimi de en çok 20 saatte bir — başlangıçla aynı anda arka plana bindirmesin.
            await Task.Delay(15000);
            // First run of the periodic checks; the hourly timer repeats them afterwards.
            GunlukDenetim();
        }

        /// <summary>
        /// Each check is rate-limited by a timestamp in the settings: signatures at most every 6
        /// hours and never during a scan, the app version at most every 20 hours. Because it runs
        /// only on hourly ticks, a check can come up to an hour late. Example: signatures last
        /// checked 5.5 h ago are skipped and then updated on the next tick, at 6.5 h.
        /// </summary>
        void GunlukDenetim()
        {
            var a = Ayarlar.G;
            if (a.ImzaOtomatik && (DateTime.Now - a.SonImzaDenetimi.Yerel()).TotalHours >= 6 && !Motor.TaramaSuruyor)
                ImzaGuncelle(false);
            if (a.UygulamaGuncellemeDenetle && (DateTime.Now - a.SonUygulamaDenetimi.Yerel()).TotalHours >= 20)
                UygulamaDenetle();
            // The continuation runs on a pool thread, so it posts back with BeginInvoke. The
            // IsDisposed check avoids posting to a form that has already closed.
            Task.Run(() => DefenderDurumu.Oku()).ContinueWith(t => { if (!IsDisposed) BeginInvoke((Action)(() => { Defender = t.Result; HerSeyiYenile(); })); });
        }

        /// <summary>
        /// A balloon appears for a version newer than the current one, unless it is the version the
        /// user chose to skip. Answering No to the first-check dialog stores the version as
        /// skipped, so neither the balloon nor the dialog returns for it.
        /// </summary>
        async void UygulamaDenetle()
        {
            var u = await UygulamaGuncelleyici.DenetleAsync();
            _guncelleme.UygulamaSonucu(u, false);
            if (u != null && u.YeniMi && u.Surum != Ayarlar.G.AtlananSurum)
            {
                Bildir("Yeni sürüm var", "ZalraBex Antivirüs " + u.Surum + " yayımlandı. Kurmak için tıklayın.", ToolTipIcon.Info, "guncelleme");
                if (Visible && _uygDenetimIlk)
                {
                    if (MessageBox.Show(this, "Yeni sürüm var: " + u.Surum + (string.IsNullOrEmpty(u.Notlar) ? "" : "\n\n" + u.Notlar) + "\n\nŞimdi indirip kurmak ister misiniz? İndirilen dosyanın doğrulama kodu denetlenir.",
                        "Yeni sürüm var", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                        Git("guncelleme");
                    else { Ayarlar.G.AtlananSurum = u.Surum; Ayarlar.Kaydet(); }
                }
            }
            // Cleared even when no update was found, so later checks show only the balloon and
            // never the dialog.
            _uygDenetimIlk = false;
        }

        /// <summary>
        /// Unknown keys are ignored. Each menu item is repainted with its selection state, the
        /// target page is refreshed before it becomes visible, and all other pages are then hidden.
        /// </summary>
        public void Git(string kod)
        {
            if (!_sayfalar.ContainsKey(kod)) return;
            _aktif = kod;
            foreach (var kv in _menu) { kv.Value.Secili = kv.Key == kod; kv.Value.Invalidate(); }
            var sayfa = _sayfalar[kod];
            sayfa.Yenile();
            sayfa.Visible = true;
            sayfa.BringToFront();
            foreach (var kv in _sayfalar) if (kv.Key != kod) kv.Value.Visible = false;
        }

        public void HerSeyiYenile()
        {
            // Called from async continuations and progress callbacks that may arrive after the
            // form has closed, so it returns early once disposed. Only the active page is
            // refreshed, not all of them.
            if (IsDisposed) return;
            if (_aktif != null) _sayfalar[_aktif].Yenile();
            _menu["tarama"].Rozet = CozulmemisBulgular();
            _menu["tarama"].Invalidate();
            // The quarantine badge shows how many files are in quarantine.
            _menu["karantina"].Rozet = Karantina.Liste().Count;
            _menu["karantina"].Invalidate();
            _tepsi.Text = Motor.TaramaSuruyor ? "ZalraBex Antivirüs – tarama sürüyor" : "ZalraBex Antivirüs";
        }

        /// <summary>
        /// Counts findings in the scan page's last result that are still "Bulundu", that is, not
        /// quarantined, deleted or failed. Returns 0 before any scan.
        /// </summary>
        public int CozulmemisBulgular() => _tarama.Sonuc == null ? 0 : _tarama.Sonuc.Bulgular.Count(b => b.Durum == "Bulundu");

        public void Goster()
        {
            // Show is called only when hidden; the window is restored from minimized and then
            // brought forward.
            if (!Visible) Show();
            if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
            Activate(); BringToFront();
        }

        public void Bildir(string baslik, string metin, ToolTipIcon ikon, string hedef = null)
        {
            // The target is stored before the balloon shows. Errors from ShowBalloonTip are
            // swallowed so a failed notice does not stop a scan or update flow.
            _tepsiHedef = hedef;
            try { _tepsi.ShowBalloonTip(8000, baslik, metin, ikon); } catch { }
        }

        /// <summary>
        /// Windows Güvenliği'nin tehdit ekranını açar; açılamazsa ayarlardaki Windows Güvenliği ekranını dener.
        /// </summary>
        public void WindowsGuvenligiAc()
        {
            // Opens the URI through the shell. If the threat page fails, the settings page is
            // tried, and a second failure is ignored.
            try { Process.Start(new ProcessStartInfo("windowsdefender://threat/") { UseShellExecute = true }); }
            catch
            {
                try { Process.Start(new ProcessStartInfo("ms-settings:windowsdefender") { UseShellExecute = true }); } catch { }
            }
        }

        public void OzelTaramaSec()
        {
            var f = new OzelSecimFormu();
            // Cancel or an empty selection does nothing. The target name is the single path or "N
            // öğe".
            if (f.ShowDialog(this) != DialogResult.OK || f.Secilenler.Count == 0) return;
            TaramaBaslat(TaramaTuru.Ozel, f.Secilenler, null, f.Secilenler.Count == 1 ? f.Secilenler[0] : f.Secilenler.Count + " öğe");
        }

        /// <summary>
        /// Refuses to start if the engine or the page reports a running scan, or if no signatures
        /// exist. Background callers get no dialog and no page switch in those cases. Otherwise the
        /// targets are filled in by scan type, the page is marked as started, the engine runs, and
        /// the findings are quarantined or announced.
        /// </summary>
        public async void TaramaBaslat(TaramaTuru tur, List<string> kokler = null, List<string> tekler = null, string hedefAdi = null, bool arkaPlan = false)
        {
            if (Motor.TaramaSuruyor || _tarama.Suruyor)
            {
                if (!arkaPlan) { Git("tarama"); MessageBox.Show(this, "Bir tarama zaten sürüyor. Bitmesini bekleyin ya da durdurun.", "ZalraBex Antivirüs", MessageBoxButtons.OK, MessageBoxIcon.Information); }
                return;
            }
            // İmza veritabanı yoksa tarama başlamaz; kullanıcı güncelleme ekranına yönlendirilir.
            if (!ImzaBilgisi.Oku().Var)
            {
                if (!arkaPlan)
                {
                    Git("guncelleme");
                    MessageBox.Show(this, Motor.Guncelleniyor ? "İmzalar şu anda indiriliyor. İndirme bitince taramayı başlatabilirsiniz."
                        : "Tarama için önce imza veritabanının indirilmesi gerekiyor. “İmzaları şimdi güncelle” düğmesine basın (internet gerekir).",
                        "ZalraBex Antivirüs", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                return;
            }
            switch (tur)
            {
                case TaramaTuru.Hizli:
                    // Quick scan: folder roots from the engine plus individual files, which are
                    // collected on a pool thread.
                    kokler = Motor.HizliHedefler();
                    tekler = await Task.Run(() => Motor.HizliTekDosyalar());
                    hedefAdi = "İndirilenler, masaüstü, geçici dosyalar, başlangıç ve çalışan programlar";
                    break;
                // Full scan: the target name lists every root, joined by commas.
                case TaramaTuru.Tam: kokler = Motor.TamHedefler(); hedefAdi = string.Join(", ", kokler); break;
                case TaramaTuru.Zamanli:
                    // Scheduled scan follows the ZamanliTarama setting: "tam" means a full scan,
                    // and any other value means a quick one.
                    kokler = Ayarlar.G.ZamanliTarama == "tam" ? Motor.TamHedefler() : Motor.HizliHedefler();
                    tekler = Ayarlar.G.ZamanliTarama == "tam" ? null : await Task.Run(() => Motor.HizliTekDosyalar());
                    hedefAdi = Ayarlar.G.ZamanliTarama == "tam" ? "Tüm sabit diskler" : "Hızlı tarama konumları";
                    break;
            }
            _taramaIptal = new CancellationTokenSource();
            var sonuc = new TaramaSonucu { Tur = TaramaSonucu.TurAdi(tur) };
            _tarama.Basladi(sonuc, hedefAdi);
            if (!arkaPlan) Git("tarama");
            // Set before HerSeyiYenile so the tray tooltip already shows the scanning text.
            Motor.TaramaSuruyor = true;
            HerSeyiYenile();

            // Progress<T> is created on the UI thread and captures its context, so this lambda
            // runs there. A full refresh happens only when there is a new finding, not on every
            // progress report.
            var ilerleme = new Progress<TaramaIlerleme>(i =>
            {
                if (IsDisposed) return;
                _tarama.Ilerledi(i);
                if (i.YeniBulgu != null) HerSeyiYenile();   // rozetleri ve tepsiyi o sırada güncelle
            });
            // The final flag is true for background callers and for scheduled scans.
            var s = await Motor.TaraAsync(tur, kokler, tekler, hedefAdi, ilerleme, _taramaIptal.Token, arkaPlan || tur == TaramaTuru.Zamanli);
            _tarama.Bitti(s);

            if (s.Bulgular.Count > 0)
            {
                // Auto-quarantine runs in silent mode, so a background scan never shows the
                // administrator prompt.
                if (Ayarlar.G.OtomatikKarantina) KarantinayaAl(s.Bulgular.ToList(), true);
                // Files in use or needing rights stay "Bulundu" in silent mode, so only a run that
                // took every file says so.
                bool alindi = Ayarlar.G.OtomatikKarantina && s.Bulgular.All(b => b.Durum == "Karantinada" || b.Durum == "Silindi");
                Bildir(s.Bulgular.Count + " tehdit bulundu", s.Tur + " tamamlandı. " + (alindi ? "Dosyalar karantinaya alındı." : "Ne yapılacağını seçmek için tıklayın."), ToolTipIcon.Warning, "tarama");
                // With findings, in scheduled or background mode, the window is brought up so the
                // user sees them.
                if (ZamanliCalisma || ArkaPlanModu) Goster();
            }
            else if (!Visible || ZamanliCalisma)
                Bildir(s.Tur + " tamamlandı", string.IsNullOrEmpty(s.Hata) ? Bicim.Sayi(s.TaranmisDosya) + " dosya tarandı, tehdit bulunmadı." : s.Hata, ToolTipIcon.Info, "raporlar");
            HerSeyiYenile();
            // Exits only for a clean scheduled run with a hidden window. The 9-second delay keeps
            // the balloon on screen.
            if (ZamanliCalisma && s.Bulgular.Count == 0 && !Visible) { await Task.Delay(9000); TamamenKapat(); }
        }

        public void TaramaDurdur()
        {
            // Only requests cancellation. Exceptions, such as one from an already disposed source,
            // are ignored.
            try { _taramaIptal?.Cancel(); } catch { }
        }

        /// <summary>Bulguları karantinaya alır. Yetki gereken ya da kullanımdaki dosyalar için, sessiz değilse,
        /// yönetici izniyle yeniden denemek isteyip istemediği sorulur; alınamayanlar notla işaretlenir.</summary>
        public void KarantinayaAl(List<Bulgu> l, bool sessiz = false)
        {
            // Null or empty input does nothing, not even saving the report.
            if (l == null || l.Count == 0) return;
            var iznisiz = new List<Bulgu>();
            foreach (var b in l)
            {
                string er;
                // Tamam becomes Karantinada. Bulunamadi becomes Silindi with a note. YetkiGerek
                // and Kullanimda are gathered for an elevated retry. Any other result becomes Hata
                // with the error text.
                var s = Karantina.Al(b.Yol, b.Tehdit, out er);
                if (s == IslemSonucu.Tamam) { b.Durum = "Karantinada"; b.Not = ""; }
                else if (s == IslemSonucu.Bulunamadi) { b.Durum = "Silindi"; b.Not = "dosya artık yok"; }
                else if (s == IslemSonucu.YetkiGerek || s == IslemSonucu.Kullanimda) iznisiz.Add(b);
                else { b.Durum = "Hata"; b.Not = er; }
            }
            if (iznisiz.Count > 0)
            {
                // In silent mode, or when the answer is No, gathered files keep their status and
                // get a note. On Yes, if the elevated attempt returns false, every gathered file
                // goes back to Bulundu.
                if (!sessiz && MessageBox.Show(this, iznisiz.Count + " dosya için yönetici izni gerekiyor ya da dosya kullanımda.\n\nYönetici izniyle yeniden denensin mi? Kullanımdaki dosyalar bilgisayar yeniden başlatılınca silinir.",
                    "Yönetici izni", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    if (!Karantina.YoneticiIleAl(iznisiz))
                        foreach (var b in iznisiz) { b.Durum = "Bulundu"; b.Not = "yönetici izni verilmedi"; }
                }
                else foreach (var b in iznisiz) b.Not = "yönetici izni gerekiyor";
            }
            // Saves and redraws the scan page's current result, even when the list passed in came
            // from elsewhere.
            if (_tarama.Sonuc != null) Raporlar.Kaydet(_tarama.Sonuc);
            _tarama.ListeyiDoldur();
            HerSeyiYenile();
        }

        public void RaporKaydet(TaramaSonucu r)
        {
            if (r == null) return;
            // Line endings are first collapsed to LF so existing CRLF pairs do not become CR CR
            // LF, then expanded to CRLF. UTF8Encoding(true) writes a byte-order mark.
            using (var d = new SaveFileDialog { Filter = "Metin dosyası (*.txt)|*.txt", FileName = "DorviVik-Antivirus-Rapor-" + r.Kimlik + ".txt" })
                if (d.ShowDialog(this) == DialogResult.OK) File.WriteAllText(d.FileName, Raporlar.Metin(r).Replace("\r\n", "\n").Replace("\n", "\r\n"), new System.Text.UTF8Encoding(true));
        }

        public async void ImzaGuncelle(bool elle)
        {
            // If an update is already running, a user request only opens the update page. elle
            // marks a user request, which alone switches pages and shows the failure dialog.
            if (Motor.Guncelleniyor) { if (elle) Git("guncelleme"); return; }
            if (elle) Git("guncelleme");
            _guncelleme.ImzaIslem("İmza sunucusuna bağlanılıyor…");
            // The status callback may run off the UI thread, so each message is posted with
            // BeginInvoke unless the form is disposed.
            var islem = Motor.ImzaGuncelleAsync(s => { if (!IsDisposed) BeginInvoke((Action)(() => _guncelleme.ImzaIslem(s))); }, CancellationToken.None);
            // Güncellemenin başladığı ekranlara hemen yansısın.
            HerSeyiYenile();
            var r = await islem;
            _guncelleme.ImzaIslem(r.Mesaj);
            // Failures get a dialog only for user requests. Success gets a balloon only if
            // signatures changed while the window was hidden.
            if (!r.Basarili && elle)
                MessageBox.Show(this, r.Mesaj, "İmza güncellemesi", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            else if (r.Basarili && r.Degisti && !Visible)
                Bildir("İmzalar güncellendi", "Günlük imza sürümü " + ImzaBilgisi.Oku().GunlukSurum, ToolTipIcon.Info);
            HerSeyiYenile();
        }

        public void IzleyiciyiAyarla() => _izleyici.Ayarla(Ayarlar.G.IndirilenleriIzle);

        /// <summary>İndirilenler izleyicisi dosya bildirdiğinde: otomatik karantina açıksa karantinaya al; kapalıysa tarama ekranında göster.</summary>
        public async void IndirilenleriTara(List<string> dosyalar)
        {
            // Scans the reported files without progress or cancellation, with the background flag
            // set. A clean result returns silently.
            var sonuc = await Motor.TaraAsync(TaramaTuru.Indirilen, dosyalar, null, dosyalar.Count == 1 ? dosyalar[0] : dosyalar.Count + " indirilen dosya", null, CancellationToken.None, true);
            if (sonuc.Bulgular.Count == 0) return;
            if (Ayarlar.G.OtomatikKarantina)
            {
                // Unlike KarantinayaAl, there is no elevated retry: any result other than Tamam
                // leaves the file "Bulundu" with the error as its note.
                foreach (var b in sonuc.Bulgular) { string er; var s = Karantina.Al(b.Yol, b.Tehdit, out er); b.Durum = s == IslemSonucu.Tamam ? "Karantinada" : "Bulundu"; b.Not = s == IslemSonucu.Tamam ? "" : er; }
                Raporlar.Kaydet(sonuc);
                // The balloon names only the first finding. It says "quarantined" only when every
                // finding was quarantined.
                Bildir("İndirilen dosyada tehdit", Path.GetFileName(sonuc.Bulgular[0].Yol) + ": " + sonuc.Bulgular[0].Tehdit + (sonuc.Bulgular.All(b => b.Durum == "Karantinada") ? ". Karantinaya alındı." : ". Karantinaya alınamadı."), ToolTipIcon.Warning, "karantina");
                HerSeyiYenile();
            }
            else
            {
                // Tarama o sırada sürmüyorsa bu sonucu tarama ekranında göster.
                if (!_tarama.Suruyor) { _tarama.Sonuc = sonuc; _tarama.Bitti(sonuc); }
                // The window and scan page are shown even when a running scan kept this result off
                // the page.
                Goster(); Git("tarama");
                Bildir("İndirilen dosyada tehdit", Path.GetFileName(sonuc.Bulgular[0].Yol) + ": " + sonuc.Bulgular[0].Tehdit, ToolTipIcon.Warning, "tarama");
                HerSeyiYenile();
            }
        }

        // — USB takma —
        const int WM_DEVICECHANGE = 0x0219, DBT_DEVICEARRIVAL = 0x8000, DBT_DEVTYP_VOLUME = 2;
        /// <summary>
        /// Sequential layout so marshalling reads the header fields (size, device type, reserved)
        /// followed by the drive-letter bitmask and the flags.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
        struct DEV_BROADCAST_VOLUME { public int Size, DeviceType, Reserved, UnitMask; public short Flags; }

        protected override void WndProc(ref Message m)
        {
            // Base processing runs first, so normal message handling is unaffected. Only an
            // arrival event with a non-null LParam is inspected.
            base.WndProc(ref m);
            if (m.Msg == WM_DEVICECHANGE && m.WParam.ToInt32() == DBT_DEVICEARRIVAL && m.LParam != IntPtr.Zero)
            {
                try
                {
                    var d = (DEV_BROADCAST_VOLUME)System.Runtime.InteropServices.Marshal.PtrToStructure(m.LParam, typeof(DEV_BROADCAST_VOLUME));
                    // Bit 0 of UnitMask is A: and bit 25 is Z:, with each set bit one drive.
                    // Example: mask 0x10 sets bit 4, giving "E:\". BeginInvoke defers the drive
                    // checks and dialogs until after WndProc returns.
                    if (d.DeviceType == DBT_DEVTYP_VOLUME)
                        for (int h = 0; h < 26; h++) if ((d.UnitMask & (1 << h)) != 0)
                        {
                            string kok = ((char)('A' + h)) + ":\\";
                            BeginInvoke((Action)(() => UsbTakildi(kok)));
                        }
                }
                catch { }
            }
        }

        void UsbTakildi(string kok)
        {
            DriveInfo di;
            // Only removable, ready drives go on. DriveInfo errors end the handling silently.
            try { di = new DriveInfo(kok); if (di.DriveType != DriveType.Removable || !di.IsReady) return; }
            catch { return; }
            var a = Ayarlar.G;
            string etiket = string.IsNullOrEmpty(di.VolumeLabel) ? "USB disk" : di.VolumeLabel;
            // The auto-scan setting takes priority over asking. The scan runs in background mode
            // when the window is hidden.
            if (a.UsbOtomatikTara)
            {
                Bildir("USB disk taranıyor", etiket + " (" + kok.TrimEnd('\\') + ")", ToolTipIcon.Info, "tarama");
                TaramaBaslat(TaramaTuru.Usb, new List<string> { kok }, null, etiket + " (" + kok + ")", !Visible);
            }
            else if (a.UsbSor)
            {
                using (var d = new UsbFormu(etiket, kok))
                {
                    var cevap = d.ShowDialog();
                    // "Always" turns on auto-scan for later drives and saves it, even when this
                    // drive's answer was No.
                    if (d.HerZaman) { a.UsbOtomatikTara = true; Ayarlar.Kaydet(); }
                    if (cevap == DialogResult.Yes) { Goster(); TaramaBaslat(TaramaTuru.Usb, new List<string> { kok }, null, etiket + " (" + kok + ")"); }
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // A user close hides the window when start-at-login is on or a scan is running. Other
            // close reasons, such as shutdown or TamamenKapat, fall through: the scan is cancelled
            // and the tray icon is hidden.
            if (!_tamamenKapat && e.CloseReason == CloseReason.UserClosing && (Ayarlar.G.BaslangictaCalis || Motor.TaramaSuruyor))
            {
                // Program kapanmaz: pencere gizlenir, bir kez bildirilir ve tepsiden yeniden açılabilir.
                e.Cancel = true;
                Hide();
                if (!_tepsiBilgisiGosterildi)
                {
                    Bildir("ZalraBex Antivirüs arka planda çalışıyor", Motor.TaramaSuruyor
                        ? "Tarama sürüyor. Bitince haber verilecek." : "USB ve indirme denetimi için bildirim alanında duruyor. Tamamen kapatmak için simgeye sağ tıklayıp Çıkış'ı seçin.", ToolTipIcon.Info);
                    _tepsiBilgisiGosterildi = true;
                }
                return;
            }
            TaramaDurdur();
            _tepsi.Visible = false;
            base.OnFormClosing(e);
        }

        public void TamamenKapat()
        {
            // The flag is set first so OnFormClosing does not cancel this close. Application.Exit
            // then ends the message loop.
            _tamamenKapat = true;
            TaramaDurdur();
            _tepsi.Visible = false;
            Close();
            Application.Exit();
        }

        public SayfaTarama TaramaSayfasi => _tarama;

        /// <summary>Yeni açılan bir örneğin çalışan örneğe gönderdiği komutu işler.</summary>
        public void KomutAl(string komut)
        {
            // Command and argument are split at the first tab only, so the argument keeps its own
            // tabs. TARA splits those into paths and drops empty entries. Example:
            // "TARA\tC:\a\t\tD:\b" gives two paths. Unknown commands are ignored.
            var p = komut.Split(new[] { '\t' }, 2);
            switch (p[0])
            {
                case "GOSTER":
                    Goster();
                    break;
                case "TARA":
                {
                    Goster();
                    var yollar = p.Length > 1 ? p[1].Split('\t').Where(x => x.Length > 0).ToList() : new List<string>();
                    if (yollar.Count > 0) TaramaBaslat(TaramaTuru.Ozel, yollar, null, yollar.Count == 1 ? yollar[0] : yollar.Count + " öğe");
                    break;
                }
                case "ZAMANLI":
                    // The scheduled scan runs in background mode when the window is hidden.
                    TaramaBaslat(TaramaTuru.Zamanli, null, null, null, !Visible);
                    break;
                case "GUNCELLE":
                    ImzaGuncelle(false);
                    break;
                case "TEMIZLE":
                    OtoTemizlikCalistir();
                    break;
            }
        }

        /// <summary>Verilen sayfayı açar ve pencerenin istemci alanının ekran görüntüsünü PNG olarak kaydeder.</summary>
        public void Kaydet(string sayfa, string dosya)
        {
            Git(sayfa);
            Application.DoEvents();      // sayfanın çizimi bitsin, sonra yakalansın
            // DoEvents before and after Refresh lets pending layout and paint messages finish, so
            // the screenshot shows the finished page.
            Refresh();
            Application.DoEvents();
            var konum = RectangleToScreen(ClientRectangle);
            using (var b = new Bitmap(konum.Width, konum.Height))
            {
                // CopyFromScreen copies real screen pixels, so the window must be on screen and
                // anything covering it appears in the image.
                using (var g = Graphics.FromImage(b)) g.CopyFromScreen(konum.Location, Point.Empty, konum.Size);
                b.Save(dosya, System.Drawing.Imaging.ImageFormat.Png);
            }
            // kontrol dökümü — ortam değişkeniyle açılır
            if (Environment.GetEnvironmentVariable("DORVIVIK_AV_DOKUM") == "1")
            {
                // Builds an indented tree of visible controls with type, bounds, horizontal
                // padding, maximum size and text cut to 30 characters. Hidden controls and their
                // children are skipped. The result is saved next to the PNG with ".txt" appended.
                var sb = new System.Text.StringBuilder();
                void D(Control c, int d)
                {
                    if (!c.Visible) return;
                    var ad = c.Text ?? "";
                    if (ad.Length > 30) ad = ad.Substring(0, 30);
                    sb.AppendLine(new string(' ', d * 2) + c.GetType().Name + " " + c.Bounds.ToString() + " pad=" + c.Padding.Horizontal + " max=" + c.MaximumSize.ToString() + " '" + ad.Replace("\n", " ") + "'");
                    foreach (Control cc in c.Controls) D(cc, d + 1);
                }
                D(this, 0);
                File.WriteAllText(dosya + ".txt", sb.ToString());
            }
        }
    }
}
