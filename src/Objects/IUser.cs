/*
 * Defines read-only access to a user account, covering contact and mailing details, rates,
 * security levels, login and lockout tracking, and the dealers, announcements, sale statuses and
 * categories linked to the user. Every member has only a getter, so code that works against this
 * interface cannot change an account through it.
 */
using System;
using DevExpress.Xpo;

namespace Expand.Data.Objects
{
    public interface IUser
    {
        /// <summary>
        /// The collection members are XPO XPCollections of persistent objects, so the related
        /// records are read through the object's session.
        /// </summary>
        XPCollection<Dealer> AssociatedDealers { get; }
        decimal DefaultContractFeePercent { get; }
        DateTime LastActivityDate { get; }
        DateTime LastLoginDate { get; }
        DateTime LastPasswordChangedDate { get; }
        bool IsOnline { get; }
        bool IsLockedOut { get; }
        DateTime LastLockOutDate { get; }
        DateTime FailedPasswordAttemptWindowStart { get; }
        int FailedPasswordAttemptCount { get; }
        XPCollection<DealerCategory> AssociatedDealerCategories { get; }
        XPCollection<Announcement> AnnouncementsNotified { get; }
        XPCollection<Announcement> Announcements { get; }
        XPCollection<Announcement> AnnouncementsRead { get; }
        XPCollection<UserNotificationGroup> NotificationGroups { get; }
        XPCollection<Dealer> DealersManaged { get; }
        XPCollection<SaleStatus> ViewableSaleStatus { get; }
        XPCollection<SaleCategory> ViewableSaleCategory { get; }

        string Position { get; }
        string Address1 { get; }
        string Address2 { get; }
        bool Admin { get; }
        int Client { get; }
        string EmailAddress { get; }
        string Fax { get; }
        string Fullname { get; }
        decimal Hour_Charge { get; }
        decimal Hour_Cost { get; }
        bool Inactive { get; }
        bool IsSuperUser { get; }
        string Initials { get; }
        string JobPrinter { get; }
        decimal KM_Cost { get; }
        /// <summary>
        /// Supervisors and Supervises both hold User objects, one collection for each direction of
        /// the relationship between users.
        /// </summary>
        XPCollection<User> Supervisors { get; }
        XPCollection<User> Supervises { get; }
        XPCollection<Dealer> DealersVisible { get; }
        DealerGroup DealerGroup { get; }
        DealerGroup DealerGroupSales { get; }
        DealerGroup DealerGroupJobs { get; }
        string MailingAddress1 { get; }
        string MailingAddress2 { get; }
        int MailingPostCode { get; }
        string MailingState { get; }
        string MailingSuburb { get; }
        string Mobile { get; }
        string MyDocumentsFolder { get; }
        string Password { get; }
        string Phone { get; }
        int PostCode { get; }
        string ReportPrinter { get; }
        bool IsSalesPerson { get; }
        /// <summary>
        /// SecurityLevel1 through SecurityLevel6 are separate integer members, each with its own
        /// getter.
        /// </summary>
        int SecurityLevel1 { get; }
        int SecurityLevel2 { get; }
        int SecurityLevel3 { get; }
        int SecurityLevel4 { get; }
        int SecurityLevel5 { get; }
        int SecurityLevel6 { get; }
        string State { get; }
        string Suburb { get; }
        string TBSImportFolder { get; }
        bool IsTechnician { get; }
        int ID { get; }
        string Username { get; }
        string Vendor { get; }
        bool Web { get; }
        bool WebServiceAccess { get; }
        string WindowsUserName { get; }
    }
}
