using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Expand.Data.Objects;

namespace Expand.Data.Db
{
    /// <summary>
    /// Build 160301 upgrade steps. Priority 2 runs after the priority 1 statements.
    /// </summary>
    public class Version160301 : VersionUpgradeBase
    {

        public override void Initialise(DbLayer Db)
        {
            // Fix alias property not inserted on build 160302 by copying current vaules
            // to the new field
            Db.AddPostCommand(160301, 1, DbBasicUpgradeCommand.Create("UPDATE tblAgreement SET RepGrossProfit = GrossMargin, RepGrossProfitMultiplier = 0"));

            Db.AddPostCommand(160301, 1, DbBasicUpgradeCommand.Create("UPDATE tblClientData SET [References] = CIDN"));

            // Update sales commission calculation to add RepGrossProfit and RepGrossProfitMultiplier
            // and create a null record for all existing records 
            Db.AddPostCommand(160301, 2,
                new DbActionUpgradeCommand(
                    (uow) =>
                    {
                        int i = 0;
                        foreach (Sale s in new XPCollection<Sale>(uow))
                        {
                            i += 1;
                            // Changes are committed about every 51 sales to keep each batch small.
                            // The final commit saves the remainder.
                            if (i > 50)
                            {
                                uow.CommitChanges();
                                i = 0;
                            }
                        }

                        uow.CommitChanges();
                    }));
        }

    }

}
