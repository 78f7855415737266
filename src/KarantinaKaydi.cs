using System;

namespace DorviVik.Antivirus
{
    /// <summary>
    /// One quarantine entry, kept as Kimlik.json beside the encoded content Kimlik.dat in
    /// Yollar.Karantina. Sha256 is of the original bytes and is checked on restore.
    /// </summary>
    public class KarantinaKaydi
    {
        public string Kimlik { get; set; }
        public string Tehdit { get; set; }
        public DateTime Tarih { get; set; }
        public long Boyut { get; set; }
        public string AsilYol { get; set; }
        public string Sha256 { get; set; }
    }
}
