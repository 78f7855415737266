namespace DorviVik.Antivirus
{
    /// <summary>İmza güncellemesinin sonucu.</summary>
    public class ImzaGuncellemeSonuc
    {
        public bool Basarili { get; set; }
        /// <summary>En az bir imza dosyası yenilendi.</summary>
        public bool Degisti { get; set; }
        public string Mesaj { get; set; } = "";
    }
}
