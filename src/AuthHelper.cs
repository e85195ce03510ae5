/*
 * Checks logins, tracks one live session per username, and counts active users and dealers, all
 * through an XPO unit of work the caller supplies. AuthenticateUser goes through a fixed order:
 * hardware key, then password, then account, dealer and seat rules, then session throttling, and
 * finally a commit that is retried. A failed login writes an Audit record and raises the user's
 * failure counters before returning. DisconnectUser deletes one session, audits it and retries its
 * commit. ResetSession deletes without committing, so its change is only saved when the caller
 * commits the same unit of work.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Expand.Core.Licensing;
using Expand.Data.Objects;
using Expand.Extensions;
using Expand.Security.Authentication;
using Microsoft.VisualBasic;
using System;

namespace Expand.Data
{
    public class AuthHelper
    {
        public static DateTime LastLicenseCheck = DateTime.MinValue;

        /// <summary>
        /// Deletes only the first session found for the username, and returns Successful whether or
        /// not one existed. Nothing is committed here.
        /// </summary>
        public static AuthenticateUserResult ResetSession(UnitOfWork session, string Username)
        {
            UserSession existing = session.FindObject<UserSession>(UserSession.Fields.Username == Username);
            if (existing != null)
            {
                existing.Delete(true);
            }

            return new AuthenticateUserResult(AuthenticateUserResult.AuthenticateUserStatusEnum.Successful);
        }


        /// <summary>
        /// The session is matched on hardware key and session id together. When no session matches,
        /// the method returns Successful straight away.
        /// </summary>
        public static AuthenticateUserResult DisconnectUser(UnitOfWork session, int UserId, string UserHardwareId, int UserSessionId)
        {
            UserSession existing = session.FindObject<UserSession>(
                UserSession.Fields.HardwareKey == UserHardwareId & UserSession.Fields.SessionId == UserSessionId);
            if (existing != null)
            {
                int tryCount = 0;
                Exception ex = null;
                if (existing != null)
                {
                    // Runs up to four attempts, since the loop stops once tryCount passes 3. Each
                    // attempt builds a new Audit and then deletes and commits.
                    do
                    {
                        try
                        {
                            Audit audit = new Audit(session);
                            audit.AuditEvent = "Auth Disconnect";
                            audit.Value = "User disconnected";
                            // A failure while loading the user is swallowed, so the audit is still
                            // written, just without its link fields.
                            try
                            {
                                User user = session.GetObjectByKey<User>(existing.UserId);
                                if (user != null)
                                {
                                    audit.LinkID = user.ID.ToString();
                                    audit.LinkTable = typeof(User).Name;
                                    audit.LinkGuid = user.GUID;
                                }
                            }
                            catch (Exception)
                            {

                            }
                            existing.Delete(true);
                            session.CommitChanges();
                            // Cleared only once the commit has succeeded, so a failed commit is
                            // tried again and reported when the tries run out.
                            existing = null;
                            return new AuthenticateUserResult(AuthenticateUserResult.AuthenticateUserStatusEnum.Successful);
                        }
                        catch (Exception tex)
                        {
                            tryCount += 1;
                            ex = tex;
                        }
                    } while (!(existing == null | tryCount > 3));

                    // Reached only after four failed attempts. The last exception's message is
                    // passed back in the result.
                    if (tryCount > 3)
                    {
                        return new AuthenticateUserResult(AuthenticateUserResult.AuthenticateUserStatusEnum.AuthenticationFailed, null, ex.Message);
                    }
                    ex = null;
                }
            }

            return new AuthenticateUserResult(AuthenticateUserResult.AuthenticateUserStatusEnum.Successful);
        }
        public static AuthenticateUserResult AuthenticateUser(UnitOfWork Session, string Username, string Password)
        {
            return AuthenticateUser(Session, Username, Password, UserHardwareId: null, UserSessionId: -1);
        }
        public static AuthenticateUserResult AuthenticateUser(UnitOfWork Session, string Username, string Password, string UserHardwareId, int UserSessionId)
        {
            // The hardware checks run only when a hardware id is given; the two-argument overload
            // passes null and skips them.
            if (!string.IsNullOrEmpty(UserHardwareId))
            {
                UserHardware hardware = Session.FindObject<UserHardware>(UserHardware.Fields.HardwareKey == UserHardwareId);
                if (hardware == null)
                {
                    // An unregistered key is accepted only when it equals the key
                    // LicenseHelper.GetHardwareKey returns; any other unregistered key is refused.
                    if ((UserHardwareId ?? "") != (LicenseHelper.GetHardwareKey() ?? ""))
                    {
                        return new AuthenticateUserResult(AuthenticateUserResult.AuthenticateUserStatusEnum.UserHardwareNotRegistered);
                    }                   
                }
                else
                {
                    // NotAuthorised is tested first, so hardware that is both unauthorised and
                    // denied reports NotAuthorised.
                    if (!hardware.IsAuthorised)
                    {
                        return new AuthenticateUserResult(AuthenticateUserResult.AuthenticateUserStatusEnum.UserHardwareNotAuthorised);
                    }
                    if (hardware.IsAccessDenied)
                    {
                        return new AuthenticateUserResult(AuthenticateUserResult.AuthenticateUserStatusEnum.UserHardwareDenied);
                    }
                }
            }

            // Both sides are lowered, so "Bob" matches a stored "bob". A null Username throws
            // NullReferenceException at ToLower.
            User user = Session.FindObject<User>(new BinaryOperator(new FunctionOperator(FunctionOperatorType.Lower, User.Fields.Username), new OperandValue(Username.ToLower()), BinaryOperatorType.Equal));
            bool Authenticated = false;
            if (user != null)
            {
                Authenticated = AuthenticationModule.ValidateUserPassword(user, Password);
            }

            // An unknown username and a wrong password give the same result. The audit is written
            // in both cases, but counters and links only exist for a known user. This commit is
            // not retried.
            if (!Authenticated)
            {
                Audit audit = new Audit(Session);
                audit.AuditEvent = "Auth Failed";
                audit.Value = $"Attempted login from hardware {UserHardwareId} with Username {Username}";
                if (user != null)
                {
                    // The window start moves to now on every failure, while the count keeps
                    // growing.
                    user.FailedPasswordAttemptWindowStart = DateAndTime.Now;
                    user.FailedPasswordAttemptCount += 1;

                    audit.LinkGuid = user.GUID;
                    audit.LinkID = user.ID.ToString();
                    audit.LinkTable = typeof(User).Name;
                }

                Session.CommitChanges();

                return new AuthenticateUserResult(AuthenticateUserResult.AuthenticateUserStatusEnum.AuthenticationFailed);
            }
            else
            {
                // These checks come after the password check, so only a caller with the right
                // password learns why an account is refused. Super users skip the dealer and seat
                // checks.
                if (user.Inactive)
                {
                    return new AuthenticateUserResult(AuthenticateUserResult.AuthenticateUserStatusEnum.UserInactive);
                }
                if (!user.IsSuperUser)
                {
                    if (user.Dealer == null)
                    {
                        return new AuthenticateUserResult(AuthenticateUserResult.AuthenticateUserStatusEnum.UserNotAssignedToDealer);
                    }
                    else if (user.Dealer.Inactive && user.Dealer.Status?.IsPartialRegistration != true)
                    {
                        return new AuthenticateUserResult(AuthenticateUserResult.AuthenticateUserStatusEnum.DealerInactive);
                    }

                    if (user.AllowLogin == false)
                    {
                        return new AuthenticateUserResult(AuthenticateUserResult.AuthenticateUserStatusEnum.UserNotAssignedSeat);
                    }
                }

                // Throttling runs only for a session id of 0 or more; the two-argument overload
                // passes -1 and skips it. One non-disconnected UserSession per username is
                // allowed, identified by ConnectionKey, e.g. hardware "H1" and session 7 give
                // "H1|7".
                if (UserSessionId >= 0)
                {
                    // Session Throttling
                    UserSession session = Session.FindObject<UserSession>(UserSession.Fields.Username == user.Username & UserSession.Fields.IsDisconnected == false.ToOperandValue());
                    if (session == null)
                    {
                        session = InitNewSession(Session, UserHardwareId, UserSessionId.ToString(), user);
                        user.LastActivityDate = DateAndTime.Now;
                    }
                    else
                    {
                        // A different connection may take over only when the existing session has
                        // been idle for more than 5 minutes. The old session is then marked
                        // disconnected and a new one is created. Otherwise the login is refused
                        // with UserSessionCountExceeded.
                        if (session.ConnectionKey != UserHardwareId + "|" + UserSessionId)
                        {
                            if (DateAndTime.Now.Subtract(session.LastActivity).TotalMinutes > 5)
                            {
                                session.IsDisconnected = true;
                                session = InitNewSession(Session, UserHardwareId, UserSessionId.ToString(), user);
                            }
                            else
                            {
                                return new AuthenticateUserResult(AuthenticateUserResult.AuthenticateUserStatusEnum.UserSessionCountExceeded);
                            }
                        }
                        else
                        {
                            // A login from the same connection within 5 minutes of the last
                            // recorded activity leaves both timestamps unchanged.
                            if (DateAndTime.Now.Subtract(session.LastActivity).TotalMinutes > 5)
                            {
                                session.LastActivity = DateAndTime.Now;
                                user.LastActivityDate = DateAndTime.Now;
                            }
                        }
                    }
                }

                // Authentication success.
                int tryCount = 0;
                // The commit is tried up to three times, sleeping 100–399 ms between tries,
                // because Random.Next excludes its upper bound. If all three fail, the loop still
                // ends and the user result below is returned.
                bool succeeded = false;

                do
                {
                    try
                    {
                        Session.CommitChanges();
                        succeeded = true;
                    }
                    catch (Exception)
                    {
                        tryCount += 1;
                        System.Threading.Thread.Sleep(new Random().Next(100, 400));
                    }
                } while (!(succeeded | tryCount > 2));

                return new AuthenticateUserResult(user);
            }
        }

        /// <summary>
        /// Each count excludes inactive users. A single user can appear in several counts, for
        /// example as both a technician and a salesperson.
        /// </summary>
        public static UserUsageInfo GetUserUsage(UnitOfWork Session)
        {
            UserUsageInfo result = new UserUsageInfo();
            object userCount = Session.Evaluate<User>(new AggregateOperand(null, Aggregate.Count, null), User.Fields.AllowLogin == true.ToOperandValue() & !(User.Fields.Inactive == true.ToOperandValue()));
            object techCount = Session.Evaluate<User>(new AggregateOperand(null, Aggregate.Count, null), User.Fields.IsTechnician == true.ToOperandValue() & !(User.Fields.Inactive == true.ToOperandValue()));
            object salesCount = Session.Evaluate<User>(new AggregateOperand(null, Aggregate.Count, null), User.Fields.IsSalesPerson == true.ToOperandValue() & !(User.Fields.Inactive == true.ToOperandValue()));
            
            if (userCount != null)
            {
                // Only an int result is taken. A null or other-typed result leaves the count at
                // its default of 0.
                if (userCount is int)
                {
                    result.LoginUsers = (int)userCount;
                }
            }
            if (salesCount != null)
            {
                if (salesCount is int)
                {
                    result.SalesUsers = (int)salesCount;
                }
            }

            if (techCount != null)
            {
                if (techCount is int)
                {
                    result.TechUsers = (int)techCount;
                }
            }

            return result;
        }

        /// <summary>
        /// Counts dealers not flagged inactive. Returns 0 when the aggregate is null or is not an
        /// int.
        /// </summary>
        public static int GetDealerUsage(UnitOfWork Session)
        {
            object userCount = Session.Evaluate<Dealer>(new AggregateOperand(null, Aggregate.Count, null), !(Dealer.Fields.Inactive == true.ToOperandValue()));

            if (userCount != null)
            {
                if (userCount is int)
                {
                    return (int)userCount;
                }
            }

            return 0;
        }

        /// <summary>
        /// The new session lives in the unit of work and is saved by the caller's next commit. Its
        /// ConnectionKey uses the same "hardware|session" form that AuthenticateUser compares
        /// against. Returns null for a null user.
        /// </summary>
        private static UserSession InitNewSession(UnitOfWork Session, string UserHardwareId, string UserSessionId, User User)
        {
            if (User == null)
            {
                return null;
            }
            else
            {
                return new UserSession(Session)
                {
                    ConnectionKey = UserHardwareId + "|" + UserSessionId,
                    Username = User.Username,
                    LastActivity = DateAndTime.Now,
                };
            }
        }
    }    
}
