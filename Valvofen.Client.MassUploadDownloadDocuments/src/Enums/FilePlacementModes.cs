/*
 * Three file placement choices: standard, to a linked folder, or to a project folder.
 */
namespace Valvofen.Client.MassUploadDownloadDocuments.Enums
{
    public enum FilePlacementModes
    {
        Standard,
        ToLinkedFolder,
        ToProjectFolder
    }
}
