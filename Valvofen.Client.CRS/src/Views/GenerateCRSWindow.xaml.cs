/*
 * Modal dialog that hosts GenerateCRSViewModel and binds to it. Main reads ViewModel after
 * ShowDialog returns.
 */
using Ascon.Pilot.SDK;
using Ascon.Pilot.Theme.Controls;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.CRS.ViewModels;

namespace Valvofen.Client.CRS.Views
{
    public partial class GenerateCRSWindow : PureWindow
    {
        public GenerateCRSViewModel ViewModel { get; }

        public GenerateCRSWindow(IObjectsRepository objectsRepository, IAttributeFormatParser attributeFormatParser)
        {
            InitializeComponent();
            Icon = Util.LoadProgramIcon();
            // Close becomes the view model's close action, so running the command ends ShowDialog.
            ViewModel = new GenerateCRSViewModel(Close, objectsRepository, attributeFormatParser);
            DataContext = ViewModel;
        }
    }
}
