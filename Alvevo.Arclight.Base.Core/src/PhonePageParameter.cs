/*
 * Holds a phone number and two flags, set once in the constructor and readable only through
 * get-only properties, so an instance cannot change after creation.
 */
namespace Alvevo.Arclight.Base.Core
{
    /// <summary>
    /// Data passed when opening the phone sign-in page.
    /// </summary>
    public class PhonePageParameter
    {
        /// <summary>
        /// Arguments are stored as given without checks, so a null or empty phone is kept as it is.
        /// </summary>
        public PhonePageParameter(string phone, bool isSendingVerficationCodeOnLoad, bool isRegisteringNewUser)
        {
            Phone = phone;
            IsSendingVerficationCodeOnLoad = isSendingVerficationCodeOnLoad;
            IsRegisteringNewUser = isRegisteringNewUser;
        }

        public string Phone { get; }
        public bool IsSendingVerficationCodeOnLoad { get; }
        public bool IsRegisteringNewUser { get; }
    }
}
