/*
 * Contract for adding an SDK type or a template object to a filters cache.
 */
using Ascon.Pilot.SDK;

namespace Valvofen.Client.Workflow.Models.DistributionMatrix
{
    public interface IDmFiltersCacheActions
    {
        void AddType(IType type);

        void AddTemplate(IDataObject template);
    }
}
