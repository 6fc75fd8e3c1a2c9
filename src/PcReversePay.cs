/*
 * ReversePay request body, matching PcApplyPay except for the reversePay flag key; property names
 * become JSON keys verbatim.
 */
namespace BackEndRennoLio
{
    public class PcReversePay
    {
        public string? reversePay { get; set; }
        public string? clientKey { get; set; }
        public string? clientToken { get; set; }
        public string? binCard { get; set; }
        public string? Amount { get; set; }
        public string? Description { get; set; }
    }
}
