namespace DorviVik.Antivirus
{
    public enum TaramaTuru
    {
        /// <summary>
        /// TurAdi names only the first five. Zamanli and any out-of-range value both become
        /// "Zamanlı tarama".
        /// </summary>
        Hizli, Tam, Ozel, Usb, Indirilen, Zamanli
    }
}
