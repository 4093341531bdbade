/*
 * Rejects an order that redeems more loyalty points than the customer holds, and only runs when
 * loyalty is enabled in the cloud settings.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.Repositories;
using Res = Alvevo.Arclight.Base.Core.Resources.AppResource;

namespace Alvevo.Arclight.Base.Core.Services.Validators
{
    public class RedeemPointsSuffiencyValidator : ITransactionValidator
    {
        private readonly ILoyaltyPointRepository _pointRepository;
        private readonly ISessionService _session;
        private readonly ISettingsService _settings;

        public RedeemPointsSuffiencyValidator(ILoyaltyPointRepository pointRepository, ISessionService session, ISettingsService settings)
        {
            _pointRepository = pointRepository;
            _session = session;
            _settings = settings;
        }

        public bool ShouldRun(WpOrder order, string cartName)
        {
            // The order and cart name are not used; only the loyalty setting decides.
            return _settings.CloudSettings.Engagement.EnableLoyalty;
        }

        public ValidatorResult Validate(WpOrder order)
        {
            // Requires UserId to be set, since Value throws on an empty nullable.
            var customerId = order.UserId.Value;
            // A customer with no point history counts as having 0 points.
            var currentPoints = _pointRepository.GetCustomerPointHistory(_session.Supplier, customerId)?.Points ?? 0;
            var isInvalid = currentPoints < order.PointsRedeemed;
            // The shortfall goes into the message: holding 50 and redeeming 80 reports 30.
            var balancePoints = isInvalid ? order.PointsRedeemed - currentPoints : (decimal?)null;

            var errorMessage = isInvalid ? string.Format(Res.InsufficientPointsErrorMessage, balancePoints) : null;

            return new ValidatorResult(isInvalid, errorMessage);
        }
    }
}
