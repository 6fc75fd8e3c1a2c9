/*
 * InRegisterPlatform request body; property names are written verbatim as JSON keys, and
 * inRegisterPlatform holds the "true" flag that sets this body apart.
 */
namespace BackEndRennoLio
{
    public class PcInRegisterPlataform
    {
        public string? inRegisterPlatform { get; set; }
        public string? clientKey { get; set; }
        public string? clientToken { get; set; }
        public string? userCard { get; set; }
        public string? passCard { get; set; }
        public string? emailCard { get; set; }
        public string? customCamp { get; set; }
        public string? keyCompany { get; set; }
    }
}
