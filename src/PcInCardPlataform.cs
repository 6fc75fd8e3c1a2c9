/*
 * InCardPlatform request body; each property name becomes a JSON key verbatim, and inCardPlatform
 * carries the "true" flag that sets this body apart.
 */
namespace BackEndRennoLio
{
    public class PcInCardPlataform
    {
        public string? inCardPlatform { get; set; }
        public string? clientKey { get; set; }
        public string? clientToken { get; set; }
        public string? idUser { get; set; }
        public string? userCard { get; set; }
        public string? binCard { get; set; }
        public string? moyeCard { get; set; }
        public string? keyCompany { get; set; }
    }
}
