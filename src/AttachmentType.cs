namespace Expand.Data
{
    /// <summary>
    /// Stored in tblAttachment.LinkType; keep the values.
    /// </summary>
    public enum AttachmentType
    {
        Project = 1,
        Sale = 2,
        Dealer = 3,
        Entity = 4
    }
}
