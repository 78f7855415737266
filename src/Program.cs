/*
 * Main picks a path from the first argument. A notification-check mode, the administrator
 * quarantine mode, the screenshot mode and the install and uninstall hooks each run and return
 * before any single-instance check. Every other launch takes a session-local mutex. A second
 * launch forwards its command to the running instance through the named pipe in BoruAdi, which
 * Gonder writes and BoruDinle reads, and then exits. The first launch may run one-time setup,
 * builds AnaForm, starts the pipe listener, wires the scan or cleanup start for its mode and runs
 * the message loop.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DorviVik.Antivirus
{
    static class Program
    {
        // Pipe names are machine-wide, so the session number keeps the pipe per session like the
        // Local\ mutex below.
        static readonly string BoruAdi = "DaldaNia-Komut-" + System.Diagnostics.Process.GetCurrentProcess().SessionId;

        [STAThread]
        static int Main(string[] args)
        {
            // Geliştirici doğrulama modu: güncelleme bildirimini çözer ve sonucu dosyaya yazar.
            if (args.Length >= 2 && args[0] == "--bildirim-dene")
            {
                // The file is read as UTF-8 and passed to Coz; a null result counts as a rejection
                // with SonHata as the reason. The outcome is written beside the input with
                // ".sonuc.txt" appended, before culture, TLS or mutex setup, so a running instance
                // is never contacted.
                UygulamaSurumu u = UygulamaGuncelleyici.Coz(File.ReadAllText(args[1], Encoding.UTF8));
                File.WriteAllText(args[1] + ".sonuc.txt", u == null
                    ? "RED: " + UygulamaGuncelleyici.SonHata
                    : "OK surum=" + u.Surum + " kod=" + u.Kod + " yeni=" + u.YeniMi + " url=" + u.Adres
                        + " sha=" + u.Sha256 + " boyut=" + u.Boyut);
                return 0;
            }
            try
            {
                // Formatting and UI culture both become tr-TR; if that fails the process keeps the
                // system culture.
                Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("tr-TR");
            }
            catch { }
            // The |= adds TLS 1.2 without removing protocols already enabled.
            try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12; }
            catch { }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Ölçek, ekranın DPI değerinden alınır.
            using (var ekran = Graphics.FromHwnd(IntPtr.Zero)) Tema.Olcek = Math.Max(1f, ekran.DpiX / 96f);
            // An environment value overrides the DPI scale, for example 144 DPI gives 1.5. It is
            // parsed with the invariant culture because tr-TR, set above, uses a comma decimal
            // separator. Unlike the DPI value, it is not held at a minimum of 1.
            string olcek = Environment.GetEnvironmentVariable("DORVIVIK_AV_OLCEK");
            if (!string.IsNullOrEmpty(olcek) && float.TryParse(olcek, NumberStyles.Float,
                CultureInfo.InvariantCulture, out float olcekDegeri)) Tema.Olcek = olcekDegeri;
            // The mode is lowercased, so "--TARA" matches "--tara"; with no arguments it is empty
            // and leads to a normal window start.
            string mod = args.Length > 0 ? args[0].ToLowerInvariant() : "";

            // Without a second argument this mode falls through to the normal single-instance
            // start.
            if (mod == "--yonetici-karantina" && args.Length > 1)
                return Karantina.YoneticiModu(args[1]);

            // Belge ekran görüntüsü modu.
            if (mod == "--ekran")
                return Ekran(args.Skip(1).ToArray());

            // Kurulum ve kaldırma kancaları.
            if (mod == "--kurulum-sonrasi")
            {
                Yollar.Hazirla();
                return 0;
            }
            if (mod == "--kaldirma-oncesi")
            {
                // The startup entry is turned off, and the scheduled scan, automatic signature and
                // automatic cleanup settings are set off before Zamanlayici.Uygula is called. No
                // mutex is taken, so this hook also runs while an instance is open.
                Baslangic.Uygula(false);
                Ayarlar.G.ZamanliTur = "kapali";
                Ayarlar.G.ImzaOtomatik = false;
                Ayarlar.G.OtoTemizlik = "kapali";
                Zamanlayici.Uygula();
                return 0;
            }

            // The Local\ prefix scopes the mutex to the session; ilk is true only for the process
            // that created it. The using block keeps it held until Application.Run returns.
            using (var mutex = new Mutex(true, @"Local\DaldaNia-Tek", out bool ilk))
            {
                if (!ilk)
                {
                    // Çalışan örneğe yeni komutu ilet (çift tepsi simgesi olmaz).
                    string komut = "GOSTER";
                    // Arguments map to pipe commands, e.g. "--tara C:\a D:\b" becomes
                    // "TARA\tC:\a\tD:\b". Unknown modes send GOSTER, and "--tepsi" exits silently
                    // because the running instance is already there.
                    if (mod == "--tara") komut = "TARA\t" + string.Join("\t", args.Skip(1));
                    else if (mod == "--zamanli") komut = "ZAMANLI";
                    else if (mod == "--guncelle") komut = "GUNCELLE";
                    else if (mod == "--temizle") komut = "TEMIZLE";
                    else if (mod == "--tepsi") return 0;
                    // The exit code is 0 even when delivery fails, since Gonder ignores its
                    // errors.
                    Gonder(komut);
                    return 0;
                }

                if (mod == "--guncelle")
                {
                    // As first instance, the signature update runs with no window, blocking on
                    // Result while the mutex is held. Exit code 1 reports a failed update.
                    Yollar.Hazirla();
                    ImzaGuncellemeSonuc s = Motor.ImzaGuncelleAsync().Result;
                    return s.Basarili ? 0 : 1;
                }

                // The tray flag goes to the AnaForm constructor for background-style launches.
                bool tepsiModu = mod == "--tepsi" || mod == "--zamanli" || mod == "--temizle";
                // Geliştirici doğrulama modlarında zamanlayıcı/başlangıç ayarlarına dokunulmaz.
                if (Environment.GetEnvironmentVariable("DORVIVIK_AV_VERI") == null)
                    try
                    {
                        // One-time setup is keyed on the KurulumKodu value under HKCU, where a
                        // missing value reads as 0. When it is not 3, the scheduler and startup
                        // entry are applied, and only then is 3 stored. An exception skips the
                        // write, so the next launch retries, and the error is logged.
                        using (RegistryKey k = Registry.CurrentUser.CreateSubKey(@"Software\DorviVik\Antivirus"))
                            if (Convert.ToInt64(k.GetValue("KurulumKodu", 0L)) != 3)
                            {
                                Zamanlayici.Uygula();
                                Baslangic.Uygula(Ayarlar.G.BaslangictaCalis);
                                k.SetValue("KurulumKodu", 3L, RegistryValueKind.QWord);
                            }
                    }
                    catch (Exception ex) { Gunluk.Yaz("İlk kurulum ayarları: " + ex.Message); }
                AnaForm pencere = new AnaForm(tepsiModu)
                {
                    ZamanliCalisma = mod == "--zamanli",
                    TemizlikCalisma = mod == "--temizle"
                };
                if (mod == "--temizle")
                    pencere.HandleCreated += async (s, e) => { await Task.Delay(3000); pencere.OtoTemizlikCalistir(); };
                // The listener starts before Application.Run, so commands from later launches are
                // accepted while the window is up.
                BoruDinle(pencere);

                if (mod == "--tara" && args.Length > 1)
                {
                    var yollar = args.Skip(1).ToList();
                    // Starting on Shown runs the scan once the window appears. The label is the
                    // single path or a count, e.g. three paths give "3 öğe".
                    pencere.Shown += (s, e) => pencere.TaramaBaslat(TaramaTuru.Ozel, yollar, null, yollar.Count == 1 ? yollar[0] : yollar.Count + " öğe", false);
                }
                if (mod == "--zamanli")
                {
                    // The scheduled scan starts 3 seconds after handle creation, with true as its
                    // last argument.
                    pencere.HandleCreated += async (s, e) => { await Task.Delay(3000); pencere.TaramaBaslat(TaramaTuru.Zamanli, null, null, null, true); };
                }

                Application.Run(pencere);
            }
            return 0;
        }

        static void Gonder(string ileti)
        {
            try
            {
                // The client connects to the local machine in write-only mode and waits up to 3000
                // ms. Disposing it closes the pipe, which ends the reader's CopyTo, so one
                // connection carries exactly one command. Any failure drops the message silently.
                using (var istemci = new NamedPipeClientStream(".", BoruAdi, PipeDirection.Out))
                {
                    istemci.Connect(3000);
                    byte[] veri = Encoding.UTF8.GetBytes(ileti);
                    istemci.Write(veri, 0, veri.Length);
                }
            }
            catch { }
        }

        static void BoruDinle(AnaForm f)
        {
            var dinleyici = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        // Only one server instance is allowed, and a new one is created for each
                        // connection. The message is everything read until the client disconnects.
                        // KomutAl runs on the UI thread through BeginInvoke, and after an error
                        // the loop waits 500 ms before listening again. As a background thread it
                        // does not keep the process alive.
                        using (var sunucu = new NamedPipeServerStream(BoruAdi, PipeDirection.In, 1, PipeTransmissionMode.Byte))
                        {
                            sunucu.WaitForConnection();
                            using (var ms = new MemoryStream())
                            {
                                sunucu.CopyTo(ms);
                                string ileti = Encoding.UTF8.GetString(ms.ToArray());
                                if (!f.IsDisposed)
                                    f.BeginInvoke((Action)(() => f.KomutAl(ileti)));
                            }
                        }
                    }
                    catch { Thread.Sleep(500); }
                }
            })
            { IsBackground = true, Name = "Komut borusu" };
            dinleyici.Start();
        }

        // --ekran <enxboy> <klasör> [sayfa ...]: ekran görüntülerini üretir ve çıkar.
        static int Ekran(string[] a)
        {
            // a[0] is the size as "WIDTHxHEIGHT", e.g. "1280x800", and a[1] is the output folder.
            // The remaining names are pages, defaulting to eight page names.
            string[] boy = a[0].Split('x');
            string klasor = a[1];
            Directory.CreateDirectory(klasor);
            string[] sayfalar = a.Length > 2 ? a.Skip(2).ToArray() : new[] { "ana", "tarama", "karantina", "raporlar", "koruma", "zamanlama", "guncelleme", "hakkinda" };
            var f = new AnaForm(false) { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) };
            f.Shown += async (s, e) =>
            {
                // The size is applied once the window is shown, then 2.5 seconds pass before
                // capturing.
                f.Size = new Size(int.Parse(boy[0]), int.Parse(boy[1]));
                await Task.Delay(2500);
                foreach (string p in sayfalar)
                {
                    if (p.StartsWith("tara:"))
                    {
                        // For "tara:<path>" the code waits up to 60 s (600 × 100 ms) for the scan
                        // to start and up to 300 s (3000 × 100 ms) for it to finish.
                        string dosya = p.Substring(5);
                        f.TaramaBaslat(TaramaTuru.Ozel, new System.Collections.Generic.List<string> { dosya }, null, dosya, false);
                        for (int j = 0; j < 600 && !f.TaramaSayfasi.Suruyor; j++) await Task.Delay(100);
                        await Task.Delay(1500);
                        // Tarama sürerken ilerleme sayfası yakalanır.
                        f.Kaydet("tarama", Path.Combine(klasor, "tarama-suruyor.png"));
                        for (int j = 0; j < 3000 && f.TaramaSayfasi.Suruyor; j++) await Task.Delay(100);
                        await Task.Delay(800); // Bitiş ekranının oturması için
                        f.Kaydet("tarama", Path.Combine(klasor, "tarama-bitti.png"));
                    }
                    else if (p.StartsWith("temizlik-analiz"))
                    {
                        f.Git("temizlik");
                        // The "-derin" suffix passes true to Baslat; afterwards the page is
                        // scrolled to 520, 1040 and 1560 and then back to 0.
                        f.TemizlikSayfasi.Baslat(p.EndsWith("-derin"));
                        await Task.Delay(400);
                        // Analiz sürerken ekran yakalanır.
                        f.Kaydet("temizlik", Path.Combine(klasor, "temizlik-suruyor.png"));
                        for (int j = 0; j < 3000 && f.TemizlikSayfasi.Suruyor; j++) await Task.Delay(100);
                        await Task.Delay(800);
                        f.Kaydet("temizlik", Path.Combine(klasor, "temizlik-sonuc.png"));
                        // Sonuç sayfası aşağı kaydırılarak parça parça yakalanır.
                        for (int b = 1; b <= 3; b++)
                        {
                            f.TemizlikSayfasi.Kaydir(b * 520);
                            await Task.Delay(500);
                            f.Kaydet("temizlik", Path.Combine(klasor, "temizlik-sonuc-" + b + ".png"));
                        }
                        f.TemizlikSayfasi.Kaydir(0);
                    }
                    else if (p.StartsWith("temizlik-liste:"))
                    {
                        // Substring(15) skips the "temizlik-liste:" prefix; a null window skips
                        // the entry. Refresh and DoEvents paint the window before screen pixels
                        // are copied, so it must be visible and uncovered.
                        Form liste = f.TemizlikSayfasi.TestListe(p.Substring(15));
                        if (liste == null) continue;
                        await Task.Delay(900);
                        liste.Refresh();
                        Application.DoEvents();
                        // Liste penceresinin ekrandaki içeriği doğrudan kopyalanır, ardından pencere kapatılır.
                        Rectangle r = liste.Bounds;
                        using (Bitmap bmp = new Bitmap(r.Width, r.Height))
                        using (Graphics g = Graphics.FromImage(bmp))
                        {
                            g.CopyFromScreen(r.Location, Point.Empty, r.Size);
                            bmp.Save(Path.Combine(klasor, "temizlik-liste-" + p.Substring(15) + ".png"));
                        }
                        liste.Close();
                    }
                    else if (p == "temizlik-sil")
                    {
                        // The returned tuple holds bytes, files and skipped items, and it is
                        // logged.
                        var tst = f.TemizlikSayfasi.TestSil();
                        Gunluk.Yaz("Test temizlik: " + tst.Item1 + " bayt, " + tst.Item2 + " dosya, atlanan " + tst.Item3);
                        f.TemizlikSayfasi.Kaydir(0);
                        await Task.Delay(600);
                        f.Kaydet("temizlik", Path.Combine(klasor, "temizlik-bitti.png"));
                    }
                    else if (p == "karantinaya-al")
                    {
                        // Only findings whose Durum is "Bulundu" are passed; with no scan result
                        // the argument is null.
                        f.KarantinayaAl(f.TaramaSayfasi.Sonuc?.Bulgular.Where(b => b.Durum == "Bulundu").ToList(), true);
                        await Task.Delay(500);
                        f.Kaydet("tarama", Path.Combine(klasor, "tarama-karantina-sonrasi.png"));
                    }
                    else if (p.StartsWith("geri-yukle"))
                    {
                        KarantinaKaydi son = Karantina.Liste().LastOrDefault();
                        // The newest quarantine entry is restored, and the "-izin" suffix passes
                        // true. No image is saved for this step.
                        if (son != null) { Karantina.GeriYukle(son, p.EndsWith("-izin"), out string iletGeri); Gunluk.Yaz("Test geri yükleme: " + iletGeri); }
                        f.HerSeyiYenile();
                    }
                    else
                    {
                        await Task.Delay(700);
                        // Any other name is treated as a page for Kaydet and as the image file
                        // name.
                        f.Kaydet(p, Path.Combine(klasor, p + ".png"));
                    }
                }
                // Closing the form ends Application.Run, and the mode returns 0.
                f.TamamenKapat();
            };
            Application.Run(f);
            return 0;
        }
    }
}
