/*
 * Registers two version 190108 pre-commands, both with order 500. The first renames
 * tblDealerBandAssignmentTemplate to tblDealerBandTemplate. The second is a
 * DbUpdateXPObjectTypeCommand for DealerBandTemplate, given the old name
 * "DealerBandAssignmentTemplate".
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Exceptions;
using Expand.Data.Objects;
using Expand.Extensions;
using Microsoft.VisualBasic;
using System;
using System.Linq;

namespace Expand.Data.Db
{
    public class VersionUpgrade190108 : VersionUpgradeBase
    {
        const int version = 190108;
        public override void Initialise(DbLayer Db)
        {
            Db.AddPreCommand(version, 500, new DbRenameTableCommand("tblDealerBandAssignmentTemplate", "tblDealerBandTemplate",
                ex =>
                {
                    // The handler returns true only for the error text saying the old table name
                    // is not found, and false for any other exception. String.Contains matches
                    // ordinally and case-sensitively, so the message must match this text exactly.
                    if (ex.Message.Contains(@"No item by the name of 'tblDealerBandAssignmentTemplate'"))
                    {
                        return true;
                    }
                    return false;
                }));

            Db.AddPreCommand(version, 500, new DbUpdateXPObjectTypeCommand<DealerBandTemplate>("DealerBandAssignmentTemplate", false));
        }
    }
}
