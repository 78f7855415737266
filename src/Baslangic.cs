/*
 * Gathers the programs that run at sign-in from three registry Run keys and from the per-user and
 * all-users startup folders. It reads and writes their enabled state through the Explorer
 * StartupApproved values, and it adds or removes this program's own per-user Run entry.
 * BaslangicYoneticisi.Liste builds BaslangicOgesi objects whose Kaynak tag then decides whether
 * Ayarla may touch them and which approval subkey it writes. Enabled state is a binary value whose
 * first byte has its low bit set when the entry is disabled. Registry and file errors are mostly
 * swallowed, so missing keys or folders simply yield fewer entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace DorviVik.Antivirus
{
    /// <summary>
    /// One startup entry as Liste found it. Kaynak holds the source tag that YoneticiGerekir and
    /// Ayarla compare against.
    /// </summary>
    public class BaslangicOgesi
    {
        public string Ad, Komut, Konum, Kaynak;
        public bool Etkin = true;
        /// <summary>
        /// True for the HKLM-Run, HKLM-Run32 and Klasor-Ortak tags. Kaynak must be set, since
        /// StartsWith is called on it.
        /// </summary>
        public bool YoneticiGerekir => Kaynak.StartsWith("HKLM") || Kaynak == "Klasor-Ortak";
        /// <summary>Komuttaki çalıştırılan dosyanın yolu.</summary>
        public string Dosya
        {
            // Extracts the executable path from the command. A leading quote keeps the text up to
            // the closing quote, so "C:\P\a.exe" /min gives C:\P\a.exe. Otherwise the text through
            // the first .exe is kept, so C:\P\a.exe -s gives C:\P\a.exe. With neither, or with
            // .exe at position 0, the first space-separated token is returned. An unclosed quote
            // yields the whole string with its quotes trimmed.
            get
            {
                string c = (Komut ?? "").Trim(); int i;
                if (c.StartsWith("\"")) { int b = c.IndexOf('"', 1); return b > 1 ? c.Substring(1, b - 1) : c.Trim('"'); }
                i = c.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                return i > 0 ? c.Substring(0, i + 4) : c.Split(' ')[0];
            }
        }
        public string Yayinci
        {
            get
            {
                // Expands environment variables in Dosya first, so a path such as
                // %ProgramFiles%\x.exe resolves. The result is the file's CompanyName, or an empty
                // string when the file is absent, has no company name, or reading fails.
                try { string p = Environment.ExpandEnvironmentVariables(Dosya);
                      return File.Exists(p) ? FileVersionInfo.GetVersionInfo(p).CompanyName ?? "" : ""; } catch { return ""; }
            }
        }
    }

    public static class BaslangicYoneticisi
    {
        const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
        const string Run32 = @"Software\WOW6432Node\Microsoft\Windows\CurrentVersion\Run";
        const string Onay = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\";

        /// <summary>
        /// Reads HKCU Run, HKLM Run and the HKLM WOW6432Node Run key, then the per-user and common
        /// startup folders. Entries with the same name from different sources are all kept. The
        /// result is sorted by Ad in current-culture, case-insensitive order. Each local function
        /// catches its own errors, so one unreadable source does not stop the others.
        /// </summary>
        public static List<BaslangicOgesi> Liste()
        {
            var liste = new List<BaslangicOgesi>();
            void Kayit(RegistryKey kok, string yol, string kaynak, string onayAlt)
            {
                try
                {
                    using (var k = kok.OpenSubKey(yol))
                    {
                        if (k == null) return;
                        foreach (string ad in k.GetValueNames())
                        {
                            // The unnamed default value is skipped.
                            if (string.IsNullOrEmpty(ad)) continue;
                            // The hive is told apart by reference comparison with
                            // Registry.CurrentUser, so any other root is labelled HKLM.
                            liste.Add(new BaslangicOgesi
                            {
                                Ad = ad, Komut = Convert.ToString(k.GetValue(ad)),
                                Konum = (ReferenceEquals(kok, Registry.CurrentUser) ? "HKCU\\" : "HKLM\\") + yol,
                                Kaynak = kaynak, Etkin = EtkinMi(kok, onayAlt, ad)
                            });
                        }
                    }
                }
                catch { }
            }
            void Klasor(string d, string kaynak, RegistryKey onayKok)
            {
                try
                {
                    if (!Directory.Exists(d)) return;
                    foreach (string dosya in Directory.GetFiles(d))
                    {
                        string a = Path.GetFileName(dosya);
                        if (a.Equals("desktop.ini", StringComparison.OrdinalIgnoreCase)) continue;
                        // Folder entries look up their approval by full file name including
                        // extension. Run entries use the value name instead.
                        liste.Add(new BaslangicOgesi { Ad = Path.GetFileNameWithoutExtension(dosya), Komut = dosya, Konum = d, Kaynak = kaynak, Etkin = EtkinMi(onayKok, "StartupFolder", a) });
                    }
                }
                catch { }
            }
            Kayit(Registry.CurrentUser, Run, "HKCU-Run", "Run");
            Kayit(Registry.LocalMachine, Run, "HKLM-Run", "Run");
            Kayit(Registry.LocalMachine, Run32, "HKLM-Run32", "Run32");
            Klasor(Environment.GetFolderPath(Environment.SpecialFolder.Startup), "Klasor-Kullanici", Registry.CurrentUser);
            Klasor(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup), "Klasor-Ortak", Registry.LocalMachine);
            return liste.OrderBy(o => o.Ad, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        /// <summary>
        /// Reads the approval value named after the entry under the given root and subkey. A
        /// missing key, a missing or empty value, or any error counts as enabled. Otherwise the
        /// entry is enabled only while the low bit of the first byte is clear.
        /// </summary>
        static bool EtkinMi(RegistryKey kok, string alt, string ad)
        {
            try
            {
                using (var k = kok.OpenSubKey(Onay + alt))
                {
                    byte[] v = k?.GetValue(ad) as byte[];
                    if (v != null && v.Length > 0) return (v[0] & 0x01) == 0;   // 02/06 etkin, 03/07 devre dışı
                }
            }
            catch { }
            return true;
        }

        /// <summary>Null dönerse tamam.</summary>
        public static string Ayarla(BaslangicOgesi o, bool etkin)
        {
            // All-users entries get a user-facing message and nothing is written. Every other
            // entry is recorded under the current user's StartupApproved key: HKCU-Run items go
            // under Run keyed by value name, and anything else goes under StartupFolder keyed by
            // the command's file name.
            if (o.YoneticiGerekir) return "Bu giriş bütün kullanıcılar için kayıtlı; değiştirmek yönetici izni ister. Görev Yöneticisi > Başlangıç uygulamaları bölümünden değiştirebilirsiniz.";
            string alt = o.Kaynak == "HKCU-Run" ? "Run" : "StartupFolder";
            string anahtar = o.Kaynak == "HKCU-Run" ? o.Ad : Path.GetFileName(o.Komut);
            try
            {
                using (var k = Registry.CurrentUser.CreateSubKey(Onay + alt))
                {
                    // Builds a 12-byte value. Byte 0 is 0x02 to enable or 0x03 to disable. When
                    // disabling, bytes 4 to 11 carry the current UTC time as a FILETIME. Bytes 1
                    // to 3 always stay zero, and so does the time field when enabling.
                    byte[] v = new byte[12];
                    v[0] = (byte)(etkin ? 0x02 : 0x03);
                    if (!etkin) BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc()).CopyTo(v, 4);
                    k.SetValue(anahtar, v, RegistryValueKind.Binary);
                }
                // Etkin changes only after the write succeeds. On failure the message is returned
                // and the object is left as it was.
                o.Etkin = etkin; return null;
            }
            catch (Exception ex) { return "Değiştirilemedi: " + ex.Message; }
        }

        public static void GorevYoneticisiniAc()
        {
            try { Process.Start(new ProcessStartInfo("taskmgr.exe", "/0 /startup") { UseShellExecute = true }); }
            catch { }
        }
    }

    public static class Baslangic
    {
        private const string Anahtar = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string Ad = "DaldaNia";

        /// <summary>
        /// Enabling stores the running executable's quoted path followed by --tepsi in the current
        /// user's Run key. Disabling deletes the value only if it is present, so a missing value is
        /// not an error. Failures are logged, not thrown.
        /// </summary>
        public static void Uygula(bool acik)
        {
            try
            {
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Anahtar))
                {
                    if (acik)
                        k.SetValue(Ad, "\"" + Process.GetCurrentProcess().MainModule.FileName + "\" --tepsi");
                    else if (k.GetValue(Ad) != null) k.DeleteValue(Ad);
                }
            }
            catch (Exception x) { Gunluk.Yaz("Başlangıç ayarı: " + x.Message); }
        }
    }
}
