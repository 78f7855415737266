namespace DorviVik.Antivirus
{
    /// <summary>Karantina.Al sonucu; Hata dışındakilerin her biri AnaForm'da ayrı ele alınır.</summary>
    public enum IslemSonucu
    {
        Tamam, Bulunamadi, YetkiGerek, Kullanimda, Hata
    }
}
