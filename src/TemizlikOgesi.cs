using System;

namespace DorviVik.Antivirus
{
    /// <summary>Temizlik analizinde bulunan tek bir dosya.</summary>
    public class TemizlikOgesi
    {
        public string Yol, Not;
        public long Boyut;
        /// <summary>Son yazılma zamanı.</summary>
        public DateTime Tarih;
        public bool Secili;
    }
}
