using System.Collections.Generic;
using System.Linq;

namespace DorviVik.Antivirus
{
    /// <summary>Temizlik analizinde bir dosya grubu (geçici dosyalar, kopya dosyalar…).</summary>
    public class TemizlikKategorisi
    {
        /// <summary>Kısa anahtar; `--ekran temizlik-liste:ANAHTAR` bu grubu açar.</summary>
        public string Anahtar, Ad, Aciklama, Uyari;
        /// <summary>
        /// Review groups hold personal files: nothing in them is ticked by itself. Guvenli groups
        /// may be deleted by the automatic cleanup without asking.
        /// </summary>
        public bool Inceleme, Acik, Guvenli;
        public List<TemizlikOgesi> Ogeler = new List<TemizlikOgesi>();
        public long Toplam => Ogeler.Sum(o => o.Boyut);
        public long SeciliToplam => Ogeler.Where(o => o.Secili).Sum(o => o.Boyut);
    }
}
