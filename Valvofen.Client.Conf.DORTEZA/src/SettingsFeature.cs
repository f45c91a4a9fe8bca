/*
 * Exports a Pilot SDK settings feature that edits the module's settings value as JSON text. The
 * host must call SetValueProvider before reading Editor, because Editor uses the provider. Each
 * read of Editor builds a new control filled with the stored value.
 */
using System.ComponentModel.Composition;
using System.Windows;
using Ascon.Pilot.SDK;
using Valvofen.Client.Conf.DORTEZA.Properties;
using Valvofen.Client.Conf.DORTEZA.Controls;

namespace Valvofen.Client.Conf.DORTEZA
{
    [Export(typeof(ISettingsFeature))]
    public class SettingsFeature : ISettingsFeature
    {
        private ISettingValueProvider _settingValueProvider;

        #region ISettingsFeature

        public string Key => Base.ModuleConf.ModuleConfChecker.MODULE_SETTINGS_KEY;

        public string Title => Resources.Module_Settings_Title;

        public FrameworkElement Editor
        {
            get
            {
                var editor = new SettingsFeatureControl();
                editor.ViewModel.JsonString = _settingValueProvider.GetValue();
                // The handler ignores which property changed, so every JsonString assignment is
                // written straight back to the provider.
                editor.ViewModel.PropertyChanged += (sender, args) =>
                {
                    _settingValueProvider.SetValue(editor.ViewModel.JsonString);
                };
                return editor;
            }
        }

        public void SetValueProvider(ISettingValueProvider settingValueProvider)
        {
            _settingValueProvider = settingValueProvider;
        }

        #endregion
    }
}
