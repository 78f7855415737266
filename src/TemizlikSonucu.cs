using System;
using System.Collections.Generic;
using System.Linq;

namespace DorviVik.Antivirus
{
    /// <summary>Bir temizlik analizinin sonucu.</summary>
    public class TemizlikSonucu
    {
        public DateTime Zaman;
        /// <summary>Seçili gelen, silinebilecek türler.</summary>
        public List<TemizlikKategorisi> Gereksiz = new List<TemizlikKategorisi>();
        /// <summary>Kişisel dosyalar (büyük, eski, kopya); hiçbiri kendiliğinden seçilmez.</summary>
        public List<TemizlikKategorisi> Incelenecek = new List<TemizlikKategorisi>();
        /// <summary>Windows güncelleme indirme klasörünün boyutu; okunamazsa -1.</summary>
        public long GuncellemeArtigi = -1;
        /// <summary>
        /// Fields, since Temizleyici.CopKutusu fills them through out parameters; a size of -1
        /// means the recycle bin could not be read.
        /// </summary>
        public long CopKutusuBoyut = -1, CopKutusuSayi;
        /// <summary>
        /// Every unneeded file plus the recycle bin. It is computed, so it follows the bin after
        /// the page empties it and reads it again.
        /// </summary>
        public long Kazanilabilir => Gereksiz.Sum(k => k.Toplam) + Math.Max(0, CopKutusuBoyut);
    }
}
