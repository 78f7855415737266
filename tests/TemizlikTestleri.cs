/*
 * Tests the cleaner's analysis, deletion, cancellation and trash handling, using files laid out
 * under the test HOME and in fresh temporary folders. The analysis is checked for the categories
 * it builds and the items it preselects. Deletion is checked for counting only the bytes really
 * removed, and cancellation for stopping inside the progress callback. The UI test drives the
 * cleaning page through the form's message loop and a synchronization context, so the analysis
 * result arrives on the test's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DorviVik.Antivirus.Testler
{
    /// <summary>Temizleyici: analiz kuralları, silme, durdurma ve Geri Dönüşüm Kutusu (stubs/libshell32.so üzerinden).</summary>
    public class TemizlikTestleri
    {
        /// <summary>
        /// Read on every use, so it follows the HOME set for the test run.
        /// </summary>
        static string Ev => Environment.GetEnvironmentVariable("HOME");

        /// <summary>
        /// An empty desktop trash in the test home; XDG_DATA_HOME is cleared so the stand-in looks
        /// at the same folder. Returns its files/ folder.
        /// </summary>
        static string BosCopKutusu()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            string cop = Path.Combine(Ev, ".local", "share", "Trash");
            // Deleting the whole folder first removes anything an earlier test left there, so
            // trash counts start from zero.
            if (Directory.Exists(cop)) Directory.Delete(cop, true);
            Directory.CreateDirectory(Path.Combine(cop, "info"));
            return Directory.CreateDirectory(Path.Combine(cop, "files")).FullName;
        }

        static string Yaz(string yol, string icerik, DateTime tarih)
        {
            File.WriteAllText(yol, icerik);
            // Setting the write time after writing lets a test make a file look days old without
            // waiting.
            File.SetLastWriteTime(yol, tarih);
            return yol;
        }

        [Fact]
        public void Analiz_EskiGeciciSecili_KopyaIncelenecekteSecisiz()
        {
            string gecici = Ortak.YeniKlasor("temizlik");
            // The three-day-old file must be preselected and the fresh one must be absent, so the
            // analysis applies an age limit somewhere between now and three days.
            string eski = Yaz(Path.Combine(gecici, "eski.tmp"), "eski", DateTime.Now.AddDays(-3));
            string yeni = Yaz(Path.Combine(gecici, "yeni.tmp"), "yeni", DateTime.Now);
            string indir = Directory.CreateDirectory(Path.Combine(Ev, "Downloads")).FullName;
            string icerik = Guid.NewGuid().ToString();
            string asil = Yaz(Path.Combine(indir, "belge.pdf"), icerik, DateTime.Now.AddDays(-2));
            // This file has the same content as the older one and a copy-style name. Only this one
            // is listed as a duplicate, and it is not preselected; the older original is left out.
            string kopya = Yaz(Path.Combine(indir, "belge (1).pdf"), icerik, DateTime.Now);
            File.WriteAllText(Path.Combine(BosCopKutusu(), "cop.txt"), "cop");

            var s = Temizleyici.Tara(CancellationToken.None, m => { }, false);

            var g = s.Gereksiz.Single(k => k.Anahtar == "gecici");
            Assert.True(g.Guvenli && g.Acik && !g.Inceleme);
            Assert.True(g.Ogeler.Single(o => o.Yol == eski).Secili);
            Assert.DoesNotContain(g.Ogeler, o => o.Yol == yeni);
            var kk = s.Incelenecek.Single(k => k.Anahtar == "kopya");
            Assert.True(kk.Inceleme && !kk.Guvenli);
            Assert.False(kk.Ogeler.Single(o => o.Yol == kopya).Secili);
            Assert.DoesNotContain(kk.Ogeler, o => o.Yol == asil);
            // The trash holds one three-byte file, so size 3 and count 1. Kazanilabilir adds those
            // 3 bytes to the totals of the junk categories.
            Assert.Equal((3L, 1L), (s.CopKutusuBoyut, s.CopKutusuSayi));
            Assert.Equal(s.Gereksiz.Sum(k => k.Toplam) + 3, s.Kazanilabilir);
            Assert.NotNull(Temizleyici.SonOzet());
        }

        // A choice made in "Öğeleri göster" survives the category box following it, and ticking
        // the box by hand still applies to every item.
        [Fact]
        public void OgeListesi_SecimKategoriKutusundaKorunur()
        {
            Yollar.Hazirla();
            string d = Ortak.YeniKlasor("temizlik-liste");
            var eskiler = new[] { "a", "b", "c" }.Select(a => Yaz(Path.Combine(d, a + ".tmp"), a, DateTime.Now.AddDays(-3))).ToList();
            using (var f = new AnaForm(false))
            {
                var sayfa = f.TemizlikSayfasi;
                // The analysis comes back through the UI thread's context, as it does in the program.
                SynchronizationContext.SetSynchronizationContext(new Ortak.FormBaglami());
                sayfa.Baslat(false);
                // Pumps messages up to 1200 times with 50 ms sleeps, about a minute in all, until
                // the analysis result has been posted.
                for (int i = 0; i < 1200 && sayfa.Sonuc == null; i++) { Application.DoEvents(); Thread.Sleep(50); }
                var kat = sayfa.Sonuc.Gereksiz.Single(k => k.Anahtar == "gecici");
                var cb = Ortak.Bul<CheckBox>(sayfa, kat.Ad);
                cb.Checked = false;
                EventHandler liste = null;
                // Application.Idle fires while the item dialog is open and waiting. On first
                // finding the dialog, the handler detaches itself, ticks only the first file and
                // presses Tamam.
                liste = delegate
                {
                    var l = Application.OpenForms.OfType<OgeListesi>().FirstOrDefault();
                    if (l == null) return;
                    Application.Idle -= liste;
                    foreach (ListViewItem it in Ortak.Bul<ListView>(l).Items) it.Checked = ((TemizlikOgesi)it.Tag).Yol == eskiler[0];
                    Ortak.Tikla(Ortak.Bul<Dugme>(l, "Tamam"));
                };
                Application.Idle += liste;
                // The asserts after this click depend on the Idle handler having already closed
                // the dialog.
                Ortak.Tikla(Ortak.Bul<Dugme>(cb.Parent, "Öğeleri göster"));

                Assert.True(cb.Checked && kat.Acik);
                Assert.Equal(new[] { eskiler[0] }, kat.Ogeler.Where(o => o.Secili).Select(o => o.Yol));
                // One selected item of one byte gives a button text with count 1 and
                // Bicim.Boyut(1).
                Assert.NotNull(Ortak.Bul<Dugme>(sayfa, "Temizle · 1 öğe · " + Bicim.Boyut(1)));
                // Unticking and then ticking the box by hand selects every item again, overriding
                // the single choice.
                cb.Checked = false; cb.Checked = true;
                Assert.All(kat.Ogeler, o => Assert.True(o.Secili));
            }
        }

        [Fact]
        public void Sil_YalnizcaVerilenleriSiler_GercekBoyutuSayar()
        {
            string d = Ortak.YeniKlasor("temizlik-sil");
            string a = Path.Combine(d, "a.tmp"), b = Path.Combine(d, "b.tmp");
            File.WriteAllBytes(a, new byte[100]);
            File.WriteAllBytes(b, new byte[50]);
            long once = Ayarlar.G.TemizlenenToplam;

            // The stated size is stale and the second file is already gone: neither may be counted.
            var r = Temizleyici.Sil(new List<TemizlikOgesi> { new TemizlikOgesi { Yol = a, Boyut = 999 }, new TemizlikOgesi { Yol = Path.Combine(d, "yok.tmp"), Boyut = 7 } }, CancellationToken.None);

            // Only a's real 100 bytes are counted, not its stated 999. The missing file counts as
            // neither deleted nor skipped.
            Assert.Equal((100L, 1, 0), (r.Silinen, r.Sayi, r.Atlanan));
            Assert.False(File.Exists(a));
            Assert.True(File.Exists(b));
            // The running total in the shared settings grows by the same 100 bytes, which is why
            // its earlier value is captured first.
            Assert.Equal(once + 100, Ayarlar.G.TemizlenenToplam);
        }

        [Fact]
        public void Durdur_AnaliziKeser()
        {
            var cts = new CancellationTokenSource();
            var adimlar = new List<string>();
            // Cancelling inside the second progress message must make Tara throw before a third
            // message arrives.
            Assert.ThrowsAny<OperationCanceledException>(() => Temizleyici.Tara(cts.Token, m => { adimlar.Add(m); if (adimlar.Count == 2) cts.Cancel(); }, false));
            Assert.Equal(2, adimlar.Count);
        }

        [Fact]
        public void CopKutusu_SayilirVeBosaltilir()
        {
            string f = BosCopKutusu();
            File.WriteAllBytes(Path.Combine(f, "a.txt"), new byte[300]);
            // One loose file and one in a subfolder give 300 + 200 = 500 bytes over 2 files.
            // Nested files are therefore counted, while the .trashinfo under info/ is not.
            File.WriteAllBytes(Path.Combine(Directory.CreateDirectory(Path.Combine(f, "klasor")).FullName, "b.txt"), new byte[200]);
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(f), "info", "a.txt.trashinfo"), "[Trash Info]");
            long boyut, sayi;

            Temizleyici.CopKutusu(out boyut, out sayi);
            Assert.Equal((500L, 2L), (boyut, sayi));

            // IntPtr.Zero is passed as the window handle. Emptying must clear both files/ and
            // info/.
            Assert.True(Temizleyici.CopKutusunuBosalt(IntPtr.Zero));
            Temizleyici.CopKutusu(out boyut, out sayi);
            Assert.Equal((0L, 0L), (boyut, sayi));
            Assert.Empty(Directory.GetFileSystemEntries(f));
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Path.GetDirectoryName(f), "info")));
        }
    }
}
