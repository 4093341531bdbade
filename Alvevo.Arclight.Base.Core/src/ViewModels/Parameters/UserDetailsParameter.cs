/*
 * Carries the details mode, title, target and sender view model for a user details screen. All of
 * these are read-only after construction except SpecificUser. Two public constructors chain to the
 * private one that stores the sender. The third sets a specific user and forces edit mode, leaving
 * Title, Sender, UpdatedSubUser and UpdatedId at their defaults.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels.Parameters
{
    public class UserDetailsParameter
    {
        private UserDetailsParameter(BaseViewModel sender)
        {
            Sender = sender;
        }

        /// <summary>
        /// Targets a user by id only, and UpdatedSubUser stays null.
        /// </summary>
        public UserDetailsParameter(UserDetailsMode userDetailsMode,
            string title,
            int updatedId,
            BaseViewModel sender)
            : this(sender)
        {
            UserDetailsMode = userDetailsMode;
            Title = title;
            UpdatedId = updatedId;
        }

        /// <summary>
        /// Copies the sub-user's Id into UpdatedId, so both targeting forms can be read through
        /// UpdatedId. A null updatedSubUser throws NullReferenceException at that copy.
        /// </summary>
        public UserDetailsParameter(
            UserDetailsMode userDetailsMode,
            string title,
            WpSubUser updatedSubUser,
            BaseViewModel sender)
            : this(sender)
        {
            UserDetailsMode = userDetailsMode;
            Title = title;
            UpdatedSubUser = updatedSubUser;
            UpdatedId = updatedSubUser.Id;
        }

        public UserDetailsParameter(WpUser specificUser)
        {
            SpecificUser = specificUser;

            UserDetailsMode = UserDetailsMode.EditMode;
        }

        public UserDetailsMode UserDetailsMode { get; }

        public string Title { get; }

        public WpSubUser UpdatedSubUser { get; }

        public int UpdatedId { get; }

        public BaseViewModel Sender { get; }

        public WpUser SpecificUser { get; set; }
    }
}
