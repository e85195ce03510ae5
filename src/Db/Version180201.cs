/*
 * Registers the database upgrade steps for version 180201 and a few later versions (180203,
 * 180208, 180218) on the DbLayer. Each step is keyed by a version number and an order value, and
 * is added as either a pre-command or a post-command. The pre-commands rename, drop and retype
 * columns of the sale, dealer, entity, transaction and supplier tables. The post-commands run SQL
 * that copies and relinks data, or run C# code against a UnitOfWork.
 * UpgradeTBSPTMaterialToVendorServices is the largest code step: it turns matching material lines
 * into vendor services in batches.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using System;
using System.Linq;
using Microsoft.VisualBasic;
using Expand.Data.Objects;
using DevExpress.Xpo.DB;
using Expand.Extensions;

namespace Expand.Data.Db
{
    public class Version180201 : VersionUpgradeBase
    {
        public override void Initialise(DbLayer Db)
        {
            // These renames all share version 180201 and order 2000. The first column name is the
            // old one and the second is the new one. Every later SQL step in this method uses the
            // new names, for example TradingName, CIDNOld and tblSale.ID.
            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblSale", "TypeID", "Category"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblSale", "CLID", "Client"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblSale", "BillingID", "ClientToBill"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblSale", "channelManagerId", "DealerManager"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblSale", "DealTypeID", "DealSplit"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblSale", "FinanceTypeID", "Finance"));

            // After this rename the sale key column is ID. The dealer-assignment steps at 1003 and
            // 1004 join and select on tblSale.ID.
            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblSale", "SID", "ID"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblSale", "ServiceID", "InstallJob"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblSale", "ProbDesc", "InstallJobDescription"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblSale", "LeadSourceLocked", "IsLeadSourceLocked"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblSale", "marketingManagerId", "MarketingManager"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblSale", "ClientReference", "PONReference"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblSale", "ProductID", "Product"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblDealer", "TypeID", "Category"));

            // Company becomes TradingName. The post-command at 1002 reads this new name to fill
            // DisplayName.
            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Company", "TradingName"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "CompanyLegal", "LegalName"));

            // The entity key column is likewise renamed to ID.
            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "CLID", "ID"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "CurrentRepID", "AccountManager"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "ClientNotes", "AlertNote"));

            // CIDNReference is dropped before CIDN is moved aside as CIDNOld. Its value is then
            // copied back into CIDN by the post-command at order 1000 further down.
            Db.AddPreCommand(180201, 2000, new DbDropColumnCommand("tblEntity", "CIDNReference"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "CIDN", "CIDNOld"));

            // The flat contact columns are renamed into three numbered groups. An unsuffixed name
            // maps to Contact1, suffix 2 to Contact2 and suffix 3 to Contact3; for example, Email2
            // becomes Contact2Email.
            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Mobile", "Contact1AltPhone"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Salutation", "Contact1DisplayName"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Email", "Contact1Email"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Fax", "Contact1Fax"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "FaxNoSPAM", "Contact1FaxNoSPAM"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "EmailNoSPAM", "Contact1EmailNoSPAM"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "FirstName", "Contact1FirstName"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Surname", "Contact1LastName"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Phone", "Contact1Phone"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Position", "Contact1Position"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Mobile2", "Contact2AltPhone"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Salutation2", "Contact2DisplayName"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Email2", "Contact2Email"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Fax2", "Contact2Fax"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Fax2NoSPAM", "Contact2FaxNoSPAM"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Email2NoSPAM", "Contact2EmailNoSPAM"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "FirstName2", "Contact2FirstName"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Surname2", "Contact2LastName"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Phone2", "Contact2Phone"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Position2", "Contact2Position"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Mobile3", "Contact3AltPhone"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Salutation3", "Contact3DisplayName"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Email3", "Contact3Email"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Fax3", "Contact3Fax"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Fax3NoSPAM", "Contact3FaxNoSPAM"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Email3NoSPAM", "Contact3EmailNoSPAM"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "FirstName3", "Contact3FirstName"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Surname3", "Contact3LastName"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Phone3", "Contact3Phone"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Position3", "Contact3Position"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Location", "Dealer"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "IndustryID", "Industry"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "SectorID", "Sector"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "NorD", "VendorLegacy"));

            // The five Billing_ columns become the matching Postal columns, for example
            // Billing_Suburb becomes PostalSuburb.
            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Billing_Address", "PostalAddress1"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Billing_Address2", "PostalAddress2"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Billing_PostCode", "PostalPostCode"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Billing_State", "PostalState"));

            Db.AddPreCommand(180201, 2000, new DbRenameColumnCommand("tblEntity", "Billing_Suburb", "PostalSuburb"));

            // Comment is widened to NVARCHAR(MAX) with order 1000. The null-to-empty update that
            // follows is registered with order 1001.
            Db.AddPreCommand(180201, 1000, new DbAlterColumnDataTypeCommand("tblTransactions", "Comment", "NVARCHAR(MAX)"));
            // Afterwards no transaction row has a null Comment; each such row holds an empty
            // string instead.
            Db.AddPreCommand(180201, 1001, new DbBasicUpgradeCommand("UPDATE tblTransactions SET Comment = '' WHERE Comment is null"));

            // Fills DisplayName only where it is null. Rows that already have a DisplayName keep
            // it.
            Db.AddPostCommand(180201, 1002, new DbBasicUpgradeCommand("UPDATE tblEntity SET DisplayName = TradingName WHERE DisplayName is null"));

            // Seven dealer charge columns are dropped outright, so their data is not copied
            // anywhere.
            Db.AddPreCommand(180201, 2000, new DbDropColumnCommand("tblDealer", "TravelfCharge"));
            Db.AddPreCommand(180201, 2000, new DbDropColumnCommand("tblDealer", "TravelKMfCharge"));
            Db.AddPreCommand(180201, 2000, new DbDropColumnCommand("tblDealer", "TelAssistfCharge"));
            Db.AddPreCommand(180201, 2000, new DbDropColumnCommand("tblDealer", "MinimumfCharge"));
            Db.AddPreCommand(180201, 2000, new DbDropColumnCommand("tblDealer", "HourfCharge"));
            Db.AddPreCommand(180201, 2000, new DbDropColumnCommand("tblDealer", "CalloutfCharge"));
            Db.AddPreCommand(180201, 2000, new DbDropColumnCommand("tblDealer", "PartMarkupfCharge"));

            // Drops RefType from tblSupplier along with its data.
            Db.AddPreCommand(180201, 2000, new DbDropColumnCommand("tblSupplier", "RefType"));

            // Copies every template row once, giving each copy a new GUID and a literal 1. The
            // task-item copy that follows finds these copies by LinkType = 1. The INSERT has no
            // column list, so the selected values must stay in the table's exact column order;
            // adding, removing or moving a column in tblTaskItemTemplate makes this statement fail
            // or put data in the wrong column.
            Db.AddPostCommand(180201, 1000, new DbBasicUpgradeCommand(@"INSERT INTO tblTaskItemTemplate SELECT 
                                                                          [IsImport]
                                                                          ,[CreatedBy]
                                                                          ,[CreatedOn]
                                                                          ,[LastModifiedBy]
                                                                          ,[LastModifiedOn]
                                                                          ,NEWID()
                                                                          ,[Title]
                                                                          ,1
                                                                          ,[LockedBy]
                                                                          ,[LockedOn]
                                                                      FROM [tblTaskItemTemplate]"));

            // Same duplication for task item types: one new row per existing row, with a new GUID
            // and a literal 1. Like the template copy, it depends on the table's column order,
            // because it has no column list.
            Db.AddPostCommand(180201, 1001, new DbBasicUpgradeCommand(@"INSERT INTO tblTaskItemType SELECT
                                                                              [IsImport]
                                                                              ,[CreatedBy]
                                                                              ,[CreatedOn]
                                                                              ,[LastModifiedBy]
                                                                              ,[LastModifiedOn]
                                                                              ,NEWID()
                                                                              ,[Title]
                                                                              ,[IsObsolete]
                                                                              ,[ValuesData]
                                                                              ,[ValueType]
                                                                              ,1
                                                                              ,[LockedBy]
                                                                              ,[LockedOn]
                                                                          FROM [tblTaskItemType]"));

            // Copies task items that have a template. Each copy points at the copied type and
            // template (LinkType 1) with the same title as its original's. LinkType is set to 1.
            Db.AddPostCommand(180201, 1002, new DbBasicUpgradeCommand(@"INSERT INTO tblTaskItem (CreatedBy, CreatedOn, LastModifiedBy, LastModifiedOn, [GUID], CompletedBy, CompletedOn, [Order],[TaskType],[Value],[IsCompleted],[Comments],[Index],[Project],[TaskTemplate],[AssignedOn],LinkType,AssignedTo,Dealer,Job,Entity, Sale, Supplier, [User]) SELECT
        [CreatedBy] ,[CreatedOn] ,[LastModifiedBy],[LastModifiedOn],NEWID(),[CompletedBy],[CompletedOn],[Order],(SELECT MIN(n.ID) FROM tblTaskItemType n INNER JOIN tblTaskItemType o ON n.Title = o.Title WHERE o.ID = tblTaskItem.TaskType AND n.LinkType = 1),[Value],[IsCompleted],[Comments],[Index],[Project],(SELECT MIN(n.ID) FROM tblTaskItemTemplate n INNER JOIN tblTaskItemTemplate o ON n.Title = o.Title WHERE o.ID = tblTaskItem.TaskTemplate AND n.LinkType = 1),[AssignedOn],1,[AssignedTo],[Dealer],[Job],[Entity],[Sale],[Supplier],[User]
    FROM [tblTaskItem]
    WHERE not TaskTemplate is null"));

            // Adds one assignment row per sale, using that sale's Dealer, ID and UserID. It fills
            // the audit columns, IsPrimary and AssignmentPercent with the fixed values shown. A
            // table of 500 sales gains 500 assignment rows.
            Db.AddPostCommand(180201, 1003, new DbBasicUpgradeCommand(@"INSERT into tblSaleDealerAssignment 
                                                                            (CreatedBy, CreatedOn, LastModifiedBy, LastModifiedOn, [GUID], IsPrimary, AssignmentPercent, Dealer, Sale, SalePerson)
                                                                        SELECT 1034, GETDATE(), 1034, GETDATE(), NEWID(), -1, 1, [Dealer], [ID], UserID
                                                                        FROM tblSale"
                ));

            // Points each sale's PrimaryDealerAssignment at an assignment row whose Sale is that
            // sale. This relies on the rows inserted at order 1003.
            Db.AddPostCommand(180201, 1004, new DbBasicUpgradeCommand(@"UPDATE tblSale
                                                                            SET
                                                                            PrimaryDealerAssignment = tblSaleDealerAssignment.ID
                                                                            FROM tblSale
                                                                            INNER JOIN tblSaleDealerAssignment ON tblSaleDealerAssignment.Sale = tblsale.ID"
                ));
            // Runs the C# conversion below in place of SQL. The DbActionUpgradeCommand passes it
            // the upgrade UnitOfWork.
            Db.AddPostCommand(180201, 1005, new DbActionUpgradeCommand(UpgradeTBSPTMaterialToVendorServices));

            // Registered under version 180203. It clears both internal-only flags on every note.
            Db.AddPostCommand(180203, 1000, new DbBasicUpgradeCommand(@"UPDATE tblNote SET InternalOnly = 0, InternalManagementOnly = 0"));
            // Registered under version 180208. It sets DisableView and DisableEdit to 0 on every
            // dealer assignment.
            Db.AddPostCommand(180208, 1000, new DbBasicUpgradeCommand(@"UPDATE tblSaleDealerAssignment SET DisableView = 0, DisableEdit = 0"));

            // SUBSTRING from position 1 for 100 characters keeps at most the first 100 characters.
            // For example, a 130-character CIDNOld yields its first 100 characters in CIDN.
            Db.AddPostCommand(180201, 1000, new DbBasicUpgradeCommand(@"UPDATE tblEntity SET CIDN = SUBSTRING(CIDNOld,1,100)"));
            // Registered with a higher order value (1010) than the copy into CIDN (1000), and it
            // removes the old column's data.
            Db.AddPostCommand(180201, 1010, new DbDropColumnCommand("tblEntity", "CIDNOld"));

            // Registered under version 180218. It sets the Group text of the three vendor service
            // products returned by these UnitOfWork helpers, then commits all three changes at
            // once.
            Db.AddPostCommand(180218, 1000, new DbActionUpgradeCommand(uow =>
            {
                uow.GetTBSPTInstallVendorServiceProduct().Group = "Installation";
                uow.GetTBSPTOemVendorServiceProduct().Group = "Dealer Equipment";
                uow.GetTBSPTSaleVendorServiceProduct().Group = "Sale Commission";
                uow.CommitChanges();
            }));
        }

        /// <summary>
        /// Converts material lines with part code "TBS-OEM" or "TBS-GP Commision" into vendor
        /// services on their sale, in batches of up to 1000. Every handled material gets the
        /// Comment "converted" and is committed at once, so the criteria leave it out of the next
        /// batch. This is how the loop moves forward without an offset. For example, 2500 matching
        /// lines are handled in batches of 1000, 1000 and 500, and the loop stops after the batch
        /// of 500.
        /// </summary>
        static void UpgradeTBSPTMaterialToVendorServices(UnitOfWork uow)
        {
            const int AmountReturned = 1000;
            bool LastIteration = false;
            do
            {
                // Clears the session's cached objects before each batch, so the reload reads
                // current rows and objects from earlier batches are not kept.
                uow.DropIdentityMap();
                var materials = new XPCollection<Material>(uow);
                materials.TopReturnedObjects = AmountReturned;
                // Sorting by ID together with the top-1000 limit takes the lowest 1000 remaining
                // IDs in each batch.
                materials.Sorting.Add(new SortProperty(Material.Fields.ID, SortingDirection.Ascending));

                CriteriaOperator criteria = null;
                criteria = criteria.AddWith((Material.Fields.Part.Code == "TBS-OEM") | (Material.Fields.Part.Code == "TBS-GP Commision"), true);
                // A line with no comment is not yet converted either.
                criteria = criteria.AddWith(new FunctionOperator(FunctionOperatorType.IsNull, Material.Fields.Comment) | !new BinaryOperator(Material.Fields.Comment, "converted"), true);
                materials.Criteria = criteria;

                // Fetched again after each identity-map drop, so the products belong to the
                // session's current object set.
                var OemVsp = uow.GetTBSPTOemVendorServiceProduct();
                var SaleVsp = uow.GetTBSPTSaleVendorServiceProduct();
                foreach (var material in materials)
                {
                    var sale = material.Sale;
                    // A material with no sale, or whose TotalGrossProfit passes the
                    // EqualsPlusMinus check against 0 with 0.02, is only marked "converted" and
                    // committed; no vendor service is created for it.
                    if (sale == null || material.TotalGrossProfit.EqualsPlusMinus(0m, 0.02m))
                    {
                        material.Comment = "converted";
                        uow.CommitChanges();
                        continue;
                    }
                    // The new vendor service is attached to the material's sale and dated with the
                    // sale's SaleDate.
                    var vs = new VendorService(uow);
                    sale.VendorServices.Add(vs);
                    vs.SubmissionDate = sale.SaleDate;

                    // The criteria admit only these two codes, so one of the two branches sets the
                    // product.
                    if (material.Part.Code == "TBS-OEM")
                    {
                        vs.Product = OemVsp;
                    }
                    else if (material.Part.Code == "TBS-GP Commision")
                    {
                        vs.Product = SaleVsp;
                    }

                    vs.SaleCommissionMultiplier = 1;


                    // A commission is created only when the sale's status reports IsSold. Its base
                    // vendor commission and base sale commission are both set to the material's
                    // TotalGrossProfit, with both multipliers set to 1.
                    if (sale?.Status?.IsSold == true)
                    {
                        var commission = new VendorServiceCommission(uow);
                        vs.Commissions.Add(commission);
                        commission.VendorCommissionMultiplier = 1;
                        commission.DateExpected = sale.SaleDate;
                        commission.BaseVendorCommission = material.TotalGrossProfit;
                        commission.BaseSaleCommission = material.TotalGrossProfit;
                        vs.SaleCommissionMultiplier = 1;
                        commission.UpdateCommissions(false);
                    }
                    // Marking the material "converted" removes it from the next batch's criteria,
                    // and its quantity is set to 0. Each material is committed on its own.
                    material.Comment = "converted";
                    material.Quantity = 0;
                    uow.CommitChanges();
                }
                // A batch smaller than the 1000 limit ends the loop. If exactly 1000 match, the
                // next batch returns 0 and the loop ends then.
                if (materials.Count < materials.TopReturnedObjects)
                {
                    LastIteration = true;
                }
            } while (LastIteration == false);
        }
        /// <summary>
        /// Loads sales that have no PrimaryDealerAssignment, in ID order, at most 1000 per batch.
        /// It commits the session once per sale loaded.
        /// </summary>
        static void UpgradeSaleDealerAssignments(UnitOfWork uow)
        {
            const int AmountReturned = 1000;
            bool LastIteration = false;
            do
            {
                // Same identity-map clearing as in the material conversion above.
                uow.DropIdentityMap();
                var Sales = new XPCollection<Sale>(uow);
                Sales.TopReturnedObjects = AmountReturned;
                Sales.Sorting.Add(new SortProperty(Sale.Fields.ID, SortingDirection.Ascending));
                Sales.Criteria = new FunctionOperator(FunctionOperatorType.IsNull, Sale.Fields.PrimaryDealerAssignment);
                foreach (Sale sale in Sales)
                {
                    uow.CommitChanges();
                }

                // The loop ends when a batch returns fewer sales than the limit.
                if (Sales.Count < Sales.TopReturnedObjects)
                {
                    LastIteration = true;
                }
            } while (LastIteration == false);
        }
    }
}
