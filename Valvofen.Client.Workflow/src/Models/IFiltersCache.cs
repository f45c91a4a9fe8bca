/*
 * Edit-session contract for a filters cache: begin an edit, end it with an apply flag, or reset.
 */
namespace Valvofen.Client.Workflow.Models
{
    public interface IFiltersCache
    {
        void BeginEdit();

        void EndEdit(bool isApply);

        void Reset();
    }
}
