/*
 * Supplies the shared groundwork used across the program: install and writable data paths, a JSON
 * helper built on one JavaScriptSerializer, a size-capped text log, the persisted settings object,
 * and Turkish display formatting for sizes, counts, durations and dates. Yollar.Hazirla creates
 * the data folders that the other parts write into. Ayarlar.G loads settings through
 * Json.DosyadanOku, which logs through Gunluk when the file cannot be read. Dates before 2000 are
 * treated as unset throughout, which is why the settings default their timestamps to 1990.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace DorviVik.Antivirus
{
    public static class Yollar
    {
        public static string Kurulum => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
        public static string Motor => Path.Combine(Kurulum, "motor");
        public static string Clamscan => Path.Combine(Motor, "clamscan.exe");
        public static string Freshclam => Path.Combine(Motor, "freshclam.exe");
        /// <summary>Yazılabilir veri klasörü.</summary>
        public static string Veri
        {
            get
            {
                // A non-empty value in this environment variable replaces the default folder under
                // CommonApplicationData. Every data path below is rebuilt from it on each access.
                string e = Environment.GetEnvironmentVariable("DORVIVIK_AV_VERI");
                return string.IsNullOrEmpty(e) ? Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "DorviVik Antivirus") : e;
            }
        }
        public static string Imza => Path.Combine(Veri, "imza");
        public static string Karantina => Path.Combine(Veri, "karantina");
        public static string Raporlar => Path.Combine(Veri, "raporlar");
        public static string Gecici => Path.Combine(Veri, "gecici");
        public static string AyarDosyasi => Path.Combine(Veri, "ayarlar.json");
        public static string GunlukDosyasi => Path.Combine(Veri, "gunluk.txt");
        public static string FreshclamConf => Path.Combine(Veri, "freshclam.conf");
        public static string IzinListesi => Path.Combine(Imza, @"dorvivik-izin.sfp");
        /// <summary>
        /// Creates each data folder separately, so a failure on one still lets the rest be
        /// attempted.
        /// </summary>
        public static void Hazirla()
        {
            foreach (string d in new[] { Veri, Imza, Karantina, Raporlar, Gecici })
                try { Directory.CreateDirectory(d); } catch { }
            try
            {
                // The update configuration is written only when none exists, so an existing file
                // is left untouched. It is written as UTF-8 without a byte-order mark.
                if (!File.Exists(FreshclamConf))
                    File.WriteAllText(FreshclamConf,
                        "# TürkAta Antivirüs imza güncelleme ayarları\r\n" +
                        "DatabaseMirror database.clamav.net\r\n" +
                        "ConnectTimeout 30\r\n" +
                        "ReceiveTimeout 0\r\n" +
                        "Bytecode yes\r\n", new UTF8Encoding(false));
            }
            catch { }
        }
    }

    public static class Json
    {
        /// <summary>
        /// One serializer is shared by every helper. MaxJsonLength is raised to int.MaxValue so
        /// large documents are not rejected, and RecursionLimit caps nesting at 64 levels.
        /// </summary>
        static readonly JavaScriptSerializer S = new JavaScriptSerializer { MaxJsonLength = int.MaxValue, RecursionLimit = 64 };
        public static string Yaz(object o) { return S.Serialize(o); }
        public static T Oku<T>(string s) { return S.Deserialize<T>(s); }
        public static object Ayristir(string s) { return S.DeserializeObject(s); }
        /// <summary>
        /// Returns a fresh new T() instead of failing when the file is missing, the text cannot be
        /// read or parsed, or the JSON is null. Read and parse errors are logged first.
        /// </summary>
        public static T DosyadanOku<T>(string yol) where T : new()
        {
            try
            {
                if (File.Exists(yol))
                {
                    T v = S.Deserialize<T>(File.ReadAllText(yol, Encoding.UTF8));
                    return v != null ? v : new T();
                }
            }
            catch (Exception e) { Gunluk.Yaz("JSON okunamadı " + yol + ": " + e.Message); }
            return new T();
        }
        /// <summary>
        /// Writes the JSON to a sibling .tmp file and only then replaces the target, so a failed
        /// write leaves the previous file in place. Exceptions are not caught here; Ayarlar.Kaydet
        /// handles them for the settings file.
        /// </summary>
        public static void DosyayaYaz(string yol, object o)
        {
            string d = yol + ".tmp";
            File.WriteAllText(d, S.Serialize(o), new UTF8Encoding(false));
            if (File.Exists(yol)) File.Delete(yol);
            File.Move(d, yol);
        }
    }

    public static class Gunluk
    {
        static readonly object Kilit = new object();
        /// <summary>
        /// Appends one line stamped with local time. The lock keeps threads of this process from
        /// interleaving lines or rotating at the same moment. Past 2,000,000 bytes the log is
        /// renamed to a .1 file, replacing any earlier one, so at most one older log is kept. All
        /// errors are swallowed, so logging itself does not throw, even from catch blocks.
        /// </summary>
        public static void Yaz(string m)
        {
            try
            {
                lock (Kilit)
                {
                    var yol = Yollar.GunlukDosyasi;
                    var f = new FileInfo(yol);
                    if (f.Exists && f.Length > 2000000) { string y = yol + ".1"; if (File.Exists(y)) File.Delete(y); File.Move(yol, y); }
                    File.AppendAllText(yol, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + m + "\r\n", Encoding.UTF8);
                }
            }
            catch { }
        }
    }

    /// <summary>
    /// Settings persisted as JSON. The serializer creates the object through its parameterless
    /// constructor before assigning values, so properties absent from the file keep the initializer
    /// defaults. The 1990 dates count as never under TarihUzanti.Hic.
    /// </summary>
    public class Ayarlar
    {
        public bool UsbSor { get; set; } = true;
        public bool UsbOtomatikTara { get; set; }
        public bool IndirilenleriIzle { get; set; } = true;
        public bool ArsivleriTara { get; set; } = true;
        public bool OtomatikKarantina { get; set; }
        public int AzamiDosyaMb { get; set; } = 200;
        public bool BaslangictaCalis { get; set; } = true;
        public bool IstenmeyenYazilim { get; set; }
        public bool ImzaOtomatik { get; set; } = true;
        public bool UygulamaGuncellemeDenetle { get; set; } = true;
        public string ZamanliTur { get; set; } = "kapali";
        public string ZamanliTarama { get; set; } = "hizli";
        public string ZamanliSaat { get; set; } = "12:00";
        public string ZamanliGun { get; set; } = "MON";
        public List<string> Istisnalar { get; set; } = new List<string>();
        public long TemizlenenToplam { get; set; }
        public DateTime SonImzaDenetimi { get; set; } = new DateTime(1990, 1, 1);
        public DateTime SonUygulamaDenetimi { get; set; } = new DateTime(1990, 1, 1);
        public string AtlananSurum { get; set; } = "";
        public DateTime SonTemizlik { get; set; } = new DateTime(1990, 1, 1);
        public string OtoTemizlik { get; set; } = "kapali";
        public string OtoTemizlikSaat { get; set; } = "13:00";
        public bool OtoTemizlikSil { get; set; }

        static Ayarlar _g;
        /// <summary>
        /// Loads from disk on first access and caches the result. Yenile drops the cache so the
        /// next access rereads the file. Kaydet writes whatever instance G holds, loading it first
        /// if needed.
        /// </summary>
        public static Ayarlar G { get { if (_g == null) _g = Json.DosyadanOku<Ayarlar>(Yollar.AyarDosyasi); return _g; } }
        public static void Yenile() { _g = null; }
        public static void Kaydet()
        {
            try { Json.DosyayaYaz(Yollar.AyarDosyasi, G); }
            catch (Exception e) { Gunluk.Yaz("Ayarlar kaydedilemedi: " + e.Message); }
        }
    }

    public static class TarihUzanti
    {
        /// <summary>JavaScript ISO tarihleri yerel kayda çevrilir; yerel kayıtlara dokunmaz.</summary>
        public static DateTime Yerel(this DateTime d) { return d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d; }
        /// <summary>2000 öncesi tarih "hiç" sayılır.</summary>
        public static bool Hic(this DateTime d) { return d.Year < 2000; }
    }

    public static class Bicim
    {
        /// <summary>
        /// Picks the first unit whose value is below 1024. For example, 3,670,016 bytes gives 3584
        /// KB, which is 3.5 MB, shown with one decimal because it is under 10. From 1024 MB up,
        /// values show in GB with two decimals, using the current culture's decimal separator.
        /// </summary>
        public static string Boyut(long b)
        {
            if (b < 1024) return b + " B";
            double k = b / 1024.0; if (k < 1024) return k.ToString("0") + " KB";
            double m = k / 1024.0; if (m < 1024) return m.ToString(m < 10 ? "0.0" : "0") + " MB";
            return (m / 1024.0).ToString("0.00") + " GB";
        }
        /// <summary>
        /// Groups digits with the Turkish separator, so 1234567 becomes 1.234.567.
        /// </summary>
        public static string Sayi(long n) { return n.ToString("N0", System.Globalization.CultureInfo.GetCultureInfo("tr-TR")); }
        /// <summary>
        /// Truncates to the largest whole unit and appends the next one. For example, 90 minutes
        /// gives 1 sa 30 dk, 75 seconds gives 1 dk 15 sn, and negative spans show 0 sn.
        /// </summary>
        public static string Sure(TimeSpan t)
        {
            if (t.TotalHours >= 1) return (int)t.TotalHours + " sa " + t.Minutes + " dk";
            if (t.TotalMinutes >= 1) return (int)t.TotalMinutes + " dk " + t.Seconds + " sn";
            return Math.Max(0, (int)t.TotalSeconds) + " sn";
        }
        static readonly string[] Aylar = { "Ocak", "Şubat", "Mart", "Nisan", "Mayıs", "Haziran", "Temmuz", "Ağustos", "Eylül", "Ekim", "Kasım", "Aralık" };
        public static string Tarih(DateTime d)
        {
            if (d.Hic()) return "—";
            d = d.Yerel();
            return d.Day + " " + Aylar[d.Month - 1] + " " + d.Year + " " + d.ToString("HH:mm");
        }
        public static string KisaTarih(DateTime d)
        {
            if (d.Hic()) return "—";
            d = d.Yerel();
            return d.Day + " " + Aylar[d.Month - 1] + " " + d.Year;
        }
        /// <summary>
        /// Buckets the elapsed time into minutes, hours and days, and falls back to the short date
        /// from 30 days on. A future date yields a negative span and therefore the under-a-minute
        /// text.
        /// </summary>
        public static string Gecen(DateTime d)
        {
            if (d.Hic()) return "hiç";
            d = d.Yerel();
            var f = DateTime.Now - d;
            if (f.TotalMinutes < 1) return "az önce";
            if (f.TotalHours < 1) return (int)f.TotalMinutes + " dakika önce";
            if (f.TotalDays < 1) return (int)f.TotalHours + " saat önce";
            if (f.TotalDays < 30) return (int)f.TotalDays + " gün önce";
            return KisaTarih(d);
        }
    }
}
