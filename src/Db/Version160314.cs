namespace Expand.Data.Db
{

    /// <summary>
    /// Build 160314 upgrade steps.
    /// </summary>
    public class Version160314 : VersionUpgradeBase
    {

        public override void Initialise(DbLayer Db)
        {

            // Change all MRO Rates to Active=True
            Db.AddPostCommand(160314, 1, DbBasicUpgradeCommand.Create("UPDATE tblMobMRORates SET Inactive = 0"));
        }
    }
}
