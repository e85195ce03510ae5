/*
 * Registers three version 180305 pre-commands that remove tblSale.LeadSource. The index and
 * foreign key on that column are registered with lower order values (900 and 800) than the column
 * drop (1000).
 */
using DevExpress.Xpo;

namespace Expand.Data.Db
{
    public class Version180305 : VersionUpgradeBase
    {
        public override void Initialise(DbLayer Db)
        {
            Db.AddPreCommand(180305, 900, new DbDropTableIndexCommand("tblSale", "iLeadSource_tblSales"));
            Db.AddPreCommand(180305, 800, new DbDropTableKeyCommand("tblSale", "FK_tblSales_LeadSource"));
            Db.AddPreCommand(180305, 1000, new DbDropColumnCommand("tblSale", "LeadSource"));
        }
    }
}
