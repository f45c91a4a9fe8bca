/*
 * Collection of column models whose Add overload builds each model with this collection as its
 * owner, so models can later remove themselves.
 */
using System.Collections.ObjectModel;
using Ascon.Pilot.SDK;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models
{
    public class ExcelColumnSettingsObservableCollection : ObservableCollection<ExcelColumnSettingsModel>
    {
        public void Add(IType type, IAttribute attribute)
        {
            Add(new ExcelColumnSettingsModel(this, type, attribute));
        }
    }
}
