/*
 * Registers the database steps for version 110300 with DbLayer: pre-commands in steps 1 to 8 and
 * post-commands in steps 1 and 2. The pre-commands prepare cost-code and vendor references to move
 * from code columns to integer IDs. They drop foreign keys, indexes and primary keys, rename XPO
 * type names and old columns, resize postcode columns, and null or delete orphaned references. The
 * post-commands fill the ID columns by joining on the renamed code columns, then drop several of
 * those code columns. A command's optional lambda receives the exception from a failed statement
 * and returns a bool.
 */
namespace Expand.Data.Db
{
    using System;
    using System.Linq;

    public class Version110300 : VersionUpgradeBase
    {
        public override void Initialise(DbLayer Db)
        {
            // drop foreign keys
            Db.AddPreCommand(110300, 1, new DbBasicUpgradeCommand("ALTER TABLE tblTransactions DROP CONSTRAINT FK_tblTransactions_Vendor", ex => true));
            // These handlers return true for any exception, unlike the index drops below. Dropping
            // foreign keys in step 1 comes before the primary keys go in step 4, because SQL
            // Server refuses to drop a primary key that a foreign key still references.
            Db.AddPreCommand(110300, 1, new DbBasicUpgradeCommand("ALTER TABLE tblkCostCodesCategoryLinks DROP CONSTRAINT FK_tblkCostCodesCategoryLinks_Parts", ex => true));
            Db.AddPreCommand(110300, 1, new DbBasicUpgradeCommand("ALTER TABLE tblMobPhonesAvailableLink DROP CONSTRAINT FK_tblMobPhonesAvailableLink_CostCode_ID", ex => true));
            Db.AddPreCommand(110300, 1, new DbBasicUpgradeCommand("ALTER TABLE tblkCostCodesBarcodes DROP CONSTRAINT FK_tblkCostCodesBarcodes_Part", ex => true));
            Db.AddPreCommand(110300, 1, new DbBasicUpgradeCommand("ALTER TABLE tblkCostCodes DROP CONSTRAINT FK_tblkCostCodes_SupercededBy", ex => true));
            Db.AddPreCommand(110300, 1, new DbBasicUpgradeCommand("ALTER TABLE tblMobPhoneSerial DROP CONSTRAINT FK_tblMobPhoneSerial_Part", ex => true));
            Db.AddPreCommand(110300, 1, new DbBasicUpgradeCommand("ALTER TABLE tblSalesType DROP CONSTRAINT FK_tblSalesType_SaleJobVendor", ex => true));

            // fix non-standard indexes
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX iPart_tblMobPhoneSerial ON tblMobPhoneSerial", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));
            // These handlers return true only when the exception message contains
            // DbLayer.STR_NoSuchIndex, so an index that is already absent is the one failure they
            // pass.
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX iParts_tblkCostCodesCategoryLinks ON tblkCostCodesCategoryLinks", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX iSupercededBy_tblkCostCodes ON tblkCostCodes", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX iPart_tblkCostCodesBarcodes ON tblkCostCodesBarcodes", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX iSaleJobVendor_tblSalesType ON tblSalesType", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));
            // Removing these postcode indexes in step 2 puts them out of the way before step 6
            // alters the same postcode columns.
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX tblUsers_PostCode ON tblUsers", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX iPostCode_tblUsers ON tblUsers", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX tblUsers_MailingPostCode ON tblUsers", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX iMailingPostCode_tblUsers ON tblUsers", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX tblClientData_PostCode ON tblClientData", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX iPostCode_tblClientData ON tblClientData", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX tblClientData_Billing_PostCode ON tblClientData", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX iBilling_PostCode_tblClientData ON tblClientData", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX tblSuburb_PostCode ON tblSuburb", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX iPostCode_tblSuburb ON tblSuburb", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));
            Db.AddPreCommand(110300, 2, new DbBasicUpgradeCommand("DROP INDEX tblkCostCodes_SeqNum ON tblkCostCodes", ex => ex.Message.Contains(DbLayer.STR_NoSuchIndex)));


            // fix object types
            Db.AddPreCommand(110300, 3, new DbBasicUpgradeCommand("UPDATE XPObjectType SET TypeName = 'Expand.Data.Objects.Entity' WHERE TypeName = 'Expand.Data.Objects.Client'"));
            // Together with the update above, these rewrite the class names stored in XPO's
            // XPObjectType table from the Client types to the Entity types, so rows persisted
            // under the old names map to the renamed classes.
            Db.AddPreCommand(110300, 3, new DbBasicUpgradeCommand("UPDATE XPObjectType SET TypeName = 'Expand.Data.Objects.EntityAccountStatus' WHERE TypeName = 'Expand.Data.Objects.ClientAccountStatus'"));
            Db.AddPreCommand(110300, 3, new DbBasicUpgradeCommand("UPDATE XPObjectType SET TypeName = 'Expand.Data.Objects.EntityInterestLevel' WHERE TypeName = 'Expand.Data.Objects.ClientInterestLevel'"));
            Db.AddPreCommand(110300, 3, new DbBasicUpgradeCommand("UPDATE XPObjectType SET TypeName = 'Expand.Data.Objects.EntityRemoteAccess' WHERE TypeName = 'Expand.Data.Objects.ClientRemoteAccess'"));
            Db.AddPreCommand(110300, 3, new DbBasicUpgradeCommand("UPDATE XPObjectType SET TypeName = 'Expand.Data.Objects.EntitySiteNote' WHERE TypeName = 'Expand.Data.Objects.ClientSiteNote'"));

            // drop primary
            Db.AddPreCommand(110300, 4, new DbBasicUpgradeCommand("ALTER TABLE tblkCostCodes DROP CONSTRAINT tblkCostCodes_PrimaryKey", ex => true));
            // Each primary key is dropped under two possible names. The handler returns true for
            // any exception, so the drop of whichever name does not exist fails without being
            // reported.
            Db.AddPreCommand(110300, 4, new DbBasicUpgradeCommand("ALTER TABLE tblkCostCodes DROP CONSTRAINT tblkCostCodes_PK_tblkCostCodes", ex => true));
            Db.AddPreCommand(110300, 4, new DbBasicUpgradeCommand("ALTER TABLE tblVendor DROP CONSTRAINT tblVendor_PrimaryKey", ex => true));
            Db.AddPreCommand(110300, 4, new DbBasicUpgradeCommand("ALTER TABLE tblVendor DROP CONSTRAINT tblVendor_PK_tblVendor", ex => true));


            // rename old vendor/costcode columns
            Db.AddPreCommand(110300, 5, new DbBasicUpgradeCommand("EXEC sp_rename 'dbo.tblSalesType.SaleJobVendor', 'SaleJobVendorCode', 'COLUMN';", ex => true));
            // After this rename, tblkCostCodes' sequence column is called ID, the name later
            // passed to DbDuplicateIndexCommand and joined on by the post-commands.
            Db.AddPreCommand(110300, 5, new DbBasicUpgradeCommand("EXEC sp_rename 'dbo.tblkCostCodes.SeqNum', 'ID', 'COLUMN';", ex => true));
            // Renaming the old code columns frees their original names. SupercededBy, Part and
            // SaleJobVendor reappear in post step 1 as columns that receive tblkCostCodes or
            // tblVendor IDs, joined through these renamed code columns.
            Db.AddPreCommand(110300, 5, new DbBasicUpgradeCommand("EXEC sp_rename 'dbo.tblkCostCodes.SupercededBy', 'SupercededByCostCode', 'COLUMN';", ex => true));
            Db.AddPreCommand(110300, 5, new DbBasicUpgradeCommand("EXEC sp_rename 'dbo.tblkCostCodesBarcodes.Part', 'CostCode', 'COLUMN';", ex => true));
            Db.AddPreCommand(110300, 5, new DbBasicUpgradeCommand("EXEC sp_rename 'dbo.tblMobPhoneSerial.Part', 'CostCode', 'COLUMN';", ex => true));
            Db.AddPreCommand(110300, 5, new DbBasicUpgradeCommand("EXEC sp_rename 'dbo.tblkCostCodesCategoryLinks.Parts', 'CostCode', 'COLUMN';", ex => true));

            // fiddle column sizes
            Db.AddPreCommand(110300, 6, new DbBasicUpgradeCommand("ALTER TABLE tblUsers ALTER COLUMN MailingPostCode NVARCHAR(10) NULL"));
            // These alters run in step 6, after step 2 has removed the postcode indexes. Each
            // column ends up as a nullable NVARCHAR(10).
            Db.AddPreCommand(110300, 6, new DbBasicUpgradeCommand("ALTER TABLE tblUsers ALTER COLUMN PostCode NVARCHAR(10) NULL"));
            Db.AddPreCommand(110300, 6, new DbBasicUpgradeCommand("ALTER TABLE tblClientData ALTER COLUMN PostCode NVARCHAR(10) NULL"));
            Db.AddPreCommand(110300, 6, new DbBasicUpgradeCommand("ALTER TABLE tblClientData ALTER COLUMN Billing_PostCode NVARCHAR(10) NULL"));
            Db.AddPreCommand(110300, 6, new DbBasicUpgradeCommand("ALTER TABLE tblSuburb ALTER COLUMN PostCode NVARCHAR(10) NULL"));

            // add xpo columns
            Db.AddPreCommand(110300, 6, new DbBasicUpgradeCommand("ALTER TABLE tblkCostCodesCategoryLinks ADD Parts int NULL"));
            // The Parts column added above replaces the one step 5 renamed to CostCode, and step 7
            // fills it through a join on CostCode. Vendor is dropped here in step 6 and re-added
            // as an empty nullable int in step 7, then post step 1 fills it with tblVendor IDs
            // matched on VendorID.
            Db.AddPreCommand(110300, 6, new DbBasicUpgradeCommand("ALTER TABLE tblAgreement DROP COLUMN Vendor"));
            Db.AddPreCommand(110300, 7, new DbBasicUpgradeCommand("ALTER TABLE tblAgreement ADD Vendor int NULL"));

            // Do the update queries
            Db.AddPreCommand(110300, 7, new DbBasicUpgradeCommand("UPDATE cat SET cat.Parts = part.ID FROM tblkCostCodesCategoryLinks cat INNER JOIN tblkCostCodes part ON cat.CostCode = part.CostCode_ID"));
            // Each statement here nulls a reference whose target row is gone. For example, a
            // contract whose PhoneSNID matches no tblMobPhoneSerial ID gets a null PhoneSNID.
            // VendorID is cleaned before post step 1 joins on it.
            Db.AddPreCommand(110300, 7, new DbBasicUpgradeCommand("UPDATE tblMobContract SET PhoneSNID = null WHERE PhoneSNID NOT IN (SELECT ID FROM tblMobPhoneSerial)"));
            Db.AddPreCommand(110300, 7, new DbBasicUpgradeCommand("UPDATE tblAgreement SET VendorID = null WHERE VendorID NOT IN (SELECT TypeID FROM tblVendor)"));
            Db.AddPreCommand(110300, 7, new DbBasicUpgradeCommand("UPDATE tblAgreementPayment SET AgreementID = Null WHERE AgreementID NOT IN (SELECT AID FROM tblAgreement)"));
            Db.AddPreCommand(110300, 7, new DbBasicUpgradeCommand("UPDATE tblAgreementPayment SET Sale = Null WHERE Sale NOT IN (SELECT SID FROM tblSales)"));
            Db.AddPreCommand(110300, 7, new DbBasicUpgradeCommand("UPDATE tblTransactions SET TechUserId = Null WHERE TechUserId NOT IN (SELECT UID FROM tblUsers)"));
            Db.AddPreCommand(110300, 7, new DbBasicUpgradeCommand("UPDATE tblTransactions SET MobileContractPhone = Null WHERE MobileContractPhone NOT IN (SELECT ID FROM tblMobContract)"));

            // drop dups
            Db.AddPreCommand(110300, 8, new DbBasicUpgradeCommand("DELETE FROM tblkCostCodesCategoryLinks WHERE Parts is Null"));
            // This runs after step 5, so "ID" here names the column renamed from SeqNum.
            Db.AddPreCommand(110300, 8, new DbDuplicateIndexCommand("tblkCostCodes", "ID", "CostCode_ID"));

            // Barcodes with no cost code are deleted first; with a null CostCode the inner join
            // below could never give them a Part.
            Db.AddPostCommand(110300, 1, new DbBasicUpgradeCommand("DELETE tblkCostCodesBarcodes WHERE CostCode is null"));
            // Only transactions that have a cost code and CostCode_Type 'M' get a Part; all other
            // rows are left unchanged.
            Db.AddPostCommand(110300, 1, new DbBasicUpgradeCommand("UPDATE t SET t.Part = c.ID FROM tblTransactions t INNER JOIN tblkCostCodes c ON t.CostCode_ID = c.CostCode_ID WHERE not t.CostCode_ID is null AND t.CostCode_Type = 'M'"));
            // Example: if row A's SupercededByCostCode equals row B's CostCode_ID, A.SupercededBy
            // becomes B.ID. Rows with no match keep their current value.
            Db.AddPostCommand(110300, 1, new DbBasicUpgradeCommand("UPDATE c1 SET c1.SupercededBy = c2.ID FROM tblkCostCodes c1 INNER JOIN tblkCostCodes c2 ON c1.SupercededByCostCode = c2.CostCode_ID WHERE not c1.SupercededByCostCode is null"));
            Db.AddPostCommand(110300, 1, new DbBasicUpgradeCommand("UPDATE cb SET cb.Part = c.ID FROM tblkCostCodesBarcodes cb INNER JOIN tblkCostCodes c ON cb.CostCode = c.CostCode_ID WHERE not cb.CostCode is null"));
            // Sale types and agreements are matched on vendor TypeID, the same key VendorID was
            // checked against in step 7.
            Db.AddPostCommand(110300, 1, new DbBasicUpgradeCommand("UPDATE st SET st.SaleJobVendor = v.ID FROM tblSalesType st INNER JOIN tblVendor v ON st.SaleJobVendorCode = v.TypeID"));
            Db.AddPostCommand(110300, 1, new DbBasicUpgradeCommand("UPDATE a SET a.Vendor = v.ID FROM tblAgreement a INNER JOIN tblVendor v ON a.VendorID = v.TypeID"));
            Db.AddPostCommand(110300, 1, new DbBasicUpgradeCommand("UPDATE p SET p.Phone = c.ID FROM tblMobPhonesAvailableLink p INNER JOIN tblkCostCodes c ON p.CostCode_ID = c.CostCode_ID"));
            // This repeats the category link mapping from pre step 7, with a handler that returns
            // true for any exception.
            Db.AddPostCommand(110300, 1, new DbBasicUpgradeCommand("UPDATE cat SET cat.Parts = c.ID FROM tblkCostCodesCategoryLinks cat INNER JOIN tblkCostCodes c ON cat.CostCode = c.CostCode_ID", ex => true));
            // Because this is a LEFT JOIN, a serial whose SeqNum matches no cost code ID gets a
            // null Part. The attached statement then clears any Part equal to 0.
            Db.AddPostCommand(110300, 1, new DbBasicUpgradeCommand("UPDATE ms SET ms.Part = c.ID FROM tblMobPhoneSerial ms LEFT JOIN tblkCostCodes c ON ms.SeqNum = c.ID")
                .Attach(new DbBasicUpgradeCommand("UPDATE tblMobPhoneSerial SET Part = null WHERE Part=0")));
            // This is also a LEFT JOIN, so a contract whose Phone_CostCode_ID matches no cost code
            // gets a null PhoneMaterial.
            Db.AddPostCommand(110300, 1, new DbBasicUpgradeCommand("UPDATE m SET m.PhoneMaterial = c.ID FROM tblMobContract m LEFT JOIN tblkCostCodes c ON m.Phone_CostCode_ID = c.CostCode_ID", ex => true));


            // These drops are in step 2, after step 1 has read the code columns for its joins;
            // each handler returns true for any exception.
            Db.AddPostCommand(110300, 2, new DbBasicUpgradeCommand("ALTER TABLE tblSalesType DROP COLUMN SaleJobVendorCode", ex => true));
            Db.AddPostCommand(110300, 2, new DbBasicUpgradeCommand("ALTER TABLE tblkCostCodes DROP COLUMN SupercededByCostCode", ex => true));
            Db.AddPostCommand(110300, 2, new DbBasicUpgradeCommand("ALTER TABLE tblkCostCodesBarcodes DROP COLUMN CostCode", ex => true));
            Db.AddPostCommand(110300, 2, new DbBasicUpgradeCommand("ALTER TABLE tblMobPhoneSerial DROP COLUMN CostCode", ex => true));
        }
    }
}
