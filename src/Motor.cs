/*
 * Runs the ClamAV command-line tools as child processes and turns their output into results. A
 * scan lists its own target files in Listele, writes them to a temporary file for clamscan, parses
 * each output line back into counts and Bulgu findings, then saves and logs the TaramaSonucu. An
 * update runs freshclam and maps its exit code to an ImzaGuncellemeSonuc. Both jobs run on the
 * thread pool with a flag raised for their duration, and both read output through Bekle, which
 * hands lines over one at a time and kills the process on cancellation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace DorviVik.Antivirus
{
    /// <summary>Yollar.Motor içindeki ClamAV komut satırı araçlarını (clamscan, freshclam) çalıştırır.</summary>
    public static class Motor
    {
        /// <summary>
        /// Volatile so a value written from the pool thread is seen at once by readers on other
        /// threads.
        /// </summary>
        public static volatile bool TaramaSuruyor;
        static volatile bool _guncelleniyor;
        public static bool Guncelleniyor => _guncelleniyor;
        public static bool Kurulu => File.Exists(Yollar.Clamscan);
        static string _surum;

        /// <summary>"ClamAV 1.4.6/27000/..." satırından motor sürümü; okunamazsa "".</summary>
        public static string MotorSurumu()
        {
            // Only a successful read is kept, so a scanner installed later is still picked up.
            if (_surum != null) return _surum;
            try
            {
                using (Process p = Baslat(Yollar.Clamscan, "--version"))
                {
                    string c = p.StandardOutput.ReadToEnd();
                    p.WaitForExit();
                    Match m = Regex.Match(c, @"ClamAV ([^/\s]+)");
                    if (m.Success) return _surum = m.Groups[1].Value;
                }
            }
            catch { }
            // Failure or no match returns "" without caching, so the next call runs the scanner
            // again.
            return "";
        }

        /// <summary>Hızlı taramanın var olan klasörleri.</summary>
        public static List<string> HizliHedefler()
        {
            // Under Mono the Startup folders are empty strings, so empty paths are skipped.
            return new[] {
                KlasorYardimcisi.Indirilenler(),
                Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                Path.GetTempPath(),
                Environment.GetFolderPath(Environment.SpecialFolder.Startup),
                Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup) }
                .Where(d => !string.IsNullOrEmpty(d) && Directory.Exists(d))
                .Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>Çalışan programların ve başlangıç öğelerinin dosyaları.</summary>
        public static List<string> HizliTekDosyalar()
        {
            var l = new List<string>();
            foreach (Process p in Process.GetProcesses())
                using (p)
                    // System and other users' processes refuse access to their module list.
                    try { l.Add(p.MainModule.FileName); } catch { }
            try
            {
                // Entries may hold %VAR% forms, expanded before the existence test below; a
                // failing listing or entry is skipped.
                foreach (BaslangicOgesi o in BaslangicYoneticisi.Liste())
                    try { l.Add(Environment.ExpandEnvironmentVariables(o.Dosya)); } catch { }
            }
            catch { }
            return l.Where(f => !string.IsNullOrEmpty(f) && File.Exists(f)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>Hazır sabit disklerin kökleri.</summary>
        public static List<string> TamHedefler()
        {
            var l = new List<string>();
            // Only fixed drives that report ready are kept; a drive that throws while being
            // queried is skipped.
            foreach (DriveInfo d in DriveInfo.GetDrives())
                try { if (d.DriveType == DriveType.Fixed && d.IsReady) l.Add(d.RootDirectory.FullName); } catch { }
            return l;
        }

        public static Task<TaramaSonucu> TaraAsync(TaramaTuru tur, List<string> kokler, List<string> tekler, string hedefAdi,
            IProgress<TaramaIlerleme> ilerleme, CancellationToken ct, bool sessiz)
        {
            // Set before the task starts so callers see the flag right away.
            TaramaSuruyor = true;
            // The finally clears the flag even when Tara throws, and the exception then surfaces
            // through the task.
            return Task.Run(() =>
            {
                try { return Tara(tur, kokler, tekler, hedefAdi, ilerleme, ct, sessiz); }
                finally { TaramaSuruyor = false; }
            });
        }

        static TaramaSonucu Tara(TaramaTuru tur, List<string> kokler, List<string> tekler, string hedefAdi,
            IProgress<TaramaIlerleme> ilerleme, CancellationToken ct, bool sessiz)
        {
            // s collects every count and finding; its Kimlik also names the temporary list file.
            var s = new TaramaSonucu { Tur = TaramaSonucu.TurAdi(tur), Hedef = hedefAdi, Baslangic = DateTime.Now,
                ImzaSurumu = ImzaBilgisi.Oku().GunlukSurum, MotorSurumu = MotorSurumu() };
            // asama and son are shared by the bildir closure, Listele (through ref) and the output
            // callback.
            string asama = "Dosyalar sayılıyor", son = null;
            long taranan = 0;
            int sonBildirim = Environment.TickCount;
            // Progress is sent at most every 100 ms, except for a new finding, so a fast scan does
            // not flood the UI thread.
            Action<Bulgu, bool> bildir = (yeni, zorla) =>
            {
                // The unchecked difference stays correct when TickCount wraps past int.MaxValue,
                // roughly every 24.9 days.
                if (ilerleme == null || (!zorla && yeni == null && unchecked(Environment.TickCount - sonBildirim) < 100)) return;
                sonBildirim = Environment.TickCount;
                ilerleme.Report(new TaramaIlerleme { Asama = asama, Toplam = s.ToplamDosya, Taranan = taranan,
                    Tehdit = s.Bulgular.Count, SonDosya = son, YeniBulgu = yeni });
            };
            string listeDosyasi = null;
            try
            {
                bildir(null, true);
                List<string> liste = Listele(kokler, tekler, s, ref son, () => bildir(null, false), ct);
                s.ToplamDosya = liste.Count;
                // Cancellation during listing or an empty list skips clamscan entirely; the result
                // is still saved below.
                if (!ct.IsCancellationRequested && liste.Count > 0)
                {
                    asama = "Taranıyor";
                    bildir(null, true);
                    Directory.CreateDirectory(Yollar.Gecici);
                    listeDosyasi = Path.Combine(Yollar.Gecici, "liste-" + s.Kimlik + ".txt");
                    // Written as UTF-8 without a byte-order mark, so the first line holds only its
                    // path.
                    File.WriteAllLines(listeDosyasi, liste, new UTF8Encoding(false));
                    // The default comparer is case-sensitive, so YolBul only matches a path echoed
                    // exactly as listed.
                    var yollar = new HashSet<string>(liste);
                    // ozet stays -1 unless clamscan prints its summary; sayilan counts OK and
                    // FOUND lines as a fallback.
                    long ozet = -1, sayilan = 0;
                    string hata = null;
                    Process p = null;
                    try
                    {
                        // The same megabyte limit goes to both --max-filesize and --max-scansize;
                        // two settings choose archive and PUA scanning.
                        p = Baslat(Yollar.Clamscan, "--stdout --file-list=\"" + listeDosyasi + "\" --database=\"" + Yollar.Imza + "\""
                            + " --max-filesize=" + Ayarlar.G.AzamiDosyaMb + "M --max-scansize=" + Ayarlar.G.AzamiDosyaMb + "M"
                            + " --scan-archive=" + (Ayarlar.G.ArsivleriTara ? "yes" : "no") + " --detect-pua=" + (Ayarlar.G.IstenmeyenYazilim ? "yes" : "no"));
                    }
                    catch (Exception e) { s.Hata = "Tarama motoru başlatılamadı: " + e.Message; }
                    if (p != null)
                        using (p)
                        {
                            // Lower priority applies only when sessiz is set, and a refusal is
                            // ignored.
                            if (sessiz) try { p.PriorityClass = ProcessPriorityClass.BelowNormal; } catch { }
                            // hataAkisi is not used here, so standard error lines are parsed the
                            // same way as standard output.
                            int kod = Bekle(p, (l, hataAkisi) =>
                            {
                                string yol = YolBul(l, yollar);
                                // A FOUND line whose path was printed differently is still a finding.
                                if (yol == null && l.EndsWith(" FOUND") && !l.StartsWith("LibClamAV") && l.LastIndexOf(": ") > 0) yol = l.Substring(0, l.LastIndexOf(": "));
                                if (yol == null)
                                {
                                    // "Scanned files:" is 14 characters, so Substring(14) leaves
                                    // the number; the first other line mentioning error is kept
                                    // for the failure message.
                                    if (l.StartsWith("Scanned files:")) long.TryParse(l.Substring(14).Trim(), out ozet);
                                    else if (hata == null && l.IndexOf("error", StringComparison.OrdinalIgnoreCase) >= 0) hata = l;
                                    return;
                                }
                                // +2 skips the ": " after the path, so "/x/a: OK" gives "OK".
                                string durum = l.Substring(yol.Length + 2);
                                taranan++; son = yol;
                                if (durum.EndsWith(" FOUND"))
                                {
                                    sayilan++;
                                    // Removing the 6 characters of " FOUND" leaves the threat
                                    // name: "Name FOUND" gives "Name".
                                    var b = new Bulgu { Yol = yol, Tehdit = durum.Substring(0, durum.Length - 6) };
                                    s.Bulgular.Add(b);
                                    bildir(b, true);
                                    return;
                                }
                                // "Empty file" counts neither as scanned nor unreadable; any other
                                // status adds one unreadable file.
                                if (durum == "OK") sayilan++;
                                else if (durum != "Empty file") s.Okunamayan++;
                                bildir(null, false);
                            }, ct);
                            // clamscan's own total wins; without it the lines counted here are
                            // used.
                            s.TaranmisDosya = ozet >= 0 ? ozet : sayilan;
                            // Exit codes: 0 clean, 1 found; anything else with no file reached means the
                            // scanner itself failed (missing database, bad option, crash).
                            if (!ct.IsCancellationRequested && kod != 0 && kod != 1 && taranan == 0)
                                s.Hata = "Tarama motoru çalışamadı: " + (hata ?? "çıkış kodu " + kod);
                        }
                    bildir(null, true);
                }
            }
            catch (Exception e) { s.Hata = "Tarama yapılamadı: " + e.Message; }
            finally
            {
                // The temporary list is removed on every path out, and a failed delete is ignored.
                if (listeDosyasi != null) try { File.Delete(listeDosyasi); } catch { }
            }
            s.Iptal = ct.IsCancellationRequested;
            s.Bitis = DateTime.Now;
            // Every scan is saved and logged, including cancelled and failed ones; the log ends
            // with one indented line per finding.
            Raporlar.Kaydet(s);
            Gunluk.Yaz(s.Tur + " (" + s.Hedef + "): " + s.TaranmisDosya + " dosya tarandı, " + s.Okunamayan + " okunamadı, " + s.Bulgular.Count + " tehdit"
                + (s.Iptal ? ", durduruldu" : "") + (string.IsNullOrEmpty(s.Hata) ? "" : ", hata: " + s.Hata)
                + string.Concat(s.Bulgular.Select(b => "\r\n    " + b.Tehdit + ": " + b.Yol)));
            return s;
        }

        /// <summary>
        /// Files under the roots plus the single files, without the exclusions. Reparse points
        /// (junctions, symlinked folders) are not entered, so a loop cannot trap the walk.
        /// </summary>
        static List<string> Listele(List<string> kokler, List<string> tekler, TaramaSonucu s, ref string son, Action bildir, CancellationToken ct)
        {
            // Each exclusion ends with exactly one separator, so "C:\Temp" excludes "C:\Temp\x"
            // but not "C:\Temp2".
            var istisnalar = Ayarlar.G.Istisnalar.Where(i => !string.IsNullOrEmpty(i)).Select(i => i.TrimEnd('\\', '/') + Path.DirectorySeparatorChar).ToList();
            // The tested path gets the same ending, so the excluded folder itself matches as well.
            Func<string, bool> haric = y => istisnalar.Any(i => (y.TrimEnd('\\', '/') + Path.DirectorySeparatorChar).StartsWith(i, StringComparison.OrdinalIgnoreCase));
            // Case-insensitive, so a file reached both as a single file and under a root is listed
            // once.
            var gorulen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var liste = new List<string>();
            Action<string> ekle = f => { if (gorulen.Add(f)) liste.Add(f); };
            foreach (string t in tekler ?? new List<string>())
                if (File.Exists(t) && !haric(t)) ekle(t);
            foreach (string kok in kokler ?? new List<string>())
            {
                if (File.Exists(kok)) { if (!haric(kok)) ekle(kok); continue; }
                if (!Directory.Exists(kok)) continue;
                // An explicit stack, not recursion, so a very deep tree cannot overflow the call
                // stack.
                var yigin = new Stack<string>();
                yigin.Push(kok);
                while (yigin.Count > 0)
                {
                    // Cancelling returns the partial list; Tara sees the token and does not scan
                    // it.
                    if (ct.IsCancellationRequested) return liste;
                    string d = yigin.Pop();
                    if (haric(d)) continue;
                    string[] dosyalar, altlar;
                    // A folder that cannot be listed counts as one unreadable item and its subtree
                    // is skipped.
                    try { dosyalar = Directory.GetFiles(d); altlar = Directory.GetDirectories(d); }
                    catch { s.Okunamayan++; continue; }
                    foreach (string f in dosyalar) ekle(f);
                    // Pushing in reverse makes subfolders pop in the order GetDirectories returned
                    // them.
                    for (int i = altlar.Length - 1; i >= 0; i--)
                        try { if ((File.GetAttributes(altlar[i]) & FileAttributes.ReparsePoint) == 0) yigin.Push(altlar[i]); }
                        catch { s.Okunamayan++; }
                    son = d;
                    s.ToplamDosya = liste.Count;
                    // One throttled report per folder with the running file count.
                    bildir();
                }
            }
            return liste;
        }

        /// <summary>The listed path that a "PATH: status" line starts with; paths may hold ": ".</summary>
        static string YolBul(string l, HashSet<string> yollar)
        {
            // Tries each ": " from the left and returns the shortest listed prefix: for listed
            // "/t/a: b" and line "/t/a: b: OK", "/t/a" is not listed but "/t/a: b" is.
            for (int i = l.IndexOf(": "); i > 0; i = l.IndexOf(": ", i + 1))
                if (yollar.Contains(l.Substring(0, i))) return l.Substring(0, i);
            return null;
        }

        public static Task<ImzaGuncellemeSonuc> ImzaGuncelleAsync(Action<string> ilerleme = null, CancellationToken ct = default(CancellationToken))
        {
            _guncelleniyor = true;
            return Task.Run(() =>
            {
                try { return ImzaGuncelle(ilerleme, ct); }
                finally { _guncelleniyor = false; }
            });
        }

        static ImzaGuncellemeSonuc ImzaGuncelle(Action<string> ilerleme, CancellationToken ct)
        {
            Yollar.Hazirla();
            var r = new ImzaGuncellemeSonuc();
            string hata = null;
            int kod;
            try
            {
                using (Process p = Baslat(Yollar.Freshclam, "--config-file=\"" + Yollar.FreshclamConf + "\" --datadir=\"" + Yollar.Imza + "\""))
                    kod = Bekle(p, (l, hataAkisi) =>
                    {
                        // Any standard error line or ERROR line replaces hata, so the last one is
                        // reported; "ERROR: x" is stored as "x".
                        if (hataAkisi || l.StartsWith("ERROR")) hata = l.StartsWith("ERROR:") ? l.Substring(6).Trim() : l;
                        // Every line, standard error included, goes to the caller's callback while
                        // Bekle's lock is held.
                        ilerleme?.Invoke(l);
                    }, ct);
            }
            catch (Exception e) { kod = -1; hata = "güncelleyici başlatılamadı (" + e.Message + ")"; }
            // freshclam: 0 updated, 1 already up to date, anything else failed.
            if (ct.IsCancellationRequested) r.Mesaj = "İmza güncellemesi durduruldu.";
            else if (kod == 0 || kod == 1)
            {
                // Both 0 and 1 count as success, but only 0 means files changed; the daily version
                // is read again after the run and the check time is saved at once.
                r.Basarili = true;
                r.Degisti = kod == 0;
                r.Mesaj = (r.Degisti ? "İmzalar güncellendi." : "İmzalar zaten güncel.") + " Günlük imza sürümü " + ImzaBilgisi.Oku().GunlukSurum + ".";
                Ayarlar.G.SonImzaDenetimi = DateTime.Now;
                Ayarlar.Kaydet();
            }
            else r.Mesaj = "İmzalar güncellenemedi: " + (hata ?? "çıkış kodu " + kod);
            Gunluk.Yaz(r.Mesaj);
            return r;
        }

        /// <summary>
        /// No shell, so both streams can be redirected; UTF-8 decoding keeps non-ASCII paths
        /// intact. The caller disposes the started process.
        /// </summary>
        static Process Baslat(string dosya, string arg)
        {
            var p = new Process { StartInfo = new ProcessStartInfo(dosya, arg) {
                UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8, StandardErrorEncoding = Encoding.UTF8 } };
            p.Start();
            return p;
        }

        /// <summary>
        /// Hands each output line to satir (true for standard error), one at a time, until the
        /// program exits; cancelling kills it. Returns the exit code.
        /// </summary>
        static int Bekle(Process p, Action<string, bool> satir, CancellationToken ct)
        {
            object kilit = new object();
            // The two streams raise events on separate threads; the shared lock means satir never
            // runs twice at once, so callbacks can change plain locals.
            p.OutputDataReceived += (o, e) => { if (e.Data != null) lock (kilit) satir(e.Data, false); };
            p.ErrorDataReceived += (o, e) => { if (e.Data != null) lock (kilit) satir(e.Data, true); };
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();
            // The untimed wait also waits for both streams to be read to the end.
            using (ct.Register(() => { try { p.Kill(); } catch { } }))
                p.WaitForExit();
            // After a kill the code is that of the terminated process, so both callers check the
            // token before judging it.
            return p.ExitCode;
        }
    }
}
