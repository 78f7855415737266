using System;
using System.IO;
using Xunit;

namespace DorviVik.Antivirus.Testler
{
    public class TaramaSayfasiTestleri
    {
        // With nothing selected, "Karantinaya al" takes only the findings still "Bulundu": one
        // already quarantined, sent again, would come back "Silindi" because its file is gone.
        [Fact]
        public void KarantinayaAl_SecimYokken_YalnizcaBulunanlar()
        {
            Yollar.Hazirla();
            string d = Ortak.YeniKlasor("tarama-sayfasi");
            string yol = Path.Combine(d, "eicar.com");
            File.WriteAllText(yol, Ortak.Eicar);
            var bulunan = new Bulgu { Yol = yol, Tehdit = "Eicar-Test-Signature" };
            var alinmis = new Bulgu { Yol = Path.Combine(d, "onceki.com"), Tehdit = "Eicar-Test-Signature", Durum = "Karantinada" };
            var s = new TaramaSonucu { Tur = "Özel tarama" };
            s.Bulgular.Add(bulunan);
            s.Bulgular.Add(alinmis);
            using (var f = new AnaForm(false))
            {
                f.TaramaSayfasi.Sonuc = s;
                f.TaramaSayfasi.Bitti(s);
                Ortak.Tikla(Ortak.Bul<Dugme>(f.TaramaSayfasi, "Karantinaya al"));
            }
            Assert.Equal("Karantinada", bulunan.Durum);
            Assert.False(File.Exists(yol));
            Assert.Equal("Karantinada", alinmis.Durum);
        }
    }
}
