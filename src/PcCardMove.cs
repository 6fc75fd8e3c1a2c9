/*
 * CardMove request body, with property names serialized as keys; dates stay strings, sent exactly
 * as given.
 */
namespace BackEndRennoLio
{
    public class PcCardMove
    {
        public string? cardMove { get; set; }
        public string? clientKey { get; set; }
        public string? clientToken { get; set; }
        public string? binCard { get; set; }
        public string? startDate { get; set; }
        public string? endDate { get; set; }
    }
}
