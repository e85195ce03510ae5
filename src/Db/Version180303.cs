/*
 * Registers four version 180303 post-commands, all with order 1000. Each one copies an
 * attachment's generic LinkID into a typed column (Project, Sale, Dealer or Entity). The copy is
 * made only when LinkType holds that kind's AttachmentType value and a row with that ID exists in
 * the matching table.
 */
using Expand.Data.Objects;

namespace Expand.Data.Db
{
    public class Version180303 : VersionUpgradeBase
    {
        public override void Initialise(DbLayer Db)
        {
            // The LEFT JOIN followed by "ID IS NOT NULL" updates only attachments whose target
            // exists. For example, LinkType Project with LinkID 55 sets Project = 55 only if
            // tblProject has ID 55; otherwise the row is left unchanged.
            Db.AddPostCommand(180303, 1000, new DbBasicUpgradeCommand($"UPDATE tblAttachment SET Project = LinkID FROM tblAttachment LEFT JOIN tblProject ON LinkID = tblProject.ID AND LinkType = {(int)AttachmentType.Project} WHERE tblProject.ID IS NOT NULL"));
            Db.AddPostCommand(180303, 1000, new DbBasicUpgradeCommand($"UPDATE tblAttachment SET Sale = LinkID FROM tblAttachment LEFT JOIN tblSale ON LinkID = tblSale.ID AND LinkType = {(int)AttachmentType.Sale} WHERE tblSale.ID IS NOT NULL"));
            Db.AddPostCommand(180303, 1000, new DbBasicUpgradeCommand($"UPDATE tblAttachment SET Dealer = LinkID FROM tblAttachment LEFT JOIN tblDealer ON LinkID = tblDealer.ID AND LinkType = {(int)AttachmentType.Dealer} WHERE tblDealer.ID IS NOT NULL"));
            // Do Entity
            Db.AddPostCommand(180303, 1000, new DbBasicUpgradeCommand($"UPDATE tblAttachment SET Entity = LinkID FROM tblAttachment LEFT JOIN tblEntity ON LinkID = tblEntity.ID AND LinkType = {(int)AttachmentType.Entity} WHERE tblEntity.ID IS NOT NULL"));
        }
    }
}
