/*
 * Code-behind for the settings editor view, which creates its own view model and makes it the data
 * context.
 */
using Valvofen.Client.Conf.DORTEZA.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace Valvofen.Client.Conf.DORTEZA.Controls
{
    /// <summary>
    /// Interaction logic for SettingsFeatureControl.xaml
    /// </summary>
    public partial class SettingsFeatureControl : UserControl
    {
        public SettingsFeatureControl()
        {
            InitializeComponent();

            // The view model is created here, so bindings resolve against it and SettingsFeature
            // can seed and watch its JSON text.
            ViewModel = new SettingsFeatureViewModel();
            DataContext = ViewModel;
        }

        public SettingsFeatureViewModel ViewModel { get; }
    }
}
