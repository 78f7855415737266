namespace DorviVik.Antivirus
{
    /// <summary>Dugme görünümleri: kırmızı dolgulu, beyaz çerçeveli, zeminsiz ve tehlikeli işlem.</summary>
    public enum DugmeTuru
    {
        Birincil, Ikincil, Hayalet, Tehlike
    }
}
