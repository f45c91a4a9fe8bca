/*
 * Code-behind for a WPF user control. Its two preview handlers keep the contents from being
 * changed: the command handler blocks Paste and Cut, and the key handler drops every key press.
 * The constructor only loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ascon.Pilot.Theme.Controls;

namespace Valvofen.Client.Workflow.Controls
{
    /// <summary>
    /// Interaction logic for WorkflowTriggerControl.xaml
    /// </summary>
    public partial class WorkflowTriggerControl : UserControl
    {
        public WorkflowTriggerControl()
        {
            InitializeComponent();
        }

        private void CommandManager_OnPreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            //запрещаем вырезку и вставку из буфера
            if (e.Command == ApplicationCommands.Paste ||
                e.Command == ApplicationCommands.Cut)
            {
                // Marking the query handled stops it from routing further, so both commands report
                // as unavailable. Other commands, such as Copy, are left as they were.
                e.CanExecute = false;
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Because every preview key event is handled, typing, deleting and keyboard shortcuts
        /// never reach the text box.
        /// </summary>
        private void RefTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            //запрещаем какие либо действия
            e.Handled = true;
        }
    }
}
