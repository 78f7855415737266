/*
 * Runs the scan engine on real folders: it downloads the signature database, scans a folder with
 * one excluded subfolder, stops a scan from its progress callback, and scans with no signatures
 * present. Tests that delete the .cud files restore them through Ortak.ImzalarHazir, because later
 * tests expect a database. For the same reason, the exclusion added to the global settings is
 * removed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DorviVik.Antivirus.Testler
{
    /// <summary>Tarama motoru: imza güncellemesi (freshclam stand-in'i), clamscan ile tarama, raporlar.</summary>
    public class MotorTestleri
    {
        /// <summary>
        /// Only the .cud files are removed; any other files in the signature folder stay in place.
        /// </summary>
        static void ImzalariSil()
        {
            if (Directory.Exists(Yollar.Imza))
                foreach (string f in Directory.GetFiles(Yollar.Imza, "*.cud")) File.Delete(f);
        }

        static string EicarliKlasor(string ad)
        {
            string kok = Ortak.YeniKlasor(ad);
            File.WriteAllText(Path.Combine(kok, "eicar.com"), Ortak.Eicar);
            return kok;
        }

        [Fact]
        public async Task ImzalarGelirOzelTaramaIstisnayiAtlarTekBulguVeRaporVerir()
        {
            ImzalariSil();
            var ilk = await Motor.ImzaGuncelleAsync();
            // The first update after deletion must report a change. The second, with nothing new,
            // must succeed without one, so Degisti separates a fresh download from an already
            // current database.
            Assert.True(ilk.Basarili && ilk.Degisti, ilk.Mesaj);
            Assert.True(ImzaBilgisi.Oku().Var);
            var ikinci = await Motor.ImzaGuncelleAsync();
            Assert.True(ikinci.Basarili && !ikinci.Degisti, ikinci.Mesaj);

            string kok = EicarliKlasor("ozel");
            File.WriteAllText(Path.Combine(kok, "temiz.txt"), "temiz bir dosya");
            string haric = Path.Combine(kok, "haric");
            Directory.CreateDirectory(haric);
            File.WriteAllText(Path.Combine(haric, "eicar2.com"), Ortak.Eicar);
            Ayarlar.G.Istisnalar.Add(haric);
            TaramaSonucu s;
            try { s = await Motor.TaraAsync(TaramaTuru.Ozel, new List<string> { kok }, null, kok, null, CancellationToken.None, false); }
            finally { Ayarlar.G.Istisnalar.Remove(haric); }

            Assert.False(Motor.TaramaSuruyor);
            Assert.Equal("", s.Hata);
            Assert.False(s.Iptal);
            // Two files are counted, eicar.com and temiz.txt. The copy in the excluded folder is
            // neither counted nor reported.
            Assert.Equal(2, s.TaranmisDosya);
            Bulgu b = Assert.Single(s.Bulgular);
            Assert.Equal(Path.Combine(kok, "eicar.com"), b.Yol);
            // The test expects the newest report at index 0, and it expects this scan to be stored
            // exactly once.
            TaramaSonucu rapor = Raporlar.Liste()[0];
            Assert.Equal(s.Kimlik, rapor.Kimlik);
            Assert.Single(Raporlar.Liste(), r => r.Kimlik == s.Kimlik);
            string metin = Raporlar.Metin(rapor);
            Assert.Contains(b.Yol, metin);
            Assert.Contains(b.Tehdit, metin);
        }

        /// <summary>Tarayıcı başlar başlamaz durdurulur: öldürülmezse EICAR'ı bulurdu.</summary>
        [Fact]
        public async Task DurdurulanTaramaIptalIsaretlenir()
        {
            await Ortak.ImzalarHazir();
            string kok = EicarliKlasor("iptal");
            var cts = new CancellationTokenSource();
            // The first progress report with a known total cancels the token, so the scan ends
            // before the scanner can report the EICAR file.
            var s = await Motor.TaraAsync(TaramaTuru.Ozel, new List<string> { kok }, null, kok, new Durdurucu(cts), cts.Token, false);
            Assert.True(s.Iptal);
            Assert.Empty(s.Bulgular);
            Assert.Equal("", s.Hata);
        }

        [Fact]
        public async Task ImzasizTaramaHataVerir()
        {
            ImzalariSil();
            try
            {
                string kok = EicarliKlasor("imzasiz");
                var s = await Motor.TaraAsync(TaramaTuru.Ozel, new List<string> { kok }, null, kok, null, CancellationToken.None, false);
                // With no signatures the failure comes back in Hata rather than as an exception.
                Assert.Contains("Tarama motoru", s.Hata);
                Assert.Empty(s.Bulgular);
            }
            finally { await Ortak.ImzalarHazir(); }
        }

        /// <summary>Dosya sayısı belli olunca (tarayıcı başlamadan hemen önce) taramayı durdurur.</summary>
        class Durdurucu : IProgress<TaramaIlerleme>
        {
            readonly CancellationTokenSource _cts;
            public Durdurucu(CancellationTokenSource cts) { _cts = cts; }
            /// <summary>
            /// Reports with Toplam of zero are ignored. Calling Cancel on an already cancelled
            /// source has no further effect, so repeated reports are harmless.
            /// </summary>
            public void Report(TaramaIlerleme i) { if (i.Toplam > 0) _cts.Cancel(); }
        }
    }
}
