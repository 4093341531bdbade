/*
 * Account user's name, contact and company details, with a combined display name.
 */
namespace Alvevo.Arclight.Base.Core.Models.Azure
{
    public class User
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string Email2 { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Always joins the two parts with a single space, even when a part is null or empty:
        /// FirstName "A" with LastName null gives "A ".
        /// </summary>
        public string FullName => FirstName + " " + LastName;
        public string Phone { get; set; }
        public string CompanyName { get; set; }
        public string CompanyRegistrationNumber { get; set; }
        public string StreetAddress { get; set; }
        public string Postcode { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }

        public override string ToString()
        {
            // Gives the display name followed by the email in parentheses, using the same spacing
            // rules as FullName.
            return FullName + " (" + Email + ")";
        }
    }
}
