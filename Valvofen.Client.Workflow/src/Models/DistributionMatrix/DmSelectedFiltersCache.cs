/*
 * Stores one filter selection, a type and a template, which can be copied so an edit works on its
 * own copy.
 */
using Ascon.Pilot.SDK;

namespace Valvofen.Client.Workflow.Models.DistributionMatrix
{
    /// <summary>
    /// Выбранные фильтры матрицы рассылки
    /// </summary>
    public class DmSelectedFiltersCache : System.ICloneable
    {
        public IType SelectedType { get; set; }
        public IDataObject SelectedTemplate { get; set; }

        #region ICloneable

        /// <inheritdoc />
        public object Clone()
        {
            // Shallow copy: both copies refer to the same selected objects.
            return new DmSelectedFiltersCache {SelectedType = SelectedType, SelectedTemplate = SelectedTemplate};
        }

        #endregion
    }
}
