/*
 * Writes schedule settings into the global Ayarlar, applies them through Zamanlayici and reads
 * back the next run time. It checks a weekly task, the task's removal and two invalid times. The
 * invalid-time test saves "kapali" at the end so it leaves no task behind.
 */
using System;
using System.Globalization;
using Xunit;

namespace DorviVik.Antivirus.Testler
{
    /// <summary>test.sh stubs/'u PATH'e koyar; görevler geçici HOME altındaki schtasks stand-in'inde tutulur.</summary>
    public class ZamanlayiciTestleri
    {
        /// <summary>
        /// Sets every schedule field, saves the settings, then applies them. Uygula returns null on
        /// success and an error message otherwise.
        /// </summary>
        static string Kaydet(string tur, string gun, string saat)
        {
            var a = Ayarlar.G;
            a.ZamanliTur = tur; a.ZamanliGun = gun; a.ZamanliSaat = saat; a.ZamanliTarama = "tam";
            Ayarlar.Kaydet();
            return Zamanlayici.Uygula();
        }

        [Fact]
        public void HaftalikGorevKurulurKapaliKaldirir()
        {
            Assert.Null(Kaydet("haftalik", "WED", "14:30"));
            string s = Zamanlayici.SonrakiCalisma();
            Assert.NotNull(s);
            // The next run is expected in day.month.year hour:minute:second form; ParseExact
            // throws on any other layout.
            DateTime t = DateTime.ParseExact(s, "dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            Assert.Equal(DayOfWeek.Wednesday, t.DayOfWeek);
            Assert.Equal(new TimeSpan(14, 30, 0), t.TimeOfDay);
            Assert.True(t > DateTime.Now);

            Assert.Null(Kaydet("kapali", "WED", "14:30"));
            Assert.Null(Zamanlayici.SonrakiCalisma());
        }

        [Fact]
        public void GecersizSaatGorevKurmaz()
        {
            // "14 30" is refused by Zamanlayici itself; "25:00" passes it and is refused by schtasks.
            Assert.Equal("Görev oluşturulamadı: zaman ayarı geçersiz.", Kaydet("gunluk", "MON", "14 30"));
            Assert.StartsWith("Görev oluşturulamadı: ERROR:", Kaydet("gunluk", "MON", "25:00"));
            Assert.Null(Zamanlayici.SonrakiCalisma());
            Kaydet("kapali", "MON", "12:00");
        }
    }
}
