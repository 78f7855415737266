/*
 * Builds an about page of fixed text cards and buttons that open a web page, a licence folder and
 * a licence text file. Only one label changes after construction: Yenile rebuilds it from
 * ImzaBilgisi, Motor and Yollar on each call, so it shows the state at the last refresh. Links and
 * folders open through Ac, which hands them to the shell and ignores any failure.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace DorviVik.Antivirus
{
    /// <summary>Hakkında ve yasal bilgiler.</summary>
    public class SayfaHakkinda : KaydirmaliSayfa
    {
        /// <summary>
        /// The only label filled after construction; Yenile rewrites it with engine, signature and
        /// data-folder details.
        /// </summary>
        private readonly Etiket _motor;

        public SayfaHakkinda(AnaForm f) : base(f, "Hakkında")
        {
            var kart = Bolum("TürkAta Antivirüs 1.1.0", "TürkAta Vakfı Teknoloji Ofisi. Ücretsizdir; reklam, ücretli sürüm ve kullanım verisi gönderimi yoktur. Program yalnızca imza ve sürüm güncellemesi için internete bağlanır.");
            _motor = Bilgi(kart, "", Tema.Gri);
            var site = Sira(kart);
            var web = new Dugme("dorvivik.org/antivirus", DugmeTuru.Ikincil);
            // Goes through Ac, so a missing browser or other start failure leaves the click with
            // no visible effect.
            web.Click += delegate { Ac("https://dorvivik.org/antivirus/"); };
            site.Controls.Add(web);

            var lisans = Bolum("Lisanslar ve kaynaklar");
            Bilgi(lisans, "Tarama motoru: ClamAV® 1.5.5 (Cisco Talos). GNU Genel Kamu Lisansı sürüm 2 (GPLv2) ile dağıtılır. Motor değiştirilmeden kullanılır; dosyaları kurulum klasöründeki “motor” dizinindedir. Motorun içerdiği bileşenlerin (OpenSSL, libcurl, zlib, bzip2, PCRE2, libxml2, json-c, YARA, UnRAR ve diğerleri) lisans metinleri motor\\COPYING klasöründedir.");
            Bilgi(lisans, "Kaynak kodu: ClamAV 1.5.5'in tam kaynak kodu dorvivik.org/antivirus/kaynak/ adresinden indirilebilir. TürkAta Antivirüs arayüzünün kaynak kodu da aynı yerdedir. İsteyen herkes, bu sürümün dağıtımından itibaren en az üç yıl boyunca kaynak kodunu bu adresten ya da TürkAta Vakfı'ndan isteyerek alabilir.");
            Bilgi(lisans, "İmza veritabanı: Cisco Talos'un ClamAV imza veritabanı (main, daily, bytecode) programın içinde dağıtılmaz; her bilgisayar doğrudan resmî sunucudan (database.clamav.net) indirir ve günceller.");
            Bilgi(lisans, "Ek kaynaklar: abuse.ch (MalwareBazaar, URLhaus) verileri 2025'ten beri kişisel erişim anahtarı istediği için bu sürümde kullanılmıyor. Topluluk imza setleri ve YARA kural setleri, lisansları ve tarama motoruyla uyumları doğrulanmadan eklenmedi.");
            Bilgi(lisans, "Windows Güvenliği ve Microsoft Defender, Microsoft'un ürünleridir; TürkAta Antivirüs yalnızca durumlarını okur ve isteğe bağlı ikinci görüş taraması başlatır, ayarlarını değiştirmez.");
            var b = Sira(lisans);
            var metin = new Dugme("Lisans metinlerini aç", DugmeTuru.Ikincil, SimgeTuru.Rapor);
            metin.Click += delegate
            {
                // A folder of licence texts under the engine directory. It opens only if it
                // exists; otherwise the click does nothing.
                string h = Path.Combine(Yollar.Motor, "COPYING");
                if (Directory.Exists(h)) Ac(h);
            };
            var kaynak = new Dugme("Kaynak kodu", DugmeTuru.Ikincil);
            kaynak.Click += delegate { Ac("https://dorvivik.org/antivirus/kaynak/"); };
            var gpl = new Dugme("GPLv2 metni", DugmeTuru.Hayalet);
            gpl.Click += delegate
            {
                string c = Path.Combine(Yollar.Motor, "COPYING.txt");
                // The path is wrapped in quotes so a folder name with spaces reaches notepad as
                // one argument. If the file is absent nothing opens.
                if (File.Exists(c)) Process.Start("notepad.exe", "\"" + c + "\"");
            };
            b.Controls.AddRange(new Control[] { metin, kaynak, gpl });

            Bolum("Bilmeniz gerekenler", "Hiçbir koruma programı her tehdidi yakalayamaz. TürkAta Antivirüs bilinen zararlıları imza ile tanır; yeni çıkmış ya da hedefli saldırıları tanımayabilir. Windows Güvenliği'ni açık tutun, Windows'u güncel tutun ve kaynağını bilmediğiniz dosyaları açmayın. Programın çalıştığını denemek isterseniz EICAR test dosyasını kullanabilirsiniz; zararsızdır ve tüm koruma programları onu “tehdit” olarak gösterir.");
        }

        /// <summary>
        /// UseShellExecute lets the shell pick the handler, so a folder opens in the file browser
        /// and an address in the default browser. Any exception is swallowed.
        /// </summary>
        private static void Ac(string s)
        {
            try { Process.Start(new ProcessStartInfo(s) { UseShellExecute = true }); } catch { }
        }

        public override void Yenile()
        {
            var b = ImzaBilgisi.Oku();
            string surum = Motor.MotorSurumu();
            // The engine part has three cases: the version string when MotorSurumu returns one,
            // otherwise "ready" or "not found" depending on Motor.Kurulu. For example, an empty
            // version with Kurulu true and no database gives "Tarama motoru hazır · günlük imza
            // sürümü yok", then the data folder on a second line.
            _motor.Text = (string.IsNullOrEmpty(surum) ? (Motor.Kurulu ? "Tarama motoru hazır" : "Tarama motoru bulunamadı") : "Tarama motoru " + surum)
                + " · günlük imza sürümü " + (b.Var ? b.GunlukSurum.ToString() : "yok")
                + "\nVeri klasörü: " + Yollar.Veri;
        }
    }
}
