/*
 * Text plus an open command that shows an object in a tab when clicked.
 */
using Valvofen.Client.Workflow.Services;
using Prism.Commands;
using System;
using Ascon.Pilot.SDK;


namespace Valvofen.Client.Workflow.ViewModels
{
    public class LinkViewModel
    {
        public LinkViewModel(DistributionMatrixService service, IDataObject dataObject)
        {
            // Starts with a command whose CanExecute is false, so a null object gives a disabled
            // link with null text.
            OpenCommand = new DelegateCommand(() => { }, () => false);
            if (dataObject != null)
            {
                Text = dataObject.DisplayName;
                OpenCommand = new DelegateCommand(() => service.TabServiceProvider.ShowElement(dataObject.Id));
            }
        }

        /// <summary>
        /// Always enabled; it opens the given id with caller-supplied text.
        /// </summary>
        public LinkViewModel(DistributionMatrixService service, string text, Guid guid)
        {
            Text = text;
            OpenCommand = new DelegateCommand(() => service.TabServiceProvider.ShowElement(guid));
        }

        public string Text { get; }
        public DelegateCommand OpenCommand { get; }
    }
}
