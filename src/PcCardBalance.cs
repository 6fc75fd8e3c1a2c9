/*
 * InCardBalance request body; the property names are serialized verbatim as JSON keys.
 */
namespace BackEndRennoLio
{
    public class PcCardBalance
    {
        public string? inCardBalance { get; set; }
        public string? clientKey { get; set; }
        public string? clientToken { get; set; }
        public string? binCard { get; set; }
    }
}
