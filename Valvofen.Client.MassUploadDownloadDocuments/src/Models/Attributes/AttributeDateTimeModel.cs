/*
 * Date-range filter model; either bound may be null, which leaves that side open. BeFiltered
 * compares the object's DateTime attribute in ticks. The end bound is widened by just under one
 * day. The bounds are stored as text in the form "startTicks:endTicks", with 0 standing for an
 * unset bound, and SetJsonValue parses that form back.
 */
using System;
using Ascon.Pilot.SDK;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes
{
    public class AttributeDateTimeModel : BindableBase, IAttributeModel
    {
        public TypeInfo TypeInfo { get; }
        public IAttribute Attribute { get; }
        
        private DateTime? _startDate;
        private DateTime? _endDate;

        public DateTime? StartDate
        {
            get => _startDate;
            set
            {
                _startDate = value;
                RaisePropertyChanged(nameof(StartDate));
            }
        }
        public DateTime? EndDate
        {
            get => _endDate;
            set
            {
                _endDate = value;
                RaisePropertyChanged(nameof(EndDate));
            }
        }

        public AttributeDateTimeModel(TypeInfo typeInfo, IAttribute attribute)
        {
            TypeInfo = typeInfo;
            Attribute = attribute;
        }

        public bool BeFiltered(IDataObject dataObject)
        {
            // With no bounds set, every object passes.
            if (_startDate == null && _endDate == null)
                return true;
            
            if (dataObject.Attributes.TryGetValue(Attribute.Name, out var value) && value is DateTime dtValue)
            {
                var isStart = _startDate != null && dtValue.Ticks >= _startDate.Value.Ticks;
                // Adding 863,999,990,000 ticks (86,399.999 s) widens the end bound. An EndDate of
                // 1 March 00:00 then accepts values up to 1 March 23:59:59.999.
                var isEnd = _endDate != null && dtValue.Ticks <= _endDate.Value.AddTicks(863_999_990_000).Ticks;

                // A start bound alone acts as an open range, and so does an end bound alone; with
                // both set, both must hold.
                if (_startDate != null && isStart && _endDate == null)
                    return true;

                if (_endDate != null && isEnd && _startDate == null)
                    return true;

                return isStart && isEnd;
            }

            // A missing attribute, or one that is not a DateTime, excludes the object.
            return false;
        }
        public bool GetJsonValue(out string value)
        {
            // For example, a start with no end gives "637…:0". The flag is false only when both
            // bounds are null.
            value = $@"{_startDate?.Ticks ?? 0}:{_endDate?.Ticks ?? 0}";
            return _startDate != null || _endDate != null;
        }
        public void SetJsonValue(string value)
        {
            // Both bounds are cleared first, so blank input leaves no range.
            StartDate = EndDate = null;
            if (!string.IsNullOrWhiteSpace(value))
            {
                // The value needs two numeric parts. long.Parse throws FormatException on
                // non-numeric text, and a value with no colon makes values[1] throw
                // IndexOutOfRangeException.
                var values = value.Split(':');

                var strValStart = long.Parse(values[0]);
                if (strValStart > 0)
                    StartDate = new DateTime(strValStart);

                var strValEnd = long.Parse(values[1]);
                if (strValEnd > 0)
                    EndDate = new DateTime(strValEnd);
            }
        }
    }
}
