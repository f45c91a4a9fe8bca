/*
 * Tests two behaviours of the base module. With the test host's license manager, the license
 * checker never reports a captured license, even after an online event. Module settings stored
 * under the module key flow into ModuleConfChecker.Conf as they change.
 */
using System.Threading;
using Ascon.Pilot.SDK;
using Valvofen.Client.Base;
using Valvofen.Client.Base.ModuleConf;
using Xunit;

namespace Valvofen.Client.Tests.Base
{
    public class LicenseAndSettingsTests
    {
        [Fact]
        public void LicenseChecker_ReportsNoLicense_EvenAfterOnlineEvent()
        {
            var host = new TestHost();
            var checker = new LicenseChecker(host.LicenseManager, host.EventAggregator);
            // The pause gives any work the constructor started time to settle before the flag is
            // read; the same pause follows the published event.
            Thread.Sleep(100);
            Assert.False(checker.IsLicenseCaptured);

            host.EventAggregator.Publish(new OnlineEventArgs());
            Thread.Sleep(100);
            Assert.False(checker.IsLicenseCaptured);
        }

        [Fact]
        public void ModuleSettings_SavedUnderFeatureKey_ReachModules()
        {
            // SharedSettings is static and shared with other test classes, which is why CRSTests
            // resets the key to an empty value before relying on defaults.
            var settings = TestHost.SharedSettings;
            settings.SetValue(ModuleConfChecker.MODULE_SETTINGS_KEY, "{\"ProjectTypeName\":\"stored_project\"}");
            ModuleConfChecker.Init(settings);
            Assert.Equal("stored_project", ModuleConfChecker.Conf.ProjectTypeName);

            // No second Init is needed: later SetValue calls alone are expected to change Conf.
            settings.SetValue(ModuleConfChecker.MODULE_SETTINGS_KEY, "{\"ProjectTypeName\":\"object\",\"DocumentTypeName\":\"drawing\"}");
            Assert.Equal("object", ModuleConfChecker.Conf.ProjectTypeName);
            Assert.Equal("drawing", ModuleConfChecker.Conf.DocumentTypeName);

            // Text that is not valid JSON leaves the previous configuration in place, so
            // DocumentTypeName stays "drawing".
            settings.SetValue(ModuleConfChecker.MODULE_SETTINGS_KEY, "{not json");
            Assert.Equal("drawing", ModuleConfChecker.Conf.DocumentTypeName);

            // An empty value falls back to the default type names "project" and "document".
            settings.SetValue(ModuleConfChecker.MODULE_SETTINGS_KEY, "");
            Assert.Equal("project", ModuleConfChecker.Conf.ProjectTypeName);
            Assert.Equal("document", ModuleConfChecker.Conf.DocumentTypeName);
        }
    }
}
