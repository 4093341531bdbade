namespace Alvevo.Arclight.Base.Core.Services
{
    public partial class TradeAgreementV2Service : ITradeAgreementV2Service
    {
    }
}
