/*
 * Holds the product name constants and a lazily loaded logo image, reads ClamAV signature database
 * headers into a summary with freshness checks, and defines plain data carriers for scan results
 * and progress. ImzaBilgisi.Oku is the entry point: it lists the signature folder, passes each
 * matching file to BaslikOku, and BaslikOku relies on TarihCoz to turn the header's build time
 * into local time. The summary properties are recomputed from the Dosyalar list on every access.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DorviVik.Antivirus
{
    // ============================================================
    //  Marka (TürkAta · Antivirüs)
    // ============================================================
    internal static class Marka
    {
        public const string Ad = "TürkAta";
        public const string Urun = "Antivirüs";
        static Image _wm;
        /// <summary>
        /// Ensures the resource is tried only once. A missing resource or a failed load caches
        /// null, and later calls return that null without retrying.
        /// </summary>
        static bool _denendi;

        /// <summary>Logo yazı dizimi (PNG) - yoksa null.</summary>
        public static Image Wordmark
        {
            get
            {
                if (_denendi) return _wm;
                _denendi = true;
                try
                {
                    // The image is copied into a new Bitmap because an image loaded from a stream
                    // needs that stream to stay open; the copy lets both the stream and the
                    // temporary image be disposed.
                    using (Stream s = typeof(Marka).Assembly.GetManifestResourceStream("wordmark.png"))
                        if (s != null) using (Image i = Image.FromStream(s)) _wm = new Bitmap(i);
                }
                catch { _wm = null; }
                return _wm;
            }
        }

        public static readonly Color UrunRengi = Color.FromArgb(233, 196, 106);
    }

    // ============================================================
    //  İmza deposu - ClamAV imza dosyaları (read-only)
    // ============================================================
    public class ImzaDosyasi
    {
        public string Ad;
        public int Surum;
        public long ImzaSayisi;
        public DateTime Tarih;
    }

    public class ImzaBilgisi
    {
        public List<ImzaDosyasi> Dosyalar = new List<ImzaDosyasi>();
        public long Toplam { get { return Dosyalar.Sum(d => d.ImzaSayisi); } }
        /// <summary>
        /// True only when at least one file name starts with "main" and at least one starts with
        /// "daily", compared case-insensitively.
        /// </summary>
        public bool Var { get { return Dosyalar.Any(d => d.Ad.StartsWith("main", StringComparison.OrdinalIgnoreCase)) && Dosyalar.Any(d => d.Ad.StartsWith("daily", StringComparison.OrdinalIgnoreCase)); } }
        /// <summary>
        /// An empty list yields a fixed fallback date; otherwise the result is the latest header
        /// time among the files.
        /// </summary>
        public DateTime EnYeni { get { return Dosyalar.Count == 0 ? new DateTime(1990, 1, 1) : Dosyalar.Max(d => d.Tarih); } }
        public int GunlukSurum { get { return Dosyalar.Where(d => d.Ad.StartsWith("daily", StringComparison.OrdinalIgnoreCase)).Select(d => d.Surum).DefaultIfEmpty(0).Max(); } }
        /// <summary>
        /// Stale when either file set is missing, or when the newest file is more than three days
        /// old by the local clock.
        /// </summary>
        public bool Eski { get { return !Var || (DateTime.Now - EnYeni).TotalDays > 3; } }

        public static ImzaBilgisi Oku()
        {
            ImzaBilgisi b = new ImzaBilgisi();
            try
            {
                // A missing folder returns an empty summary without logging. Other folder-level
                // errors are logged, while a failure on a single file is skipped silently so the
                // remaining files are still read.
                if (!Directory.Exists(Yollar.Imza)) return b;
                foreach (string f in Directory.GetFiles(Yollar.Imza))
                {
                    string u = Path.GetExtension(f).ToLowerInvariant();
                    if (u != ".cvd" && u != ".cld" && u != ".cud") continue;
                    try
                    {
                        ImzaDosyasi d = BaslikOku(f);
                        if (d != null) b.Dosyalar.Add(d);
                    }
                    catch { }
                }
            }
            catch (Exception ex) { Gunluk.Yaz("İmza bilgisi okunamadı: " + ex.Message); }
            return b;
        }

        static ImzaDosyasi BaslikOku(string f)
        {
            // Only the first 512 bytes are read, and the single Read call may return fewer, so the
            // byte count n bounds the decoded text.
            byte[] tampon = new byte[512];
            // These share flags allow the file to be opened even while another process has it open
            // for writing or is deleting or replacing it.
            using (FileStream s = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                int n = s.Read(tampon, 0, tampon.Length);
                string ilk = Encoding.ASCII.GetString(tampon, 0, n);
                if (!ilk.StartsWith("ClamAV-VDB:")) return null;
                // After splitting on ':', field 1 is the build time, field 2 the version and field
                // 3 the signature count. Fewer than five fields means no header. A failed TryParse
                // leaves the value at 0.
                string[] alan = ilk.Split(':');
                if (alan.Length < 5) return null;
                ImzaDosyasi d = new ImzaDosyasi { Ad = Path.GetFileName(f) };
                int.TryParse(alan[2], out d.Surum);
                long.TryParse(alan[3], out d.ImzaSayisi);
                d.Tarih = TarihCoz(alan[1]);
                // When Hic() holds for the parsed time, the file's last write time is used
                // instead.
                if (d.Tarih.Hic()) d.Tarih = File.GetLastWriteTime(f);
                return d;
            }
        }

        /// <summary>
        /// Expects space-separated parts: day, English three-letter month, year, hour and minute
        /// joined by '-', and an optional ±HHMM offset. The '-' is needed because ':' separates the
        /// header fields. Fewer than four parts, or any parse failure, returns the fallback date.
        /// </summary>
        internal static DateTime TarihCoz(string s)
        {
            try
            {
                string[] p = s.Trim().Split(' ');
                if (p.Length < 4) return new DateTime(1990, 1, 1);
                // An unrecognised month gives 0, which makes the DateTime constructor throw, so
                // the catch returns the fallback date.
                int ay = Array.IndexOf(new[] { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" }, p[1]) + 1;
                string[] ht = p[3].Split('-');
                DateTime dt = new DateTime(int.Parse(p[2]), ay, int.Parse(p[0]), int.Parse(ht[0]), int.Parse(ht[1]), 0, DateTimeKind.Utc);
                // For an offset of "+0130", ic is 1 and 1 h 30 min is subtracted to convert the
                // stated time to UTC, while "-0500" adds five hours. An offset that is not exactly
                // five characters is ignored, so the time is treated as UTC.
                if (p.Length > 4 && p[4].Length == 5)
                {
                    int ic = p[4][0] == '-' ? -1 : 1;
                    TimeSpan e = new TimeSpan(int.Parse(p[4].Substring(1, 2)), int.Parse(p[4].Substring(3, 2)), 0);
                    dt -= TimeSpan.FromTicks(ic * e.Ticks);
                }
                return dt.ToLocalTime();
            }
            catch { return new DateTime(1990, 1, 1); }
        }
    }

    // ============================================================
    //  Tarama sonucu / İlerleme
    // ============================================================
    public class Bulgu
    {
        public string Yol { get; set; }
        public string Tehdit { get; set; }
        public string Durum { get; set; } = "Bulundu";
        public string Not { get; set; } = "";
    }

    public class TaramaSonucu
    {
        /// <summary>
        /// The identifier is the creation timestamp plus the first six hex characters of a new
        /// GUID, which makes two results started in the same second unlikely to collide.
        /// </summary>
        public string Kimlik { get; set; } = DateTime.Now.ToString("yyyyMMdd-HHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 6);
        public string Tur { get; set; }
        public string Hedef { get; set; }
        public DateTime Baslangic { get; set; }
        public DateTime Bitis { get; set; }
        public long ToplamDosya { get; set; }
        public long TaranmisDosya { get; set; }
        public long Okunamayan { get; set; }
        public List<Bulgu> Bulgular { get; set; } = new List<Bulgu>();
        public bool Iptal { get; set; }
        public string Hata { get; set; } = "";
        public int ImzaSurumu { get; set; }
        public string MotorSurumu { get; set; } = "";
        /// <summary>
        /// The default branch covers every TaramaTuru value not listed above.
        /// </summary>
        public static string TurAdi(TaramaTuru t)
        {
            switch (t)
            {
                case TaramaTuru.Hizli: return "Hızlı tarama";
                case TaramaTuru.Tam: return "Tam tarama";
                case TaramaTuru.Ozel: return "Özel tarama";
                case TaramaTuru.Usb: return "USB taraması";
                case TaramaTuru.Indirilen: return "İndirilen dosya";
                default: return "Zamanlı tarama";
            }
        }
    }

    public class TaramaIlerleme
    {
        public string Asama; public long Toplam; public long Taranan;
        public int Tehdit; public string SonDosya; public Bulgu YeniBulgu;
    }
}
