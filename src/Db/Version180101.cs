/*
 * Queues the schema and data changes for database version 180101 on the DbLayer passed to
 * Initialise. Pre commands rename tables and columns, then drop indexes, columns and tables; post
 * commands alter a column, run SQL updates, move stored passwords to hashes and clear out dealer
 * groups with empty names. Each call passes the version 180101, an order number and a command
 * object, and the banner comments assign an order band to each kind of change. Later commands
 * refer to tables by their new names, so they rely on lower orders running first. Nothing runs
 * here; Initialise only fills Db's queues.
 */
using DevExpress.Xpo;
using Expand.Data.Objects;
using Expand.Security.Authentication;

namespace Expand.Data.Db
{
    /// <summary>
    /// An upgrade step that overrides Initialise from VersionUpgradeBase and keeps no fields of its
    /// own, so all of its effect goes through the DbLayer argument.
    /// </summary>
    public class Version180101 : VersionUpgradeBase
    {
        /// <summary>
        /// Queues commands without running any. To add a change, pick an order inside the right
        /// band so that it follows whatever it depends on. For example, a column rename on a table
        /// renamed in this version needs an order above 1, because the table only has its new name
        /// after the order 1 renames.
        /// </summary>
        public override void Initialise(DbLayer Db)
        {
            ///////////////////////////////
            ///
            /// PRE COMMAND ORDERS:
            ///     1-19: Renames
            ///     20-29: Drop Columns
            ///     30-39: Drop Tables
            ///
            /////////////////////////////////
            /// RENAMING UNPREPENDED OBJECTS
            ///////////////////////////////

            #region RENAME TABLES

            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblRefSupplier", "tblSupplier"));

            // All table renames share order 1, so none of them may depend on another. Each pair
            // maps an old name to a distinct new name, and no new name here appears as the old
            // name in another pair, so the renames cannot chain into each other.
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblClientDataTelstraBusinessUnit", "tblEntityTelstraBusinessUnit"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("EntityTBSPTLink", "tblEntityTBSPTLink"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblClientDataRDA", "tblEntityRemoteAccess"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("ClientNotes", "tblEntitySiteNote"));
            // Old names with spaces are passed bare. The raw SQL strings in the post commands
            // further down put brackets around names themselves.
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("Prospect Interest Level", "tblEntityInterestLevel"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("Interest Level", "tblInterestLevel"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblkAccountStatus", "tblEntityAccountStatus"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("Industry", "tblEntityIndustry"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblClientDataCompanyType", "tblEntityCompanyType"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("SectorTelstra", "tblEntitySectorTelstra"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("Sector", "tblEntitySector"));
            // tblClientData becomes tblEntity in the same batch as the tblClientData* satellite
            // tables above, which each get their own tblEntity* name.
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblClientData", "tblEntity"));

            // tblRef becomes tblPurchaseOrder, tblRefStatus becomes tblPurchaseOrderStatus further
            // down, and tblRefType, tblRefSupplierAccount and tblRef_bup are dropped at order 30
            // instead.
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblRef", "tblPurchaseOrder"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("PurchaseOrderPaymentType", "tblPurchaseOrderPaymentType"));

            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("Assets", "tblEntityAsset"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("Calls", "tblNote"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("Products", "tblProduct"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("Product Group", "tblProductGroup"));

            // The tblkCostCodes family becomes tblPart*. Its category table,
            // tblkCostCodesCategory, is renamed to tblPartCategory further down, also at order 1.
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblkCostCodes", "tblPart"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblkCostCodesBarcodes", "tblPartBarcode"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblkCostCodesCategoryLinks", "tblPartCategoryLinks"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblkCostCodesVendorItem", "tblPartVendorItem"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblkPriorityIDs", "tblJobCategory"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblkStatusIDs", "tblJobStatus"));


            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("ReportInfo", "tblReportInfo"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("ReportInfoUserRoles", "tblReportInfoUserRoles"));

            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("NoteNotification", "tblNoteNotification"));
            // LeadSources is kept under a Legacy name rather than dropped, while tblLead is
            // dropped at order 30.
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("LeadSources", "tblLeadSourceLegacy"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("JobStatusCategory", "tblJobStatusCategory"));

            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("Announcement", "tblAnnouncement"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("AnnouncementCategory", "tblAnnouncementCategory"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("AnnouncementRead", "tblAnnouncementRead"));

            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblRefStatus", "tblPurchaseOrderStatus"));

            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblServiceOrders", "tblJob"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblSLA", "tblJobSLA"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblServiceOrderItems", "tblJobItem"));

            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblSales", "tblSale"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblSalesType", "tblSaleCategory"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblSalesAdminFee", "tblSaleChannelFee"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblSalesDealType", "tblSaleDealSplit"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblSalesFee", "tblSaleFee"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblSalesFeeCatergoryParts", "tblSaleFeeCategoryParts"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblSalesFeeCategory", "tblSaleFeeCategory"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblSalesFinanceTypes", "tblSaleFinanceTypes"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblSalesStatus", "tblSaleStatus"));

            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblLocations", "tblDealer"));

            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblLocationType", "tblDealerCategory"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblLocationGroups", "tblDealerGroup"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblLocationGroupsLocations", "tblDealerGroupMembership"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblLocationManufacturer", "tblDealerManufacturer"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblLocationStatus", "tblDealerStatus"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblLocationVendor", "tblDealerVendor"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblMobPlan-Terms", "tblMobPlanTermLink"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("UserRole", "tblUserRole"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("UserRoleObjectAccess", "tblUserRoleObjectAccess"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("UserRolePermission", "tblUserRolePermission"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("UserSession", "tblUserSession"));

            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("UserHardware", "tblUserHardware"));

            // These join tables are named after both sides of a many-to-many link and get short
            // names here. Other join tables in the same naming style are dropped at order 29
            // instead of being renamed.
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblUsersSupervisors_tblUsersSupervises", "tblUserSupervisors"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblUsersAssociates_tblLocationsAssociatedDealers", "tblUserAssociatedDealer"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblUsersAssociates_tblLocationTypeAssociatedDealerCategories", "tblUserAssociatedDealerCategory"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblUsersUsers_tblUserNotificationGroupNotificationGroups", "tblUserNotificationGroupMembership"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblQuoteToolsQuoteTools_tblLocationManufacturerManufacturers", "tblQuoteToolDealerManufacturer"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblUsersVisibleToUsers_tblLocationsDealersVisible", "tblUserDealerVisible"));

            // tblUser is the name every later column rename, index drop, column drop and post
            // command on users addresses, so all of them depend on this order 1 rename.
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblUsers", "tblUser"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblUsersSkill", "tblUserSkill"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblUsersSkillCategory", "tblUserSkillCategory"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblUsersSkillEntry", "tblUserSkillEntry"));

            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblQuoteTools", "tblQuoteTool"));

            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblkCostCodesCategory", "tblPartCategory"));

            // The three task item tables renamed here are the ones whose LinkType is set to 0 by
            // the order 2 post commands.
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblProjectTask", "tblTaskItem"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblProjectTaskType", "tblTaskItemType"));
            Db.AddPreCommand(180101, 1, new DbRenameTableCommand("tblProjectTaskTemplate", "tblTaskItemTemplate"));

            #endregion RENAME TABLES

            #region RENAME FIELDS

            // Column renames use order 5 and address tables by their new names. Address only
            // exists on tblSupplier after the order 1 rename of tblRefSupplier, so these would
            // find no table if they ran before it.
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblSupplier", "Address", "AddressLine1"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblSupplier", "Address2", "AddressLine2"));
            
            // Key columns with spaced names such as "Sector ID" become plain ID on their own
            // table.
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblEntitySector", "Sector ID", "ID"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblEntityIndustry", "Industry ID", "ID"));

            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblEntityAsset", "Product ID", "Product"));

            // The call columns of tblNote map onto note and reminder columns. All thirteen targets
            // on this table are distinct, so no two renames here compete for one name.
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblNote", "Call ID", "ID"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblNote", "Caller ID", "NoteBy"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblNote", "RepID", "ReminderFor"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblNote", "ResponseDate", "ReminderDue"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblNote", "RespondedOn", "ReminderDoneOn"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblNote", "RespondedBy", "ReminderDoneBy"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblNote", "Responded", "ReminderDone"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblNote", "ResponseAction", "ReminderAction"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblNote", "CLID", "Client"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblNote", "Billing", "IsVisibleOnBillingReport"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblNote", "Print", "IsVisibleOnJobSheet"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblNote", "Web", "IsVisibleToVendor"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblNote", "ServiceID", "Job"));

            // "Product Group ID" becomes ProductGroup on tblProduct, where it refers to a group,
            // but becomes ID on tblProductGroup, where it is the key itself.
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblProduct", "Product Group ID", "ProductGroup"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblProduct", "Product ID", "ID"));

            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblProductGroup", "Product Group ID", "ID"));

            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblInterestLevel", "Interest Level ID", "ID"));

            // The same source column name, "Product Group ID", is renamed per table, so each
            // DbRenameColumnCommand names the table it applies to.
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblEntityInterestLevel", "Product Group ID", "ProductGroup"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblEntityInterestLevel", "Interest Level ID", "InterestLevel"));

            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblTransactions", "Contract INV#", "Reference"));

            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblPart", "CostCode_ID", "Code"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblPart", "CostCode_Desc", "CostCode_Desc"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblPart", "UnitRetailRecommendedPrice", "UnitRecommendedRetailPrice"));

            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblJobCategory", "PriorityDescription", "Title"));

            // In tblDealer, LID becomes ID and Location becomes Code. tblSale.LocationID and
            // tblUser.Location both become Dealer, which the channel manager update joins on.
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblDealer", "LID", "ID"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblDealer", "Location", "Code"));

            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblSale", "LocationID", "Dealer"));

            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblUser", "Admin", "IsSeatAssigned"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblUser", "Hour_Charge", "HourlyCharge"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblUser", "Hour_Cost", "HourlyCost"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblUser", "Location", "Dealer"));
            // Order 4 drops the existing DealerGroup column before the order 5 rename moves
            // LocationGroup into that name. Without the earlier drop the rename would collide;
            // with the drop at 20 it would remove the renamed column instead. The post commands at
            // orders 20 to 22 read this renamed DealerGroup.
            Db.AddPreCommand(180101, 4, new DbDropColumnCommand("tblUser", "DealerGroup"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblUser", "LocationGroup", "DealerGroup"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblUser", "Sales", "IsSalesPerson"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblUser", "Tech", "IsTechnician"));
            // UID becomes ID, so any raw SQL in this version that refers to users uses ID.
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblUser", "UID", "ID"));
            Db.AddPreCommand(180101, 5, new DbRenameColumnCommand("tblUser", "Settings", "SettingsData"));

            #endregion RENAME FIELDS

            /////////////////////////////////
            /// DROPPING INDEXES
            /////////////////////////////////

            #region DROP INDEXES

            Db.AddPreCommand(180101, 5, new DbDropTableKeyCommand("tblNote", "FK_Calls_Supplier"));

            // Indexes on the "Prospect ID" columns are dropped at order 5 so that the columns
            // themselves can go at order 20. The tblUsers_CheckCode and tblUsers_Vendor indexes
            // likewise go before the CheckCode and Vendor columns. Index names keep the old table
            // names because only the tables were renamed.
            Db.AddPreCommand(180101, 5, new DbDropTableIndexCommand("tblEntityInterestLevel", "Prospect Interest Level_Prospect ID"));
            Db.AddPreCommand(180101, 5, new DbDropTableIndexCommand("tblNote", "Calls_Prospect ID"));
            Db.AddPreCommand(180101, 5, new DbDropTableIndexCommand("tblEntityAsset", "Assets_Customer ID"));
            Db.AddPreCommand(180101, 5, new DbDropTableIndexCommand("tblUser", "tblUsers_CheckCode"));
            Db.AddPreCommand(180101, 5, new DbDropTableIndexCommand("tblUser", "tblUsers_Vendor"));

            #endregion DROP INDEXES

            /////////////////////////////////
            /// DROPPING COLUMNS
            /////////////////////////////////

            #region DROP COLUMNS
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblEntityAsset", "Prospect ID"));
            // Order 20 puts column drops after every rename and index drop, so the table names
            // here are the new ones. For example, "Prospect ID" is dropped from tblNote, not
            // Calls.
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblNote", "Prospect ID"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblEntityInterestLevel", "Prospect ID"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblPart", "CostCode_Type"));
            // The six SecurityLevel columns are removed individually. Each drop is its own
            // command, so one can be taken out without affecting the others.
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "SecurityLevel1"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "SecurityLevel2"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "SecurityLevel3"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "SecurityLevel4"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "SecurityLevel5"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "SecurityLevel6"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "CheckUpdate"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "LocationSalesGroup"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "LocationServiceGroup"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "Vendor"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "Client"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "WindowsUserName"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "JobPrinter"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "ReportPrinter"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "CheckCode"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "WebServiceAccess"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "MyDocumentsFolder"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "TBSImportFolder"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "IsOnline"));
            Db.AddPreCommand(180101, 20, new DbDropColumnCommand("tblUser", "DefaultContractFeePercent"));

            #endregion DROP COLUMNS

            /////////////////////////////////
            /// DROPPING TABLES
            /////////////////////////////////
            #region DROP TABLES

            // Old Tables
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("BigT"));
            // Most table drops share order 30, so no two of them may depend on each other's
            // sequence. Where sequence matters, the code uses 29 before this band and 31 to 35
            // after it.
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("AllAssays"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("AssaySummary"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblTransactionsTest"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("GeologyLogs"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblDevItem"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tempImport"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("webBMSnews"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblkAgreementPeriodIDs"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblkAgreementIDs"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblkClientType"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblkCostCodesParts_tblkCostCodesCategoryCategories"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblkCostCodesStore"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblkFaultIDs"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblkFinanceCompany"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblkLeave"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblkReportListings"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblkStates"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblkStatusIDsWeb"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblkTransactionTypes"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblFix"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblHelp"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblEquipmnt"));
            // "tblCredit Returns" and tblCredit are distinct names, so the space-containing table
            // and the plain one are dropped as two separate tables.
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblCredit Returns"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblCredit"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblEmail"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblCommSpend"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblCommService"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblCommProvider"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblClientEquipment"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblBranch"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("ISP"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblRefType"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblRefSupplierAccount"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblRef_bup"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblServiceOrderDiary"));
            // DB NOT USED
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblServerDriveMapping"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblSpecialRate"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblSuburbGeozoneOld"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblSuburbTelstraGeozonesOld"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblSuburbTelstraGeozones"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblSuburbTelstraGeozone"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblLocationVendorPartnership"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblLocationWorkflowNotification"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblQuotes"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblQuoteTemplates"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblQuoteTemplatesBookmarks"));
            // tblMiningAssayResult stays at order 30 and so goes before the mining chain that
            // starts at 31.
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblMiningAssayResult"));

            // MINING
            Db.AddPreCommand(180101, 31, new DbDropTableCommand("tblMiningAssay"));
            // The mining tables take one order each, from 31 up to 35, so they are dropped one
            // after another in the sequence written here, after every order 30 drop.
            Db.AddPreCommand(180101, 32, new DbDropTableCommand("tblMiningAssayMethod"));
            Db.AddPreCommand(180101, 33, new DbDropTableCommand("tblMiningAssayMineral"));
            
            // tblMiningSample at 34 and tblMiningProject at 35 close the mining chain. Order 35 is
            // shared with the DevItem lookup drops further down.
            Db.AddPreCommand(180101, 34, new DbDropTableCommand("tblMiningSample"));
            Db.AddPreCommand(180101, 35, new DbDropTableCommand("tblMiningProject"));

            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblMobEMEIchange"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblOverruns"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblSettingsDefaults"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblTechnicians"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblTeleAnswer"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblTeleClient"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblTeleQuestion"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblTimesheet"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblUserFeedback"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblVendors"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblWebJobType"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblWebNotes"));

            Db.AddPreCommand(180101, 30, new DbDropTableCommand("Territory"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("UserRoleMembership"));

            // These join tables use order 29 so they are dropped before any order 30 drop, ahead
            // of tables such as tblLocationWorkflowNotification and the user tables they link.
            Db.AddPreCommand(180101, 29, new DbDropTableCommand("UserNotificationGroupNotificationGroups_tblUsersUsers"));
            Db.AddPreCommand(180101, 29, new DbDropTableCommand("tblUsersViewableUsers_tblSalesTypeViewableSaleCategory"));
            Db.AddPreCommand(180101, 29, new DbDropTableCommand("tblUsersViewableUsers_tblSalesStatusViewableSaleStatus"));
            Db.AddPreCommand(180101, 29, new DbDropTableCommand("tblUsersUsers_tblLocationWorkflowNotificationWorkflowNotifications"));
            Db.AddPreCommand(180101, 29, new DbDropTableCommand("tblUsersUserRecipients_AnnouncementAnnouncements"));


            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblUtilityCacheLoadMessage"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblUsersRoles"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblUsersRolesType"));

            // These two announcement join tables stay at order 30, unlike the order 29 group
            // above.
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblUsersBeenNotified_AnnouncementAnnouncementsNotified"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblLocationsDealerRecipients_AnnouncementAnnouncements"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblLocationSetting"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblLocationSettingOptions"));

            // MESSAGE
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblMessages"));

            // LOAN
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblLoan"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblLoanType"));

            // AGREEMENT
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblAgreementPaymentPlan"));

            // ATTACHMENT
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblAttachmentDriveMapping"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblAttachmentLinkType"));

            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblLead"));

            // MOB
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblMobBonusCommissionLink"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblMobBonusCommission"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblMobCommissionsLink"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblMobContractCommission"));
            // tblMobPlanTermsLink, with an s, is dropped. It is not tblMobPlanTermLink, which the
            // order 1 rename of "tblMobPlan-Terms" creates and which survives.
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblMobPlanTermsLink"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblMobSimCardTypes"));

            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblPaymentsType"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblPayments"));

            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblQuoteToolsAccess"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblQuoteToolsType"));
            // tblSaleDealType is dropped, while the renamed tblSalesDealType now lives on as
            // tblSaleDealSplit, so the drop does not touch it.
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblSaleDealType"));
            
            //SALES
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblSalesCheckListTemplateSecurityRoles"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblSalesChecklistTemplate"));
            //SUPERVISORS
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblSupervisors"));

            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblTransactionsStatus"));

            // tblUserRoles, plural, is dropped here; tblUserRole, created by the order 1 rename of
            // UserRole, is a different name and is kept.
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblUserRoles"));

            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblUserSecurityAccessByChannel"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblUserSecurityAccess"));
            Db.AddPreCommand(180101, 30, new DbDropTableCommand("tblUserSecurity"));

            // The DevItem lookup tables and tblUserFeedbackType use order 35, after tblDevItem and
            // tblUserFeedback have gone at order 30.
            Db.AddPreCommand(180101, 35, new DbDropTableCommand("DevItemSection"));
            Db.AddPreCommand(180101, 35, new DbDropTableCommand("DevItemSeverity"));
            Db.AddPreCommand(180101, 35, new DbDropTableCommand("tblDevItemStatus"));
            Db.AddPreCommand(180101, 35, new DbDropTableCommand("tblDevItemCategory"));
            Db.AddPreCommand(180101, 35, new DbDropTableCommand("tblUserFeedbackType"));

            #endregion

            /////////////////////////////////
            /// POST COMMAND ORDERS:
            ///     1-19: Alter Columns
            ///     20-29: Execute
            ///
            /////////////////////////////////

            #region ALTER COLUMNS

            Db.AddPostCommand(180101, 1, new DbBasicUpgradeCommand(
                "ALTER TABLE [tblSupplier] ALTER COLUMN Email NVARCHAR(250)"));
            #endregion

            /////////////////////////////////
            /// POST COMMAND ORDERS:
            ///     1-19: Alter Columns
            ///     20-29: Execute
            ///
            /////////////////////////////////

            #region RESET TASK ITEM LINK TYPES

            Db.AddPostCommand(180101, 2, new DbBasicUpgradeCommand(
                "UPDATE tblTaskItemType SET LinkType = 0"));

            // LinkType is set to 0 on every row of the three task item tables, which they reach
            // under the names given by the order 1 pre renames. The statements have no WHERE
            // clause, so earlier values are lost.
            Db.AddPostCommand(180101, 2, new DbBasicUpgradeCommand(
                "UPDATE tblTaskItemTemplate SET LinkType = 0"));

            // Same reset as above for tblTaskItem, the former tblProjectTask.
            Db.AddPostCommand(180101, 2, new DbBasicUpgradeCommand(
                "UPDATE tblTaskItem SET LinkType = 0"));

            #endregion

            #region UPDATE BY CHANNEL MANAGER

            // Fills a missing channelManagerId from the sale's dealer. For example, a sale with
            // Dealer 7 and a null channelManagerId, where dealer 7 has AccountManager 12, ends
            // with 12. Because of the LEFT JOIN, a sale with no matching dealer is still updated
            // but gets null, so it stays null. Sales that already have a value are untouched.
            Db.AddPostCommand(180101, 1, new DbBasicUpgradeCommand(
                @"UPDATE tblSale SET channelManagerId = tblDealer.AccountManager
                FROM [tblSale] 
                LEFT JOIN [tblDealer] ON Dealer = tblDealer.ID 
                WHERE tblSale.channelManagerId is null"));

            #endregion

            #region GENERATE USER GUIDS WHERE NULL

            // Gives each user without a GUID a new one from NEWID(). Users that already have one
            // keep it. This runs at order 2 so that the hash migration at order 5 finds a GUID on
            // every user.
            Db.AddPostCommand(180101, 2, new DbBasicUpgradeCommand(
                "UPDATE tblUser SET [GUID] = NEWID() WHERE [GUID] is null"));
            
            #endregion

            #region MIGRATE USER HASHES

            // Moves plaintext passwords to hashes through an XPO unit of work rather than SQL,
            // because the hash is computed by AuthenticationModule.HashPassword in code.
            Db.AddPostCommand(180101, 5, new DbActionUpgradeCommand(uow =>
            {
                // Loads every User in the given unit of work. All changes stay pending in that
                // unit of work until the single commit below.
                foreach (var user in new XPCollection<User>(uow))
                {
                    // Users with a null or empty Password are skipped. Since migrated users end
                    // with Password null, running this step again leaves them alone.
                    if (string.IsNullOrEmpty(user.Password))
                        continue;

                    // The hash is built from the user's GUID and plaintext password. This is why
                    // the GUID fill at order 2 has to run first; a user with a null GUID would be
                    // hashed without one.
                    user.PasswordHash = AuthenticationModule.HashPassword(user.GUID, user.Password);
                    // Clearing the plaintext after hashing leaves PasswordHash as the only stored
                    // credential and also marks the user as done for any rerun.
                    user.Password = null;
                }

                // One commit after the loop, so an exception partway through the users leaves none
                // of them saved.
                uow.CommitChanges();
            }));

            #endregion

            #region Fix Empty Dealer Group Strings

            // First of three ordered steps, 20 to 22, that remove dealer groups with an empty
            // Name. Users pointing at such a group get DealerGroup set to null, so no user row
            // still refers to a group when it is deleted at order 22.
            Db.AddPostCommand(180101, 20, new DbBasicUpgradeCommand(
@"UPDATE tblUser SET [DealerGroup] = null FROM tblUser INNER JOIN tblDealerGroup ON tblUser.DealerGroup = tblDealerGroup.ID WHERE tblDealerGroup.Name = ''"
                ));

            // Removes memberships of empty-named groups before the groups themselves go. The WHERE
            // tests tblDealerGroup.Name, so rows without a matching group have a null Name there
            // and are not deleted, making this LEFT JOIN act as an inner join.
            Db.AddPostCommand(180101, 21, new DbBasicUpgradeCommand(
                @"DELETE tblDealerGroupMembership FROM tblDealerGroupMembership LEFT JOIN tblDealerGroup ON tblDealerGroupMembership.DealerGroup = tblDealerGroup.ID WHERE tblDealerGroup.Name = ''"));

            // Runs last of the three, after the user references and memberships for these groups
            // are gone. Groups whose Name is null are not matched by = '' and remain.
            Db.AddPostCommand(180101, 22, new DbBasicUpgradeCommand(
                @"DELETE FROM tblDealerGroup WHERE [Name] = ''"));

            #endregion
        }
    }
}
