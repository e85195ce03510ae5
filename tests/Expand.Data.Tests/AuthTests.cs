/*
 * Exercises sign-in, disconnect, session reset and usage counting against a fresh TestDb in each
 * test. Each test seeds users, dealers, hardware rows or sessions in one unit of work and commits
 * them before calling the code under test, so those calls see only saved rows. Every result goes
 * through Check, which tests both the status and its message. Follow-up assertions open new
 * sessions to read back what the calls wrote: failed-attempt counts, audit rows and session rows.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;
using Expand.Core.Licensing;
using Expand.Data.Objects;
using Expand.Security.Authentication;
using Xunit;
using Status = Expand.Data.AuthenticateUserResult.AuthenticateUserStatusEnum;

namespace Expand.Data.Tests
{
    public class AuthTests
    {
        /// <summary>
        /// Every seeded user shares this password, so passing Pwd is always the right password and
        /// any other string is wrong.
        /// </summary>
        const string Pwd = "s3cret";

        static User AddUser(UnitOfWork uow, string name, Dealer dealer, bool allowLogin = true)
        {
            var user = new User(uow) { Username = name, Dealer = dealer, AllowLogin = allowLogin };
            // HashPassword takes this user's own GUID together with Pwd, so the stored hash
            // matches only this user signing in with Pwd.
            user.PasswordHash = AuthenticationModule.HashPassword(user.GUID, Pwd);
            return user;
        }

        static Dealer AddDealer(UnitOfWork uow, bool inactive = false, bool partial = false)
        {
            // Every dealer gets a status named "S"; partial sets IsPartialRegistration on it,
            // which the account-check test uses to let an inactive dealer's user still sign in.
            return new Dealer(uow) { Inactive = inactive, Status = new DealerStatus(uow) { Name = "S", IsPartialRegistration = partial } };
        }

        // The status, with the status's Display text as the message.
        static AuthenticateUserResult Check(Status expected, AuthenticateUserResult result)
        {
            Assert.Equal(expected, result.Result);
            // The expected message is read from the DisplayAttribute on the enum member, so
            // expected must be a named member carrying that attribute or this line throws instead
            // of failing the assertion.
            Assert.Equal(typeof(Status).GetField(expected.ToString()).GetCustomAttribute<DisplayAttribute>().Name, result.Message);
            return result;
        }

        [Fact]
        public void RightPasswordSignsInIgnoringCase()
        {
            using var t = new TestDb();
            int id;
            using (var uow = t.Db.GetSession())
            {
                var user = AddUser(uow, "Alice", AddDealer(uow));
                uow.CommitChanges();
                id = user.ID;
            }

            // The stored name is "Alice", so "aLICE" succeeding shows the lookup ignores case;
            // comparing IDs confirms the seeded user came back.
            var result = Check(Status.Successful, t.Db.AuthenticateUser("aLICE", Pwd));
            Assert.Equal(id, result.User.ID);
        }

        [Fact]
        public void WrongPasswordAndUnknownUserFailAndAreAudited()
        {
            using var t = new TestDb();
            int id;
            using (var uow = t.Db.GetSession())
            {
                var user = AddUser(uow, "alice", AddDealer(uow));
                uow.CommitChanges();
                id = user.ID;
            }

            Check(Status.AuthenticationFailed, t.Db.AuthenticateUser("alice", "wrong"));
            // One failure is a wrong password for a known user and the other is an unknown name,
            // and both give the same status.
            Check(Status.AuthenticationFailed, t.Db.AuthenticateUser("nobody", Pwd));

            using var check = t.Db.GetSession();
            // Only the known user's failure can raise a counter, so it reads 1 after the single
            // wrong password.
            Assert.Equal(1, check.GetObjectByKey<User>(id).FailedPasswordAttemptCount);
            // Ordering by ID puts alice's audit first because her failed attempt ran first.
            var audits = new XPCollection<Audit>(check).Where(a => a.AuditEvent == "Auth Failed").OrderBy(a => a.ID).ToList();
            Assert.Equal(2, audits.Count);
            Assert.EndsWith("with Username alice", audits[0].Value);
            Assert.Equal(id.ToString(), audits[0].LinkID);
            Assert.EndsWith("with Username nobody", audits[1].Value);
            // LinkID is set only when the name matched a user; the unknown name leaves it null.
            Assert.Null(audits[1].LinkID);
        }

        [Fact]
        public void AccountChecksFollowTheRightPassword()
        {
            using var t = new TestDb();
            using (var uow = t.Db.GetSession())
            {
                // Each user below fails exactly one account check, and all of them sign in with
                // the right password, so the status shows which check ran.
                AddUser(uow, "inactive", AddDealer(uow)).Inactive = true;
                AddUser(uow, "nodealer", null);
                AddUser(uow, "closed", AddDealer(uow, inactive: true));
                AddUser(uow, "partial", AddDealer(uow, inactive: true, partial: true));
                AddUser(uow, "nostatus", new Dealer(uow) { Inactive = true });
                AddUser(uow, "noseat", AddDealer(uow), allowLogin: false);
                AddUser(uow, "super", null, allowLogin: false).IsSuperUser = true;
                uow.CommitChanges();
            }

            Check(Status.UserInactive, t.Db.AuthenticateUser("inactive", Pwd));
            Check(Status.UserNotAssignedToDealer, t.Db.AuthenticateUser("nodealer", Pwd));
            Check(Status.DealerInactive, t.Db.AuthenticateUser("closed", Pwd));
            // An inactive dealer whose status is a partial registration still lets its user sign
            // in.
            Check(Status.Successful, t.Db.AuthenticateUser("partial", Pwd));
            // A dealer with no status at all is reported inactive, like the closed one.
            Check(Status.DealerInactive, t.Db.AuthenticateUser("nostatus", Pwd));
            Check(Status.UserNotAssignedSeat, t.Db.AuthenticateUser("noseat", Pwd));
            // A super user signs in with no dealer and with AllowLogin off, so both of those
            // checks are skipped for it.
            Check(Status.Successful, t.Db.AuthenticateUser("super", Pwd));
        }

        [Fact]
        public void HardwareMustBeRegisteredAuthorisedAndNotDenied()
        {
            using var t = new TestDb();
            using (var uow = t.Db.GetSession())
            {
                AddUser(uow, "alice", AddDealer(uow));
                // The hardware rows have no link to alice, so the key alone decides the outcome.
                new UserHardware(uow) { HardwareKey = "HW-OK", IsAuthorised = true };
                new UserHardware(uow) { HardwareKey = "HW-NEW" };
                new UserHardware(uow) { HardwareKey = "HW-DENIED", IsAuthorised = true, IsAccessDenied = true };
                uow.CommitChanges();
            }

            Check(Status.UserHardwareNotRegistered, t.Db.AuthenticateUser("alice", Pwd, "HW-UNKNOWN", -1));
            // The running machine's own key succeeds even though no hardware row was seeded for
            // it.
            Check(Status.Successful, t.Db.AuthenticateUser("alice", Pwd, LicenseHelper.GetHardwareKey(), -1));
            Check(Status.Successful, t.Db.AuthenticateUser("alice", Pwd, "HW-OK", -1));
            Check(Status.UserHardwareNotAuthorised, t.Db.AuthenticateUser("alice", Pwd, "HW-NEW", -1));
            Check(Status.UserHardwareDenied, t.Db.AuthenticateUser("alice", Pwd, "HW-DENIED", -1));
        }

        [Fact]
        public void OneLiveSessionPerUserUntilFiveIdleMinutes()
        {
            using var t = new TestDb();
            using (var uow = t.Db.GetSession())
            {
                AddUser(uow, "alice", AddDealer(uow));
                new UserHardware(uow) { HardwareKey = "HW1", IsAuthorised = true };
                new UserHardware(uow) { HardwareKey = "HW2", IsAuthorised = true };
                uow.CommitChanges();
            }

            Check(Status.Successful, t.Db.AuthenticateUser("alice", Pwd, "HW1", 1));
            using (var uow = t.Db.GetSession())
            {
                var first = Assert.Single(new XPCollection<UserSession>(uow));
                // ConnectionKey joins the hardware key and the last argument with a bar, so "HW1"
                // and 1 give "HW1|1".
                Assert.Equal(("HW1|1", "alice", false), (first.ConnectionKey, first.Username, first.IsDisconnected));
            }
            // Signing in again on the same connection key reuses the live session, while a second
            // key is refused below.
            Check(Status.Successful, t.Db.AuthenticateUser("alice", Pwd, "HW1", 1));
            Check(Status.UserSessionCountExceeded, t.Db.AuthenticateUser("alice", Pwd, "HW2", 2));

            using (var uow = t.Db.GetSession())
            {
                // Backdating the only session by six minutes puts it past the five idle minutes
                // the test name gives, so the next sign-in may take the seat.
                Assert.Single(new XPCollection<UserSession>(uow)).LastActivity = DateTime.Now.AddMinutes(-6);
                uow.CommitChanges();
            }
            Check(Status.Successful, t.Db.AuthenticateUser("alice", Pwd, "HW2", 2));
            using (var uow = t.Db.GetSession())
            {
                var sessions = new XPCollection<UserSession>(uow).OrderBy(s => s.ID).ToList();
                Assert.Equal(2, sessions.Count);
                // The idle session stays in the table marked disconnected, and a new row holds
                // HW2|2.
                Assert.True(sessions[0].IsDisconnected);
                Assert.Equal(("HW2|2", false), (sessions[1].ConnectionKey, sessions[1].IsDisconnected));
            }
        }

        [Fact]
        public void DisconnectAndResetDeleteTheSession()
        {
            using var t = new TestDb();
            User alice;
            using (var uow = t.Db.GetSession())
            {
                alice = AddUser(uow, "alice", AddDealer(uow));
                // bob's session is seeded so the test can show that disconnecting alice removes
                // only her own row.
                new UserSession(uow) { Username = "bob", ConnectionKey = "HW2|4", LastActivity = DateTime.Now };
                uow.CommitChanges();
            }
            string hardware = LicenseHelper.GetHardwareKey();
            Check(Status.Successful, t.Db.AuthenticateUser("alice", Pwd, hardware, 3));

            Check(Status.Successful, t.Db.DisconnectUser(alice.ID.ToString(), hardware, 3));
            // A second disconnect with no session left still reports success.
            Check(Status.Successful, t.Db.DisconnectUser(alice.ID.ToString(), hardware, 3));
            using (var uow = t.Db.GetSession())
            {
                Assert.Equal("bob", Assert.Single(new XPCollection<UserSession>(uow)).Username);
                // Only one disconnect audit exists after two calls, so the call that found no
                // session wrote none.
                var audit = Assert.Single(new XPCollection<Audit>(uow), a => a.AuditEvent == "Auth Disconnect");
                Assert.Equal((alice.ID.ToString(), "User", alice.GUID), (audit.LinkID, audit.LinkTable, audit.LinkGuid));
            }

            using (var uow = t.Db.GetSession())
            {
                Check(Status.Successful, AuthHelper.ResetSession(uow, "bob"));
                using (var other = t.Db.GetSession())
                    Assert.Single(new XPCollection<UserSession>(other));
                uow.CommitChanges();
            }
            using (var uow = t.Db.GetSession())
                Assert.Empty(new XPCollection<UserSession>(uow));
        }

        [Fact]
        public void UsageCountsActiveSeatsTechniciansSalesPeopleAndDealers()
        {
            using var t = new TestDb();
            using (var uow = t.Db.GetSession())
            {
                // Trace: active users with a seat are a and b, which gives 2; c is inactive and d
                // has AllowLogin off.
                var a = AddUser(uow, "a", null);
                a.IsTechnician = a.IsSalesPerson = true;
                AddUser(uow, "b", null).IsSalesPerson = true;
                var c = AddUser(uow, "c", null);
                c.Inactive = c.IsTechnician = c.IsSalesPerson = true;
                AddUser(uow, "d", null, allowLogin: false).IsSalesPerson = true;
                AddDealer(uow);
                AddDealer(uow);
                AddDealer(uow, inactive: true);
                uow.CommitChanges();
            }

            using (var uow = t.Db.GetSession())
            {
                var usage = AuthHelper.GetUserUsage(uow);
                // Technicians count only a, since c is inactive, which gives 1; sales people are
                // a, b and d, which gives 3, so a missing seat doesn't exclude a salesperson but
                // being inactive does.
                Assert.Equal((2, 1, 3), (usage.LoginUsers, usage.TechUsers, usage.SalesUsers));
            }
            // Two of the three seeded dealers are active, so the count is 2.
            Assert.Equal(2, t.Db.GetDealerUsage());
        }
    }
}
