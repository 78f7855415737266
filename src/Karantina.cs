using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace DorviVik.Antivirus
{
    /// <summary>
    /// Quarantine store in Yollar.Karantina: per entry a JSON record (Kimlik.json) and the file's
    /// content XOR-encoded (Kimlik.dat), so the stored copy can neither run nor match a signature.
    /// </summary>
    public static class Karantina
    {
        static readonly byte[] Anahtar = Encoding.ASCII.GetBytes("DorviVik-Karantina");
        const int MOVEFILE_DELAY_UNTIL_REBOOT = 4;

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        static extern bool MoveFileEx(string kaynak, string hedef, int bayraklar);

        static string KayitYolu(string kimlik) => Path.Combine(Yollar.Karantina, kimlik + ".json");
        static string IcerikYolu(string kimlik) => Path.Combine(Yollar.Karantina, kimlik + ".dat");

        /// <summary>XOR is its own inverse, so the same call encodes and decodes.</summary>
        static byte[] Kodla(byte[] b)
        {
            byte[] s = new byte[b.Length];
            for (int i = 0; i < b.Length; i++) s[i] = (byte)(b[i] ^ Anahtar[i % Anahtar.Length]);
            return s;
        }

        static string Sha256(byte[] b)
        {
            using (SHA256 h = SHA256.Create()) return BitConverter.ToString(h.ComputeHash(b)).Replace("-", "").ToLowerInvariant();
        }

        public static IslemSonucu Al(string yol, string tehdit, out string hata)
        {
            hata = "";
            if (!File.Exists(yol)) { hata = "Dosya bulunamadı."; return IslemSonucu.Bulunamadi; }
            DateTime simdi = DateTime.Now;
            // The id starts with the UTC time to the tick, so ordinal order is oldest first.
            KarantinaKaydi k = new KarantinaKaydi { Kimlik = simdi.ToUniversalTime().ToString("yyyyMMddHHmmssfffffff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8), Tehdit = tehdit, Tarih = simdi };
            try
            {
                byte[] b = File.ReadAllBytes(yol);
                k.AsilYol = Path.GetFullPath(yol);
                k.Boyut = b.Length;
                k.Sha256 = Sha256(b);
                Directory.CreateDirectory(Yollar.Karantina);
                File.WriteAllBytes(IcerikYolu(k.Kimlik), Kodla(b));
                Json.DosyayaYaz(KayitYolu(k.Kimlik), k);
                File.Delete(yol);
                Gunluk.Yaz("Karantinaya alındı: " + yol + " (" + tehdit + ")");
                return IslemSonucu.Tamam;
            }
            catch (Exception e)
            {
                // No half state: when the original stays, the stored copy and record go.
                Sil(k);
                hata = e.Message;
                Gunluk.Yaz("Karantinaya alınamadı: " + yol + ": " + e.Message);
                if (e is FileNotFoundException || e is DirectoryNotFoundException) return IslemSonucu.Bulunamadi;
                if (e is UnauthorizedAccessException) return IslemSonucu.YetkiGerek;
                // 32 = ERROR_SHARING_VIOLATION, 33 = ERROR_LOCK_VIOLATION.
                int kod = e.HResult & 0xFFFF;
                if (e is IOException && (kod == 32 || kod == 33)) return IslemSonucu.Kullanimda;
                return IslemSonucu.Hata;
            }
        }

        /// <summary>Tüm kayıtlar, en eskisi önce.</summary>
        public static List<KarantinaKaydi> Liste()
        {
            if (!Directory.Exists(Yollar.Karantina)) return new List<KarantinaKaydi>();
            return Directory.GetFiles(Yollar.Karantina, "*.json").Select(f => Json.DosyadanOku<KarantinaKaydi>(f))
                .Where(k => k.Kimlik != null).OrderBy(k => k.Kimlik, StringComparer.Ordinal).ToList();
        }

        /// <summary>0: geri yüklendi. Var olan bir dosyanın üzerine asla yazılmaz.</summary>
        public static int GeriYukle(KarantinaKaydi k, bool izin, out string ileti, string hedef = null)
        {
            string yol = hedef ?? k.AsilYol;
            if (File.Exists(yol) || Directory.Exists(yol)) { ileti = "Bu konumda zaten bir dosya var: " + yol; return 1; }
            try
            {
                byte[] b = Kodla(File.ReadAllBytes(IcerikYolu(k.Kimlik)));
                if (Sha256(b) != k.Sha256) { ileti = "Karantinadaki kopya bozulmuş (SHA-256 tutmuyor)."; return 2; }
                Directory.CreateDirectory(Path.GetDirectoryName(yol));
                // CreateNew also refuses a file that appeared after the check above.
                using (FileStream f = new FileStream(yol, FileMode.CreateNew, FileAccess.Write)) f.Write(b, 0, b.Length);
                if (izin)
                {
                    // A ClamAV .sfp line (sha256:size:name) loaded with the signatures; a ':' in
                    // the name would split it into a malformed line.
                    Directory.CreateDirectory(Yollar.Imza);
                    File.AppendAllText(Yollar.IzinListesi, k.Sha256 + ":" + b.Length + ":" + Path.GetFileName(yol).Replace(':', '_') + "\r\n", new UTF8Encoding(false));
                }
            }
            catch (Exception e) { ileti = "Geri yüklenemedi: " + e.Message; return 3; }
            Sil(k);
            ileti = "Geri yüklendi: " + yol + (izin ? " (bir daha uyarılmayacak)" : "");
            Gunluk.Yaz(ileti);
            return 0;
        }

        public static void Sil(KarantinaKaydi k)
        {
            try
            {
                foreach (string f in new[] { IcerikYolu(k.Kimlik), KayitYolu(k.Kimlik) })
                    if (File.Exists(f)) File.Delete(f);
            }
            catch (Exception e) { Gunluk.Yaz("Karantina kaydı silinemedi: " + k.Kimlik + ": " + e.Message); }
        }

        public static int IzinSayisi()
        {
            return File.Exists(Yollar.IzinListesi) ? File.ReadAllLines(Yollar.IzinListesi).Count(s => s.Trim().Length > 0) : 0;
        }

        public static void IzinleriTemizle()
        {
            // clamscan refuses an empty .sfp ("Empty database file"), so the list is deleted,
            // not emptied.
            if (File.Exists(Yollar.IzinListesi)) File.Delete(Yollar.IzinListesi);
            Gunluk.Yaz("Bir daha uyarılmayan dosyalar sıfırlandı.");
        }

        /// <summary>
        /// Runs this program again elevated with "--yonetici-karantina LIST" (lines "path\tthreat")
        /// and copies each outcome (LIST.sonuc, lines "path\tDurum\tNot") to the findings. False
        /// when elevation is refused or the program cannot start.
        /// </summary>
        public static bool YoneticiIleAl(List<Bulgu> l)
        {
            Directory.CreateDirectory(Yollar.Gecici);
            string liste = Path.Combine(Yollar.Gecici, "yonetici-" + Guid.NewGuid().ToString("N") + ".txt"), sonuc = liste + ".sonuc";
            File.WriteAllLines(liste, l.Select(b => b.Yol + "\t" + b.Tehdit), Encoding.UTF8);
            try
            {
                ProcessStartInfo psi = new ProcessStartInfo(typeof(Karantina).Assembly.Location, "--yonetici-karantina \"" + liste + "\"") { Verb = "runas", UseShellExecute = true };
                using (Process p = Process.Start(psi)) p.WaitForExit();
            }
            catch (Exception e)
            {
                // A refused elevation prompt arrives as a Win32Exception.
                Gunluk.Yaz("Yönetici karantinası başlatılamadı: " + e.Message);
                File.Delete(liste);
                return false;
            }
            Dictionary<string, string[]> d = new Dictionary<string, string[]>();
            if (File.Exists(sonuc))
                foreach (string s in File.ReadAllLines(sonuc, Encoding.UTF8))
                {
                    string[] p = s.Split('\t');
                    if (p.Length == 3) d[p[0]] = p;
                }
            foreach (Bulgu b in l)
            {
                string[] p;
                if (d.TryGetValue(b.Yol, out p)) { b.Durum = p[1]; b.Not = p[2]; }
                else { b.Durum = "Bulundu"; b.Not = "yönetici işleminden sonuç alınamadı"; }
            }
            try { File.Delete(liste); File.Delete(sonuc); } catch { }
            return true;
        }

        /// <summary>
        /// The elevated side: quarantines each listed file; one still in use is set to be deleted
        /// at the next restart. Writes LIST.sonuc. 0 when every file was quarantined or is gone.
        /// </summary>
        public static int YoneticiModu(string liste)
        {
            List<string> cikti = new List<string>();
            bool hepsi = true;
            try
            {
                foreach (string s in File.ReadAllLines(liste, Encoding.UTF8))
                {
                    string[] p = s.Split('\t');
                    if (p[0].Length == 0) continue;
                    string hata, durum = "Bulundu", not;
                    IslemSonucu r = Al(p[0], p.Length > 1 ? p[1] : "", out hata);
                    if (r == IslemSonucu.Tamam) { durum = "Karantinada"; not = ""; }
                    else if (r == IslemSonucu.Bulunamadi) { durum = "Silindi"; not = "dosya artık yok"; }
                    else if (r == IslemSonucu.Kullanimda) not = YenidenBaslatincaSil(p[0]) ? "bilgisayar yeniden başlatılınca silinecek" : "kullanımda; yeniden başlatınca silinmesi ayarlanamadı";
                    else not = hata;
                    hepsi &= r == IslemSonucu.Tamam || r == IslemSonucu.Bulunamadi;
                    cikti.Add(p[0] + "\t" + durum + "\t" + not.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' '));
                }
                File.WriteAllLines(liste + ".sonuc", cikti, Encoding.UTF8);
            }
            catch (Exception e) { Gunluk.Yaz("Yönetici karantinası: " + e.Message); return 1; }
            return hepsi ? 0 : 1;
        }

        static bool YenidenBaslatincaSil(string yol)
        {
            // kernel32 is absent under Mono; that counts as not scheduled.
            try { return MoveFileEx(yol, null, MOVEFILE_DELAY_UNTIL_REBOOT); }
            catch (Exception e) { Gunluk.Yaz("Yeniden başlatınca silme ayarlanamadı: " + yol + ": " + e.Message); return false; }
        }
    }
}
