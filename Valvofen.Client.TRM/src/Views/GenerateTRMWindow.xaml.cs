/*
 * Code-behind for the generate options dialog. It creates GenerateTRMViewModel with Close as its
 * close action and binds it as DataContext, so Main can read ViewModel after ShowDialog returns.
 */
using Ascon.Pilot.Theme.Controls;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.TRM.ViewModels;

namespace Valvofen.Client.TRM.Views
{
    public partial class GenerateTRMWindow : PureWindow
    {
        public GenerateTRMViewModel ViewModel { get; }

        public GenerateTRMWindow()
        {
            InitializeComponent();
            Icon = Util.LoadProgramIcon();

            ViewModel = new GenerateTRMViewModel(Close);
            DataContext = ViewModel;
        }
    }
}
