/*
 * The contract each attribute filter model fulfils. BeFiltered tests an object against the current
 * setting. GetJsonValue and SetJsonValue convert that setting to and from text, and GetJsonValue
 * reports whether a setting is present.
 */
using Ascon.Pilot.SDK;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes
{
    public interface IAttributeModel
    {
        TypeInfo TypeInfo { get; }
        IAttribute Attribute { get; }
        bool BeFiltered(IDataObject dataObject);
        bool GetJsonValue(out string value);
        void SetJsonValue(string value);
    }
}
