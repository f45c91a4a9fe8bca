/*
 * Column sort choices; None is the first member, so it is the default value.
 */
namespace Valvofen.Client.MassUploadDownloadDocuments.Enums
{
    public enum SortDirections
    {
        None,
        Ascending,
        Descending
    }
}
