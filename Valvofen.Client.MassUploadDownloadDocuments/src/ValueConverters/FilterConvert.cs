/*
 * Builds the filter panel for a Pilot object type in two steps. ToAttributeModels turns the type's
 * non-service attributes, sorted by DisplaySortOrder, into typed attribute models.
 * ToAttributeViewModels then wraps the models held on filterModel.SelectedType in matching view
 * models bound to that FilterModel. An attribute type with no case in the first switch produces no
 * model, and a model with no case in the second produces no view model, so both are dropped
 * without error.
 */
using Valvofen.Client.Base.Models.Xml;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes;
using Valvofen.Client.MassUploadDownloadDocuments.Services;
using Valvofen.Client.MassUploadDownloadDocuments.ViewModels.Attributes;

using Ascon.Pilot.SDK;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Valvofen.Client.MassUploadDownloadDocuments.ValueConverters
{
    public static class FilterConvert
    {
        /// <summary>
        /// Extension method on the repository; the repository is handed only to the reference-book,
        /// user-state and org-unit models. The result keeps the sorted attribute order, and OrderBy
        /// is stable, so attributes with equal DisplaySortOrder stay in their declared order.
        /// </summary>
        public static IReadOnlyCollection<IAttributeModel> ToAttributeModels(this IObjectsRepository objectsRepository, TypeInfo typeInfo)
        {
            var models = new List<IAttributeModel>();

            // Service attributes never appear in the filter.
            foreach (var attribute in typeInfo.Type.Attributes.Where(wa => !wa.IsService).OrderBy(ob => ob.DisplaySortOrder))
            {
                switch (attribute.Type)
                {
                    // A string attribute with an empty Configuration2 becomes a plain text filter;
                    // a non-empty one is deserialized as AttrXml and becomes a combo box model
                    // built from that configuration.
                    case AttributeType.String:
                        var xmlAttribute = attribute.Configuration2();
                        if (string.IsNullOrEmpty(xmlAttribute))
                        {
                            models.Add(new AttributeStringModel(typeInfo, attribute));
                        }
                        else
                        {
                            var xml = AttrXml.Deserialize(xmlAttribute);
                            models.Add(new AttributeComboBoxModel(typeInfo, attribute, xml));
                        }

                        break;
                    case AttributeType.DateTime:
                        models.Add(new AttributeDateTimeModel(typeInfo, attribute));
     
                        break;
                    case AttributeType.ElementBook:
                        models.Add(new AttributeReferenceBookModel(typeInfo, attribute, objectsRepository));

                        break;
                    case AttributeType.Decimal:
                        models.Add(new AttributeDecimalModel(typeInfo, attribute));

                        break;
                    case AttributeType.Double:
                        models.Add(new AttributeDoubleModel(typeInfo, attribute));

                        break;
                    case AttributeType.Integer:
                        models.Add(new AttributeIntegerModel(typeInfo, attribute));

                        break;
                    case AttributeType.UserState:
                        models.Add(new AttributeUserStateModel(typeInfo, attribute, objectsRepository));

                        break;
                    case AttributeType.OrgUnit:
                        models.Add(new AttributeOrgUnitModel(typeInfo, attribute, objectsRepository));

                        break;
                    // Numerator attributes reuse the string model, so they get a text filter and
                    // later an AttributeStringViewModel.
                    case AttributeType.Numerator:
                        models.Add(new AttributeStringModel(typeInfo, attribute));

                        break;
                }
            }

            return models;
        }

        /// <summary>
        /// Returns a new collection on every call, so callers rebinding the panel get fresh view
        /// models attached to the current models.
        /// </summary>
        public static ObservableCollection<IAttributeViewModel> ToAttributeViewModels(
            FilterService filterService, FilterModel filterModel)
        {
            var models = new ObservableCollection<IAttributeViewModel>();

            foreach (var attributeModel in filterModel.SelectedType.AttributeModels)
            {
                switch (attributeModel)
                {
                    // Type-pattern cases are tested top to bottom, so if one model class derives
                    // from another listed here, the earlier case decides the view model.
                    case AttributeComboBoxModel comboBoxModel:
                        models.Add(new AttributeComboBoxViewModel(comboBoxModel, filterModel));
                        break;
                    case AttributeDateTimeModel dateTimeModel:
                        models.Add(new AttributeDateTimeViewModel(dateTimeModel, filterModel));
                        break;
                    case AttributeReferenceBookModel referenceBookModel:
                        // Only the reference-book and org-unit view models receive FilterService.
                        models.Add(new AttributeReferenceBookViewModel(referenceBookModel, filterModel, filterService));
                        break;
                    case AttributeStringModel stringModel:
                        models.Add(new AttributeStringViewModel(stringModel, filterModel));
                        break;
                    case AttributeDecimalModel decimalModel:
                        models.Add(new AttributeDecimalViewModel(decimalModel, filterModel));
                        break;
                    case AttributeDoubleModel doubleModel:
                        models.Add(new AttributeDoubleViewModel(doubleModel, filterModel));
                        break;
                    case AttributeIntegerModel integerModel:
                        models.Add(new AttributeIntegerViewModel(integerModel, filterModel));
                        break;
                    case AttributeUserStateModel stateModel:
                        models.Add(new AttributeUserStateViewModel(stateModel, filterModel));
                        break;
                    case AttributeOrgUnitModel orgUnitModel:
                        models.Add(new AttributeOrgUnitViewModel(orgUnitModel, filterModel, filterService));
                        break;
                }
            }

            return models;
        }
    }
}
