using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DorviVik.Antivirus
{
    /// <summary>Tarama raporları: Yollar.Raporlar içinde tarama başına bir JSON dosyası.</summary>
    public static class Raporlar
    {
        /// <summary>
        /// Failures are logged and swallowed, so the caller never learns that a report was not
        /// written. The name is Kimlik + ".json", so saving a result with the same Kimlik again
        /// overwrites its file.
        /// </summary>
        public static void Kaydet(TaramaSonucu s)
        {
            try
            {
                Directory.CreateDirectory(Yollar.Raporlar);
                Json.DosyayaYaz(Path.Combine(Yollar.Raporlar, s.Kimlik + ".json"), s);
            }
            catch (Exception e) { Gunluk.Yaz("Rapor kaydedilemedi: " + e.Message); }
        }

        /// <summary>Kayıtlı raporlar, en yenisi başta. Okunamayan dosyalar atlanır.</summary>
        public static List<TaramaSonucu> Liste()
        {
            var l = new List<TaramaSonucu>();
            try
            {
                // A missing folder means no reports yet, not an error.
                if (!Directory.Exists(Yollar.Raporlar)) return l;
                foreach (string f in Directory.GetFiles(Yollar.Raporlar, "*.json"))
                    try
                    {
                        var r = Json.Oku<TaramaSonucu>(File.ReadAllText(f, Encoding.UTF8));
                        // A file that deserializes to null is skipped silently.
                        if (r != null) l.Add(r);
                    }
                    catch (Exception e) { Gunluk.Yaz("Rapor okunamadı " + f + ": " + e.Message); }
            }
            catch (Exception e) { Gunluk.Yaz("Raporlar okunamadı: " + e.Message); }
            // Kimlik starts with a yyyyMMdd-HHmmss stamp, so for equal Baslangic the ordinal
            // tie-break still puts the later-created report first and keeps the order stable.
            return l.OrderByDescending(r => r.Baslangic).ThenByDescending(r => r.Kimlik, StringComparer.Ordinal).ToList();
        }

        /// <summary>
        /// Returns null when there are no readable reports.
        /// </summary>
        public static TaramaSonucu Son() { return Liste().FirstOrDefault(); }

        /// <summary>Raporun düz metin hâli (Raporlar sayfası gösterir ve kaydeder).</summary>
        public static string Metin(TaramaSonucu r)
        {
            var m = new StringBuilder();
            m.AppendLine("Tarama raporu");
            m.AppendLine("Tür: " + r.Tur);
            m.AppendLine("Hedef: " + r.Hedef);
            m.AppendLine("Başlangıç: " + Bicim.Tarih(r.Baslangic));
            m.AppendLine("Bitiş: " + Bicim.Tarih(r.Bitis));
            m.AppendLine("Süre: " + Bicim.Sure(r.Bitis - r.Baslangic));
            m.AppendLine("Taranan dosya: " + Bicim.Sayi(r.TaranmisDosya));
            m.AppendLine("Okunamayan: " + Bicim.Sayi(r.Okunamayan));
            if (!string.IsNullOrEmpty(r.Hata)) m.AppendLine("Hata: " + r.Hata);
            if (r.Iptal) m.AppendLine("Tarama kullanıcı tarafından durduruldu.");
            // A version of 0 or less means unknown and is shown as a dash.
            m.AppendLine("İmza sürümü: " + (r.ImzaSurumu > 0 ? r.ImzaSurumu.ToString() : "—"));
            m.AppendLine("Motor sürümü: " + (string.IsNullOrEmpty(r.MotorSurumu) ? "—" : r.MotorSurumu));
            m.AppendLine();
            if (r.Bulgular.Count == 0) m.AppendLine("Tehdit bulunmadı.");
            else
            {
                m.AppendLine("Bulunan tehditler (" + r.Bulgular.Count + "):");
                foreach (Bulgu b in r.Bulgular)
                {
                    m.AppendLine();
                    m.AppendLine("Dosya: " + b.Yol);
                    m.AppendLine("Tehdit: " + b.Tehdit);
                    m.AppendLine("Durum: " + b.Durum);
                    if (!string.IsNullOrEmpty(b.Not)) m.AppendLine("Not: " + b.Not);
                }
            }
            return m.ToString();
        }
    }
}
