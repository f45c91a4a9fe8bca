/*
 * Keeps the module configuration current from a personal setting. Init creates one observer, which
 * sets Conf to the default and subscribes to the setting key, and each later value published for
 * that key replaces Conf. Conf stays null until Init runs, and later Init calls return false
 * without subscribing again.
 */
using System;
using System.Collections.Generic;
using Ascon.Pilot.SDK;

namespace Valvofen.Client.Base.ModuleConf
{
    /// <summary>
    /// Настройки модуля
    /// </summary>
    public static class ModuleConfChecker
    {
        /// <summary>
        /// Ключ настроек модуля
        /// </summary>
        public const string MODULE_SETTINGS_KEY = "Valvofen-Client-Conf-MDR-ETDM-D028D69A2155";

        private static readonly object _observerLock = new object();
        private static ModuleConfigurationObserver _observer;

        public static IModuleConf Conf { get; private set; }

        public static bool Init(IPersonalSettings personalSettings)
        {
            // The lock keeps Init to one effective call even across threads, so the first caller's
            // personal settings are the ones observed.
            lock (_observerLock)
            {
                if (_observer != null)
                    return false;

                _observer = new ModuleConfigurationObserver(personalSettings);
                return true;
            }
        }

        private class ModuleConfigurationObserver : IObserver<KeyValuePair<string, string>>
        {
            public ModuleConfigurationObserver(IPersonalSettings personalSettings)
            {
                Conf = ModuleConf.GetDefault();
                personalSettings.SubscribeSetting(MODULE_SETTINGS_KEY)
                                .Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, string> value)
            {
                try
                {
                    // A blank value resets Conf to the default. If deserialization throws, the
                    // warning is logged and the previous Conf stays in place.
                    if (string.IsNullOrWhiteSpace(value.Value))
                    {
                        Conf = ModuleConf.GetDefault();
                        return;
                    }

                    Conf = ModuleConf.Deserialize(value.Value);
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex.Message, ex);
                }
            }

            public void OnError(Exception error)
            {
                Logger.Error(error);
            }

            public void OnCompleted()
            {
            }
        }
    }
}
