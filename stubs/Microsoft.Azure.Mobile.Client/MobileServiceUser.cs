// Stand-in for Microsoft.WindowsAzure.MobileServices.MobileServiceUser (Azure Mobile Apps client, not served here):
// the signed-in user and the token sent with each call.
namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceUser
    {
        public MobileServiceUser(string userId)
        {
            UserId = userId;
        }

        public string UserId { get; set; }

        public virtual string MobileServiceAuthenticationToken { get; set; }
    }
}
