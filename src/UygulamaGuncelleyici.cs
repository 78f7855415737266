/*
 * Checks for and installs application updates. DenetleAsync fetches a JSON notice, and Coz parses
 * it: it verifies an Ed25519 signature over a canonical re-serialisation of the updated and
 * products fields, then turns the antivirus product's entry into an UygulamaSurumu.
 * IndirVeKurAsync accepts only an https address on two allowed hosts and a 64-character hash. It
 * streams the file to the temp folder while hashing it, deletes it on a hash or size mismatch, and
 * otherwise starts it elevated with /S /YENIDEN. Surumler compares loosely formatted version
 * strings.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DorviVik.Antivirus
{
    public class UygulamaSurumu
    {
        public string Surum;
        public string Adres;
        public string Sha256;
        public string Notlar;
        public long Boyut;
        public long Kod;                 // Genel karşılaştırma kodu (daha büyük = daha yeni)

        /// <summary>
        /// Kod is compared with the fixed value 3: a notice with versionCode 4 or higher counts as
        /// newer, and 3 or lower does not.
        /// </summary>
        public bool YeniMi { get { return Kod > 3; } } // Kod 3 = bu sürüm
    }

    public static class Surumler
    {
        /// <summary>Karşılaştırma: 1.0.4 &gt; 1.0.3. Biçim sorunlarına takılmamak için gevşek.</summary>
        public static int Karsilastir(string a, string b)
        {
            Version va, vb;
            if (!Version.TryParse(Temizle(a), out va)) return 0;
            if (!Version.TryParse(Temizle(b), out vb)) return 0;
            return va.CompareTo(vb);
        }

        /// <summary>
        /// Normalises text for Version.TryParse: " v1.2-beta" is trimmed to "v1.2-beta", loses the
        /// v, and is cut at '-' to "1.2". "5" becomes "5.0", because Version needs two parts. Null
        /// or empty becomes "0.0". A separator in first position is not cut, because ki must be
        /// above 0.
        /// </summary>
        private static string Temizle(string s)
        {
            if (string.IsNullOrEmpty(s)) return "0.0";
            s = s.Trim().TrimStart('v', 'V');
            int ki = s.IndexOfAny(new char[] { '-', '+', ' ' });
            if (ki > 0) s = s.Substring(0, ki);
            if (!s.Contains(".")) s += ".0";
            return s;
        }
    }

    /// <summary>
    /// Uygulamanın kendi güncellenmesi. Yalnız güvenilir adresten, imzası tutan bildirim kabul edilir;
    /// indirilen dosya bildirimdeki SHA-256 ile sınanır; kurucu yönetici izniyle /YENIDEN
    /// bayrağıyla çalıştırılır.
    /// </summary>
    public static class UygulamaGuncelleyici
    {
        /// <summary>
        /// Base64 Ed25519 public key that ImzaGecerli decodes and passes to Ed25519.Dogrula.
        /// </summary>
        public const string AcikAnahtar = "nMZ8d4mlCPGodYSgGscPrHE1/CUmk+5QTkaHE+C1wco=";

        /// <summary>
        /// Coz sets this to a user-facing reason when it rejects a notice and clears it at the
        /// start of each parse; DenetleAsync clears it when the request throws.
        /// </summary>
        public static string SonHata;

        static UygulamaGuncelleyici()
        {
            // Adds TLS 1.2 and 1.3 to the allowed protocols once, when the class is first used;
            // any exception is ignored and the earlier setting stays.
            try { ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13; }
            catch { }
        }

        /// <summary>
        /// Bildirim imzası geçerli mi? Alanlar bir JSON nesnesine konup sunucuyla AYNI yoldan
        /// (anahtarlara göre sıralı) serileştirilir.
        /// </summary>
        public static bool ImzaGecerli(IDictionary kok)
        {
            try
            {
                string imza = kok["sig_ed25519"] as string;
                if (string.IsNullOrEmpty(imza)) return false;
                // Only the updated and products fields are signed; any other field, including
                // sig_ed25519 itself, is not covered. A missing updated becomes null, and a
                // missing or null products becomes an empty object.
                Dictionary<string, object> imzalanan = new Dictionary<string, object>
                {
                    { "updated", kok.Contains("updated") ? kok["updated"] : null },
                    { "products", kok.Contains("products") && kok["products"] != null ? kok["products"] : new Dictionary<string, object>() }
                };
                // KuralsalJson.Yaz must reproduce the signer's serialisation byte for byte; any
                // difference in ordering or spacing makes verification fail.
                byte[] ham = System.Text.Encoding.UTF8.GetBytes(KuralsalJson.Yaz(imzalanan));
                // Invalid Base64 in the signature throws, and the catch turns that into false.
                return Ed25519.Dogrula(Convert.FromBase64String(AcikAnahtar), ham, Convert.FromBase64String(imza));
            }
            catch { return false; }
        }

        /// <summary>Güncelleme bildirimini çözer; yoksa ya da geçersizse null.</summary>
        public static UygulamaSurumu Coz(string json)
        {
            SonHata = null;
            // Any parse result that is not a dictionary is rejected before the signature is looked
            // at.
            IDictionary kok = Json.Ayristir(json) as IDictionary;
            if (kok == null) { SonHata = "Güncelleme bilgisi okunamadı."; return null; }
            // Bildirim imzalı değilse ya da imzası tutmuyorsa yok sayılır.
            if (!ImzaGecerli(kok))
            {
                SonHata = "Güncelleme bilgisinin imzası doğrulanamadı; güvenlik için yok sayıldı.";
                Gunluk.Yaz("Güncelleme bildirimi imzası geçersiz ya da yok.");
                return null;
            }
            // products.antivirus — bildirim ortaktır; bu ürünün parçası yoksa güncelleme yok sayılır.
            IDictionary urunler = kok["products"] as IDictionary;
            IDictionary urun = urunler != null && urunler.Contains("antivirus") ? urunler["antivirus"] as IDictionary : null;
            Func<string, string> Al = delegate(string k) {
                if (urun == null || !urun.Contains(k) || urun[k] == null) return null;
                return Convert.ToString(urun[k], CultureInfo.InvariantCulture);
            };
            // A validly signed notice without an antivirus entry yields Kod 3, so YeniMi is false
            // and SonHata stays null.
            if (urun == null)
            {
                // Henüz bu ürünün güncelleme parçası yok: güncelleme yok, hata da yok.
                return new UygulamaSurumu { Surum = "1.1.0", Kod = 3L };
            }
            UygulamaSurumu s = new UygulamaSurumu
            {
                Surum = Al("version"),
                Adres = Al("url"),
                Sha256 = (Al("sha256") ?? "").Trim().ToLowerInvariant(),
                Notlar = Al("notes")
            };
            // An absent or non-numeric size leaves Boyut at 0, which later turns off the size
            // check and the progress fallback.
            long.TryParse(Al("size") ?? "0", out s.Boyut);
            // versionCode, version and url are required here; sha256 is not, and is enforced only
            // when IndirVeKurAsync runs.
            if (!long.TryParse(Al("versionCode") ?? "", out s.Kod) || string.IsNullOrEmpty(s.Surum) || string.IsNullOrEmpty(s.Adres))
            {
                SonHata = "Güncelleme bilgisi eksik.";
                return null;
            }
            return s;
        }

        public static Task<UygulamaSurumu> DenetleAsync()
        {
            return Task.Run(delegate
            {
                try
                {
                    // The tick count makes each request URL unique, which together with the
                    // no-cache policy keeps a cached copy of the notice from being used.
                    HttpWebRequest ist = (HttpWebRequest)WebRequest.Create("https://dorvivik.example/indir/guncelleme.json?t=" + DateTime.UtcNow.Ticks.ToString());
                    ist.UserAgent = "DaldaNia/1.1.0 (Windows)";
                    ist.Timeout = 20000;
                    ist.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                    using (HttpWebResponse cev = (HttpWebResponse)ist.GetResponse())
                    using (StreamReader sr = new StreamReader(cev.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        UygulamaSurumu s = Coz(sr.ReadToEnd());
                        // The check time is saved whenever the request itself succeeds, even if
                        // Coz rejected the notice.
                        Ayarlar.G.SonUygulamaDenetimi = DateTime.Now;
                        Ayarlar.Kaydet();
                        return s;
                    }
                }
                catch (Exception x)
                {
                    // A null result with a null SonHata therefore means the request itself failed;
                    // the reason goes only to the log.
                    SonHata = null;
                    Gunluk.Yaz("Uygulama güncelleme denetimi: " + x.Message);
                    return null;
                }
            });
        }

        private static bool GuvenliAdres(string u)
        {
            Uri uri;
            if (!Uri.TryCreate(u, UriKind.Absolute, out uri)) return false;
            // The scheme and host must match exactly, so plain http and every other host are
            // refused before anything is downloaded.
            return uri.Scheme == "https" && (uri.Host == "dorvivik.example" || uri.Host == "www.dorvivik.example");
        }

        /// <summary>İndirir, SHA-256'yı sınar ve kurucuyu yönetici izniyle sessiz çalıştırır.</summary>
        public static Task<string> IndirVeKurAsync(UygulamaSurumu s, IProgress<int> yuzde, System.Threading.CancellationToken ct)
        {
            return Task.Run(delegate
            {
                if (!GuvenliAdres(s.Adres)) return "Güncelleme adresi güvenilir değil, indirilmedi.";
                // 64 is the hex length of a SHA-256 digest: 32 bytes times 2 characters.
                if (string.IsNullOrEmpty(s.Sha256) || s.Sha256.Length != 64) return "Güncellemenin doğrulama kodu yok, indirilmedi.";
                // The temp file name includes the notice's version string; FileMode.Create
                // overwrites an existing file with the same name.
                string gecici = Path.Combine(Path.GetTempPath(), "DorviVik-Antivirus-Kurulum-" + s.Surum + ".exe");
                try
                {
                    HttpWebRequest ist = (HttpWebRequest)WebRequest.Create(s.Adres);
                    ist.UserAgent = "DaldaNia/1.1.0 (Windows)";
                    ist.Timeout = 30000;
                    ist.ReadWriteTimeout = 60000;
                    using (HttpWebResponse cev = (HttpWebResponse)ist.GetResponse())
                    using (Stream akis = cev.GetResponseStream())
                    using (FileStream dosya = new FileStream(gecici, FileMode.Create, FileAccess.Write))
                    using (SHA256 sha = SHA256.Create())
                    {
                        // The progress total uses the response's Content-Length if it is positive,
                        // otherwise the notice size; if both are 0, no progress is reported.
                        long toplam = cev.ContentLength > 0 ? cev.ContentLength : s.Boyut;
                        long okunan = 0;
                        byte[] tampon = new byte[81920];
                        int n;
                        while ((n = akis.Read(tampon, 0, tampon.Length)) > 0)
                        {
                            // Cancellation is checked after each read, before writing; the usings
                            // close the file before the catch below deletes the partial copy.
                            ct.ThrowIfCancellationRequested();
                            dosya.Write(tampon, 0, n);
                            // The hash runs over exactly the bytes written, so the file is never
                            // read again; no output buffer is needed, hence null.
                            sha.TransformBlock(tampon, 0, n, null, 0);
                            okunan += n;
                            // Example: 40960000 of 81920000 bytes read gives 40960000 × 100 /
                            // 81920000 = 50; the multiply is done in long before the divide.
                            if (toplam > 0 && yuzde != null) yuzde.Report((int)(okunan * 100 / toplam));
                        }
                        sha.TransformFinalBlock(new byte[0], 0, 0);
                        // BitConverter gives dash-separated uppercase pairs; removing the dashes
                        // and lowercasing gives the same 64-character form as Sha256.
                        string ozet = BitConverter.ToString(sha.Hash).Replace("-", "").ToLowerInvariant();
                        // The size is compared only when the notice gave a positive size; the hash
                        // is always compared.
                        if (ozet != s.Sha256 || (s.Boyut > 0 && okunan != s.Boyut))
                        {
                            // The stream is closed before the delete so that the file is no longer
                            // held open.
                            dosya.Close();
                            File.Delete(gecici);
                            Gunluk.Yaz("Güncelleme doğrulanamadı: beklenen " + s.Sha256 + ", gelen " + ozet);
                            return "İndirilen dosyanın doğrulama kodu tutmadı. Güncelleme kurulmadı.";
                        }
                    }
                    Gunluk.Yaz("Güncelleme doğrulandı, kuruluyor: " + s.Surum);
                    // runas with UseShellExecute raises the elevation prompt; if it is refused,
                    // Start throws Win32Exception, which is caught below. Start does not wait for
                    // the installer.
                    System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo(gecici, "/S /YENIDEN");
                    psi.UseShellExecute = true;
                    psi.Verb = "runas";
                    System.Diagnostics.Process.Start(psi);
                    return null;
                }
                catch (OperationCanceledException)
                {
                    try { File.Delete(gecici); } catch { }
                    return "İndirme durduruldu.";
                }
                catch (System.ComponentModel.Win32Exception) { return "Kurulum için yönetici izni verilmedi."; }
                catch (Exception x)
                {
                    Gunluk.Yaz("Güncelleme indirilemedi: " + x.Message);
                    return "Güncelleme indirilemedi: " + x.Message;
                }
            });
        }
    }
}
