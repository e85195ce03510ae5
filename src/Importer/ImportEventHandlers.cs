/*
 * Delegate signatures for the importer's exception and progress events.
 */
namespace Expand.Data.Importer
{
    public delegate void ImportExceptionEventHandler(object sender, ExpandImportExceptionEventArgs e);

    public delegate void ProgressUpdateEventHandler(object sender, ProgressUpdateEventArgs e);
}
