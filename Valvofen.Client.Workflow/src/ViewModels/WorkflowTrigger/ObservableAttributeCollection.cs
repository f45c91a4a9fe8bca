/*
 * Builds an observable list of row view models from attribute row models, choosing the view model
 * class by each model's runtime type and giving every one the same show mode. Order follows the
 * source sequence.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Valvofen.Client.Workflow.Enums;
using Valvofen.Client.Workflow.Models.WorkflowTrigger.AttributeRow;
using Valvofen.Client.Workflow.ViewModels.WorkflowTrigger.AttributeRow;

namespace Valvofen.Client.Workflow.ViewModels.WorkflowTrigger
{
    public class ObservableAttributeCollection : ObservableCollection<IAttributeRowViewModel>
    {
        public ObservableAttributeCollection(IEnumerable<IAttributeRowModel> attributeRowModels, WorkflowTriggerShowModes showMode)
        {
            // A null source yields an empty collection instead of an exception.
            if (attributeRowModels == null)
                return;
            foreach (var model in attributeRowModels)
            {
                // Type patterns are tried in order and the first match wins; a model of none of
                // the four types is skipped silently, so a new row model type needs its own case
                // here to appear.
                switch (model)
                {
                    case AttributeComboBoxRowModel attributeComboBoxRowModel:
                        Add(new AttributeComboBoxRowViewModel(attributeComboBoxRowModel, showMode));
                        break;

                    case AttributeDateTimeRowModel attributeDateTimeRowModel:
                        Add(new AttributeDateTimeRowViewModel(attributeDateTimeRowModel, showMode));
                        break;

                    case AttributeReferenceBookRowModel attributeReferenceBookRowModel:
                        Add(new AttributeReferenceBookRowViewModel(attributeReferenceBookRowModel, showMode));
                        break;

                    case AttributeStringRowModel attributeStringRowModel:
                        Add(new AttributeStringRowViewModel(attributeStringRowModel, showMode));
                        break;
                }
            }
        }
    }
}
