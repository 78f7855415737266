/*
 * Drives the program as a whole: the main window's menu and quarantine badge, and a quick scan
 * that must reach the Downloads folder. It also disables and re-enables a startup entry in the
 * current user's Run key, and runs the command-line modes as a child process. The child gets its
 * own data folder through DORVIVIK_AV_VERI, so its setup and updates stay apart from the test
 * process's data.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace DorviVik.Antivirus.Testler
{
    /// <summary>Programın bütün olarak işleri: pencere, hızlı tarama, başlangıç programları, komut satırı kipleri.</summary>
    public class UygulamaTestleri
    {
        /// <summary>
        /// Walks the control tree depth first and stops at each MenuOgesi, so a menu item nested
        /// inside another menu item is not collected.
        /// </summary>
        static IEnumerable<MenuOgesi> MenuOgeleri(Control c) =>
            c.Controls.Cast<Control>().SelectMany(x => x is MenuOgesi m ? new[] { m } : MenuOgeleri(x));

        [Fact]
        public void PencereOnSayfayiAcarKarantinaRozetiKayitSayisiniGosterir()
        {
            Yollar.Hazirla();
            string yol = Path.Combine(Ortak.YeniKlasor("rozet"), "eicar.com"), hata;
            File.WriteAllText(yol, Ortak.Eicar);
            Assert.Equal(IslemSonucu.Tamam, Karantina.Al(yol, "Eicar-Test-Signature", out hata));
            using (var f = new AnaForm(false))
            {
                var menu = MenuOgeleri(f).ToList();
                // There are ten items, one for each page code below. After each Git call, exactly
                // one item may be marked selected.
                Assert.Equal(10, menu.Count);
                foreach (string kod in new[] { "ana", "tarama", "karantina", "temizlik", "baslangic", "raporlar", "koruma", "zamanlama", "guncelleme", "hakkinda" })
                {
                    f.Git(kod);
                    Assert.Single(menu, m => m.Secili);
                }
                f.HerSeyiYenile();
                // The badge is compared with the live record count rather than 1, because other
                // tests leave records in the shared store.
                Assert.Equal(Karantina.Liste().Count, menu.Single(m => m.Text == "Karantina").Rozet);
            }
        }

        [Fact]
        public async Task HizliTaramaIndirilenlerdekiTehdidiBulur()
        {
            await Ortak.ImzalarHazir();
            string indir = Directory.CreateDirectory(Path.Combine(System.Environment.GetEnvironmentVariable("HOME"), "Downloads")).FullName;
            string yol = Path.Combine(indir, "indirilen.com");
            File.WriteAllText(yol, Ortak.Eicar);
            try
            {
                // The quick targets must include HOME/Downloads for the file written there to be
                // found. The file is deleted in finally so later scans do not see it.
                var s = await Motor.TaraAsync(TaramaTuru.Hizli, Motor.HizliHedefler(), Motor.HizliTekDosyalar(), "Hızlı", null, CancellationToken.None, false);
                Assert.Equal("Hızlı tarama", s.Tur);
                Assert.Contains(s.Bulgular, b => b.Yol == yol);
            }
            finally { File.Delete(yol); }
        }

        [Fact]
        public void BaslangicGirisiDevreDisiBirakilirVeYenidenEtkinlesir()
        {
            const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
            // The entry runs /usr/bin/true with one argument, and the value is deleted in finally.
            using (var k = Registry.CurrentUser.CreateSubKey(Run)) k.SetValue("DorviVikDeneme", "\"/usr/bin/true\" --x");
            try
            {
                BaslangicOgesi Oge() => BaslangicYoneticisi.Liste().Single(o => o.Ad == "DorviVikDeneme");
                Assert.True(Oge().Etkin);
                // Ayarla returns null on success. Oge re-reads the list each time, so Etkin shows
                // the stored state rather than an earlier object.
                Assert.Null(BaslangicYoneticisi.Ayarla(Oge(), false));
                Assert.False(Oge().Etkin);
                Assert.Null(BaslangicYoneticisi.Ayarla(Oge(), true));
                Assert.True(Oge().Etkin);
            }
            finally { using (var k = Registry.CurrentUser.CreateSubKey(Run)) k.DeleteValue("DorviVikDeneme"); }
        }

        static int Calistir(string veri, params string[] args)
        {
            // Starts the test's own program assembly with each argument wrapped in double quotes,
            // waits for it to exit and returns its exit code.
            var psi = new ProcessStartInfo(typeof(Karantina).Assembly.Location, string.Join(" ", args.Select(a => "\"" + a + "\""))) { UseShellExecute = false };
            psi.EnvironmentVariables["DORVIVIK_AV_VERI"] = veri;
            using (var p = Process.Start(psi)) { p.WaitForExit(); return p.ExitCode; }
        }

        [Fact]
        public void KurulumKancasiKlasorleriKurarGuncelleKomutuSonucuCikisKoduylaVerir()
        {
            string veri = Path.Combine(Ortak.YeniKlasor("komut"), "veri");
            Assert.Equal(0, Calistir(veri, "--kurulum-sonrasi"));
            foreach (string d in new[] { "imza", "karantina", "raporlar", "gecici" }) Assert.True(Directory.Exists(Path.Combine(veri, d)), d);
            Assert.Equal(0, Calistir(veri, "--guncelle"));
            // The update command must leave daily.cud inside the imza folder that the setup step
            // created.
            Assert.True(File.Exists(Path.Combine(veri, "imza", "daily.cud")));
            // Veritabanı olmayan yerel bir yansı: güncelleme başarısız, çıkış kodu 1.
            File.WriteAllText(Path.Combine(veri, "freshclam.conf"), "DatabaseMirror " + Ortak.YeniKlasor("bos-yansi") + "\n");
            Assert.Equal(1, Calistir(veri, "--guncelle"));
        }
    }
}
