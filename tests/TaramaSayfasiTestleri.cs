using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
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

        // Automatic quarantine in silent mode: a file in use stays "Bulundu", so the balloon must not
        // say the files were quarantined.
        [Fact]
        public async Task OtomatikKarantina_KullanimdakiDosyaIcinAlindiDenmez()
        {
            await Ortak.ImzalarHazir();
            string d = Ortak.YeniKlasor("oto-karantina"), yol = Path.Combine(d, "eicar.com");
            File.WriteAllText(yol, Ortak.Eicar);
            bool eski = Ayarlar.G.OtomatikKarantina;
            Ayarlar.G.OtomatikKarantina = true;
            try
            {
                using (new FileStream(yol, FileMode.Open, FileAccess.Read, FileShare.None))
                using (var f = new AnaForm(false))
                {
                    SynchronizationContext.SetSynchronizationContext(new Ortak.FormBaglami());
                    f.TaramaBaslat(TaramaTuru.Ozel, new List<string> { d }, null, d, true);
                    for (int i = 0; i < 1200 && f.TaramaSayfasi.Suruyor; i++) { Application.DoEvents(); Thread.Sleep(50); }
                    // Mono shows the tray balloon as a form whose text is the message.
                    var balon = Application.OpenForms.Cast<Form>().Select(x => x.Text).Where(t => t.StartsWith("Özel tarama tamamlandı.")).ToList();
                    // The tray icon goes while the message queue still runs; its finalizer would close the balloon at unload.
                    ((NotifyIcon)typeof(AnaForm).GetField("_tepsi", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(f)).Dispose();
                    Assert.Equal("Bulundu", f.TaramaSayfasi.Sonuc.Bulgular.Single().Durum);
                    Assert.Equal(new[] { "Özel tarama tamamlandı. Ne yapılacağını seçmek için tıklayın." }, balon);
                }
            }
            finally { Ayarlar.G.OtomatikKarantina = eski; }
        }
    }
}
