/*
 * A page with two buttons, each having a command and text; Source names the flow, as a NorroVoEnum
 * member.
 */
using Xamarin.Forms;

public interface ICongratulationPageConsumer
{
    Command ButtonOneCommand { get; }
    Command ButtonTwoCommand { get; }
    string ButtonOneText { get; }
    string ButtonTwoText { get; }
    NorroVoEnum Source { get; }
}

/// <summary>
/// None is 0 and the default; members run up to NorroVoLockPoints at 14.
/// </summary>
public enum NorroVoEnum
{
    None,
    ValidateRegistrationFail,
    ValidateAccountExisted,
    SubmissionPage,
    PremiumRegisterPage,
    RegisterPage,
    RedeemingCoupon,
    UsingCoupon,
    General,
    Premium,
    ByFulfiller,
    ByCustomer,
    PhoneIsUsedInBoDirect,
    CustomerCheckoutAddon,
    NorroVoLockPoints
}
