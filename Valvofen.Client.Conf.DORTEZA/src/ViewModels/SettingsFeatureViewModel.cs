/*
 * Holds the settings JSON text and notifies bindings and listeners on every assignment, even when
 * the value is unchanged.
 */
using Prism.Mvvm;

namespace Valvofen.Client.Conf.DORTEZA.ViewModels
{
    public class SettingsFeatureViewModel : BindableBase
    {
        private string _jsonString;
        public string JsonString
        {
            get => _jsonString;
            set
            {
                _jsonString = value;
                RaisePropertyChanged();
            }
        }
    }
}
