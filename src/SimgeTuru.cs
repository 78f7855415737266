namespace DorviVik.Antivirus
{
    /// <summary>Cizim.Simge ile çizilen çizgi simgeleri.</summary>
    public enum SimgeTuru
    {
        Ev, Tara, Karantina, Supurge, Roket, Rapor, Kalkan, Saat,
        Yenile, Bilgi, Klasor, Usb, Carpi, Tamam, Uyari, Indir
    }
}
