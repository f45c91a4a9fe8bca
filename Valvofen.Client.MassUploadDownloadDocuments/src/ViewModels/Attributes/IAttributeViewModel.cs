/*
 * The contract for an attribute entry in the view: its title, whether it can be filtered, and a
 * command.
 */
using Prism.Commands;

namespace Valvofen.Client.MassUploadDownloadDocuments.ViewModels.Attributes
{
    public interface IAttributeViewModel
    {
        string Title { get; }

        bool IsEnabledFilter { get; }
        
        DelegateCommand ToColumnCommand { get; }
    }
}
