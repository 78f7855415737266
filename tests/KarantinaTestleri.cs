/*
 * Runs the quarantine store end to end on real files: an EICAR file is taken in, listed, restored
 * to its place or elsewhere, and added to the allow list, and the results for missing and locked
 * files are checked. Each test writes into its own fresh temporary folder. Karantina.Liste, the
 * quarantine folder and the allow-list file are shared, so tests find records by original path and
 * compare counts before and after instead of expecting an empty store.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace DorviVik.Antivirus.Testler
{
    public class KarantinaTestleri
    {
        // EICAR test dosyasının SHA-256'sı (68 bayt).
        const string EicarSha = "275a021bbfb6489e54d471899f7db9d1663fc695ec2fe2a2c4538aabf651fd0f";

        static string EicarYaz(string klasor)
        {
            string yol = Path.Combine(klasor, "eicar.com");
            File.WriteAllText(yol, Ortak.Eicar, Encoding.ASCII);
            return Path.GetFullPath(yol);
        }

        /// <summary>
        /// Single throws when no record or more than one record has this path, so a test may
        /// quarantine a given path only once before looking it up.
        /// </summary>
        static KarantinaKaydi Kayit(string yol) => Karantina.Liste().Single(k => k.AsilYol == yol);

        [Fact]
        public void AlinanDosyaListelenirKodluSaklanirVeAyniBaytlarlaGeriYuklenir()
        {
            string yol = EicarYaz(Ortak.YeniKlasor("karantina")), hata, ileti;
            Assert.Equal(IslemSonucu.Tamam, Karantina.Al(yol, "Eicar-Test-Signature", out hata));
            Assert.False(File.Exists(yol));
            KarantinaKaydi k = Kayit(yol);
            Assert.Equal("Eicar-Test-Signature", k.Tehdit);
            Assert.Equal(68, k.Boyut);
            // Saklanan kopya kodlanmıştır: depodaki hiçbir dosya özgün metni taşımaz.
            Assert.DoesNotContain(Directory.GetFiles(Yollar.Karantina), f => File.ReadAllText(f).Contains("EICAR-STANDARD"));
            // A return of zero means the restore succeeded. After it the record must leave the
            // list and the bytes on disk must equal those first written.
            Assert.Equal(0, Karantina.GeriYukle(k, false, out ileti));
            Assert.Equal(Encoding.ASCII.GetBytes(Ortak.Eicar), File.ReadAllBytes(yol));
            Assert.DoesNotContain(Karantina.Liste(), x => x.Kimlik == k.Kimlik);
        }

        [Fact]
        public void DoluKonumaGeriYuklenmezBaskaHedefeYuklenir()
        {
            string klasor = Ortak.YeniKlasor("karantina"), yol = EicarYaz(klasor), hata, ileti;
            Karantina.Al(yol, "Eicar-Test-Signature", out hata);
            KarantinaKaydi k = Kayit(yol);
            // A new file now occupies the original path, so the plain restore must fail without
            // touching it. The optional last argument of GeriYukle then restores to a different
            // name.
            File.WriteAllText(yol, "yeni dosya");
            Assert.NotEqual(0, Karantina.GeriYukle(k, false, out ileti));
            Assert.Equal("yeni dosya", File.ReadAllText(yol));
            string hedef = Path.Combine(klasor, "baska.com");
            Assert.Equal(0, Karantina.GeriYukle(k, false, out ileti, hedef));
            Assert.Equal(Ortak.Eicar, File.ReadAllText(hedef));
        }

        [Fact]
        public void BirDahaUyarmaIzinListesineEklerSifirlamaListeyiKaldirir()
        {
            string yol = EicarYaz(Ortak.YeniKlasor("karantina")), hata, ileti;
            Karantina.Al(yol, "Eicar-Test-Signature", out hata);
            int once = Karantina.IzinSayisi();
            // Passing true restores the file and also records its hash in the allow list, which
            // raises IzinSayisi by exactly one.
            Assert.Equal(0, Karantina.GeriYukle(Kayit(yol), true, out ileti));
            Assert.Equal(once + 1, Karantina.IzinSayisi());
            // ClamAV .sfp satırı: sha256:boyut:ad.
            Assert.Contains(EicarSha + ":68:eicar.com", File.ReadAllLines(Yollar.IzinListesi));
            Karantina.IzinleriTemizle();
            Assert.Equal(0, Karantina.IzinSayisi());
            // clamscan boş bir .sfp dosyasını bozuk veritabanı sayar; dosya kalmamalı.
            Assert.False(File.Exists(Yollar.IzinListesi));
        }

        [Fact]
        public void OlmayanDosyaBulunamadiDoner()
        {
            string hata;
            Assert.Equal(IslemSonucu.Bulunamadi, Karantina.Al(Path.Combine(Ortak.YeniKlasor("karantina"), "yok.com"), "x", out hata));
        }

        [Fact]
        public void KullanimdakiDosyaKullanimdaDonerVeIzBirakmaz()
        {
            string yol = EicarYaz(Ortak.YeniKlasor("karantina")), hata;
            int once = Karantina.Liste().Count;
            // FileShare.None keeps the file open exclusively, so quarantining sees it in use.
            // Afterwards the file must still exist and the record count must be unchanged.
            using (new FileStream(yol, FileMode.Open, FileAccess.Read, FileShare.None))
                Assert.Equal(IslemSonucu.Kullanimda, Karantina.Al(yol, "x", out hata));
            Assert.True(File.Exists(yol));
            Assert.Equal(once, Karantina.Liste().Count);
        }

        [Fact]
        public void YoneticiIleAlProgramiYoneticiModundaCalistirirVeSonuclariOkur()
        {
            // Mono'da runas yok sayılır: program --yonetici-karantina LISTE ile yükseltilmeden çalışır.
            string klasor = Ortak.YeniKlasor("karantina"), yol = EicarYaz(klasor);
            List<Bulgu> l = new List<Bulgu>
            {
                new Bulgu { Yol = yol, Tehdit = "Eicar-Test-Signature" },
                new Bulgu { Yol = Path.Combine(klasor, "yok.com"), Tehdit = "Eicar-Test-Signature" },
            };
            // The list mixes an existing file with a missing one. Each Bulgu gets its Durum
            // written back in list order, and the missing one is reported as deleted.
            Assert.True(Karantina.YoneticiIleAl(l));
            Assert.False(File.Exists(yol));
            Assert.Equal("Eicar-Test-Signature", Kayit(yol).Tehdit);
            Assert.Equal(new[] { "Karantinada", "Silindi" }, l.Select(b => b.Durum));
            // Removes the record so the shared store does not keep growing across test runs.
            Karantina.Sil(Kayit(yol));
        }
    }
}
