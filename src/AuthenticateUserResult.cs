/*
 * Carries the outcome of an authentication attempt: a status code, the user it concerns when
 * known, and a message. Constructors chain so that every path first stores the status and a
 * message derived from it via GetMessage, then adds the user. The four-argument overload then
 * replaces that derived message. All three values are exposed read-only, so a result cannot change
 * after construction.
 */
using System.ComponentModel.DataAnnotations;

namespace Expand.Data
{
    public class AuthenticateUserResult
    {
        /// <summary>
        /// Left at its default when the result is built from a status alone.
        /// </summary>
        private Objects.User fUser;

        private AuthenticateUserStatusEnum fResult;

        private string fMessage;

        public Objects.User User
        {
            get { return fUser; }
        }

        public AuthenticateUserStatusEnum Result
        {
            get { return fResult; }
        }

        public string Message
        {
            get { return fMessage; }
        }

        public AuthenticateUserResult(AuthenticateUserStatusEnum Result)
        {
            fResult = Result;
            fMessage = GetMessage(Result);
        }

        public AuthenticateUserResult(AuthenticateUserStatusEnum Result, Objects.User User)
            : this(Result)
        {
            fUser = User;
        }

        /// <summary>
        /// Shorthand for a successful login: chains with Successful, so Message is that member's
        /// description.
        /// </summary>
        public AuthenticateUserResult(Objects.User User)
            : this(AuthenticateUserStatusEnum.Successful)
        {
            fUser = User;
        }

        /// <summary>
        /// The chained constructors run first and set the derived message, so the assignment below
        /// wins; passing null here makes Message null.
        /// </summary>
        public AuthenticateUserResult(AuthenticateUserStatusEnum Result, Objects.User User, string Message)
            : this(Result, User)
        {
            fMessage = Message;
        }

        /// <summary>
        /// Static, so callers can get the text for a status without building a result.
        /// </summary>
        public static string GetMessage(AuthenticateUserStatusEnum Status)
        {
            return Helpers.EnumHelper.GetEnumDescription(Status);
        }

        /// <summary>
        /// Values are fixed explicitly from 0 to 13, so reordering members keeps their numbers.
        /// </summary>
        public enum AuthenticateUserStatusEnum
        {
            [Display(Name = "User is authenticated")]
            Successful = 0,

            [Display(Name = "Authentication request is invalid")]
            AuthenticationInvalid = 1,

            [Display(Name = "Username and/or password incorrect")]
            AuthenticationFailed = 2,

            [Display(Name = "User is currently inactive, inactive users are denied access to BMS")]
            UserInactive = 3,

            [Display(Name = "Invalid user account, not assigned to dealer")]
            UserNotAssignedToDealer = 4,

            [Display(Name = "Dealer is currently inactive, all users belonging to this dealer cannot login.")]
            DealerInactive = 5,

            [Display(Name = "User has not been assigned a licensed seat")]
            UserNotAssignedSeat = 6,

            [Display(Name = "Your current active users (who are assigned seats) exceeds your licensed seat amount, contact your BMS Administrator")]
            LicenseFailureSeatsExceeded = 7,

            [Display(Name = "Your current active Dealers\\Branches exceeds your licensed dealer amount, contact your BMS Administrator")]
            LicenseFailureDealersExceeded = 8,

            [Display(Name = "Access from this computer has not been registered, please rerun the server configuration to register your computer")]
            UserHardwareNotRegistered = 9,

            [Display(Name = "Access from this computer has not yet been authorised, please contact your BMS Administrator")]
            UserHardwareNotAuthorised = 10,

            [Display(Name = "Access from this computer is denied, please contact your database administrator")]
            UserHardwareDenied = 11,

            [Display(Name = "Username already logged in from another computer/session, please log out of that computer before logging in")]
            UserSessionCountExceeded = 12,

            [Display(Name = "User has invalid mobile number, unable to send auth token")]
            InvalidMobileNumberForAuthToken = 13
        }
    }
}
