/*
 * Newtonsoft.Json data contracts for a 3-D Secure card check, for processing its ACS result, and
 * for the authorize request that follows. Check3dsPayload, Check3dsProcessACSResultPayload and
 * Check3dsAuthorizePayload are the top-level bodies. The other classes are nested parts of those
 * bodies. The session and source-of-funds types come from the Mastercard payment models.
 * JsonProperty strings set the wire names, so a C# property can be renamed freely, but changing an
 * attribute string changes the payload. Keys such as "3ds", "3DSecure" and "3DSecureId" start with
 * a digit, which a C# identifier can't, so only the attribute can map them.
 */
using System;
using Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Mastercard;
using Newtonsoft.Json;

namespace Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.Check3ds
{
    /// <summary>
    /// Sent under the "3ds" key inside Check3dsAuthentication. It carries the ECI value and the
    /// authentication token as strings.
    /// </summary>
    public class Check3ds
    {
        [JsonProperty("acsEci")]
        public string AcsEci { get; set; }

        [JsonProperty("authenticationToken")]
        public string AuthenticationToken { get; set; }
    }

    public class Check3ds1
    {
        /// <summary>
        /// Newtonsoft builds this type through this constructor when it reads JSON. So a field
        /// missing from incoming JSON stays "Y" instead of null, and a new instance also serializes
        /// "Y" unless it is overwritten.
        /// </summary>
        public Check3ds1()
        {
            //PA-Res Status = [Y]
            //VE-Res Enrolled = [Y]
            
            PaResStatus = "Y";
            VeResEnrolled = "Y";
        }
        
        [JsonProperty("paResStatus")]
        public string PaResStatus { get; set; }

        [JsonProperty("veResEnrolled")]
        public string VeResEnrolled { get; set; }
    }

    /// <summary>
    /// Card details sent under sourceOfFunds.provided.card. Every value is a string, including the
    /// security code.
    /// </summary>
    public class Check3dsAuthCard
    {
        [JsonProperty("brand")]
        public string Brand { get; set; }

        /// <summary>
        /// Month and year are strings as well, so any leading zeros are kept exactly as the caller
        /// sets them.
        /// </summary>
        [JsonProperty("expiry")]
        public Check3dsCardExpiry CardExpiry { get; set; }

        [JsonProperty("issuer")]
        public string Issuer { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("scheme")]
        public string Scheme { get; set; }

        [JsonProperty("securityCode")]
        public string SecurityCode { get; set; }
    }

    /// <summary>
    /// Authentication block of the authorize payload. It holds both a "3ds" part and a "3ds1" part,
    /// plus a version string.
    /// </summary>
    public class Check3dsAuthentication
    {
        [JsonProperty("3ds")]
        public Check3ds Check3ds { get; set; }

        [JsonProperty("3ds1")]
        public Check3ds1 Check3ds1 { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
    }

    /// <summary>
    /// Redirect data for the check. Simple carries the HTML body content as one string.
    /// </summary>
    public class Check3dsAuthenticationRedirect
    {
        [JsonProperty("responseUrl")]
        public string ResponseUrl { get; set; }

        [JsonProperty("simple")]
        public Check3dsSimple Simple { get; set; }
    }

    /// <summary>
    /// Top-level body of the authorize request. It links the request to an earlier 3-D Secure id
    /// through the "3DSecureId" key.
    /// </summary>
    public class Check3dsAuthorizePayload
    {
        [JsonProperty("apiOperation")]
        public string ApiOperation { get; set; }

        [JsonProperty("3DSecureId")]
        public string ThreeDSecureId { get; set; }
        
        [JsonProperty("session")]
        public MastercardSession Session { get; set; }

        [JsonProperty("sourceOfFunds")]
        public Check3dsAuthSourceOfFunds SourceOfFunds { get; set; }
        
        [JsonProperty("order")]
        public Check3dsOrder Order { get; set; }

        [JsonProperty("authentication")]
        public Check3dsAuthentication Authentication { get; set; }
    }

    public class Check3dsAuthProvided
    {
        [JsonProperty("card")]
        public Check3dsAuthCard Card { get; set; }
    }

    /// <summary>
    /// Carries both a token and provided card details. The type does not decide which one is
    /// filled.
    /// </summary>
    public class Check3dsAuthSourceOfFunds
    {

        [JsonProperty("provided")]
        public Check3dsAuthProvided Provided { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }
    }

    public class Check3dsCardExpiry
    {

        [JsonProperty("month")]
        public string Month { get; set; }

        [JsonProperty("year")]
        public string Year { get; set; }
    }

    public class Check3dsCardSecurityCode
    {
        [JsonProperty("acquirerCode")]
        public string AcquirerCode { get; set; }

        [JsonProperty("gatewayCode")]
        public string GatewayCode { get; set; }
    }

    /// <summary>
    /// Amount here is an int, while order amounts in Check3dsOrder are strings.
    /// </summary>
    public class Check3dsChargeback
    {

        [JsonProperty("amount")]
        public int Amount { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }
    }

    /// <summary>
    /// Used by both the check payload and the ACS-result payload. Redirect data, PaRes and result
    /// fields all sit at one flat level here. In Check3dsAuthentication they are split into "3ds"
    /// and "3ds1" objects.
    /// </summary>
    public class Check3dSecure
    {

        [JsonProperty("authenticationRedirect")]
        public Check3dsAuthenticationRedirect AuthenticationRedirect { get; set; }

        [JsonProperty("paRes")]
        public string PaRes { get; set; }

        [JsonProperty("acsEci")]
        public string AcsEci { get; set; }

        [JsonProperty("authenticationToken")]
        public string AuthenticationToken { get; set; }

        [JsonProperty("paResStatus")]
        public string PaResStatus { get; set; }

        [JsonProperty("veResEnrolled")]
        public string VeResEnrolled { get; set; }

        [JsonProperty("xid")]
        public string Xid { get; set; }
    }

    /// <summary>
    /// Amounts and totals are strings, not numbers. CreationTime is nullable, so a null or missing
    /// time deserializes without error.
    /// </summary>
    public class Check3dsOrder
    {
        [JsonProperty("amount")]
        public string Amount { get; set; }

        [JsonProperty("authenticationStatus")]
        public string AuthenticationStatus { get; set; }

        [JsonProperty("chargeback")]
        public Check3dsChargeback Chargeback { get; set; }

        [JsonProperty("creationTime")]
        public DateTime? CreationTime { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("merchantCategoryCode")]
        public string MerchantCategoryCode { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("totalAuthorizedAmount")]
        public string TotalAuthorizedAmount { get; set; }

        [JsonProperty("totalCapturedAmount")]
        public string TotalCapturedAmount { get; set; }

        [JsonProperty("totalRefundedAmount")]
        public string TotalRefundedAmount { get; set; }
    }

    /// <summary>
    /// Top-level body of the check call. It uses MastercardSourceOfFunds, not the
    /// Check3dsAuthSourceOfFunds that the authorize payload uses.
    /// </summary>
    public class Check3dsPayload
    {
        [JsonProperty("3DSecure")]
        public Check3dSecure Check3dSecure { get; set; }

        [JsonProperty("apiOperation")]
        public string ApiOperation { get; set; }

        [JsonProperty("session")]
        public MastercardSession Session { get; set; }

        [JsonProperty("order")]
        public Check3dsOrder Order { get; set; }

        [JsonProperty("sourceOfFunds")]
        public MastercardSourceOfFunds SourceOfFunds { get; set; }
    }

    /// <summary>
    /// Smaller body that carries only the 3DSecure section and the operation name.
    /// </summary>
    public class Check3dsProcessACSResultPayload
    {
        [JsonProperty("3DSecure")]
        public Check3dSecure ThreeDSecure { get; set; }

        [JsonProperty("apiOperation")]
        public string ApiOperation { get; set; }
    }

    /// <summary>
    /// Response fields. Both the acquirer and gateway result codes are kept as strings.
    /// </summary>
    public class Check3dsResponse
    {
        [JsonProperty("acquirerCode")]
        public string AcquirerCode { get; set; }

        [JsonProperty("acquirerMessage")]
        public string AcquirerMessage { get; set; }

        [JsonProperty("cardSecurityCode")]
        public Check3dsCardSecurityCode CardSecurityCode { get; set; }

        [JsonProperty("gatewayCode")]
        public string GatewayCode { get; set; }

        [JsonProperty("gatewayRecommendation")]
        public string GatewayRecommendation { get; set; }
    }

    public class Check3dsSimple
    {
        [JsonProperty("htmlBodyContent")]
        public string HtmlBodyContent { get; set; }
    }


}
