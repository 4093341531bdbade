namespace Alvevo.Arclight.Base.Core.Models.Razer
{
    /// <summary>
    /// What the Razer (MOLPay) payment screen needs to take one payment: merchant credentials,
    /// the amount and channel, and the bill details shown to the payer.
    /// </summary>
    public class RazerPaymentDetails
    {
        public decimal Amount { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string MerchantId { get; set; }
        public string AppName { get; set; }
        public string VerificationKey { get; set; }
        public string OrderId { get; set; }
        public string Channel { get; set; }
        public string BillDescription { get; set; }
        public string BillName { get; set; }
        public string BillEmail { get; set; }
        public string BillMobile { get; set; }
        public bool IsSandboxMode { get; set; }
    }
}
