/*
 * Backs the CRS settings dialog, where the user ticks the states to include. The Execute command
 * is enabled only while at least one state is checked. It sets IsContinue and calls the close
 * action, and Main reads IsContinue to decide whether to start generation.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.CRS.Models;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Linq;

namespace Valvofen.Client.CRS.ViewModels
{
    public class GenerateCRSViewModel : BindableBase
    {
        private bool _unOrSelectAll;
        public bool UnOrSelectAll
        {
            get => _unOrSelectAll;
            // Pushes the value into every state. Ticking states one by one does not update this
            // flag.
            set
            {
                _unOrSelectAll = value;
                foreach (var state in States)
                {
                    state.IsChecked = _unOrSelectAll;
                }

                RaisePropertyChanged(nameof(UnOrSelectAll));
            }
        }

        public UserStateObservableCollection States { get; }

        public bool IsContinue { get; private set; }

        public DelegateCommand ExecuteCommand { get; }

        public GenerateCRSViewModel(Action closeAction, IObjectsRepository objectsRepository, IAttributeFormatParser attributeFormatParser)
        {
            States = new UserStateObservableCollection(objectsRepository, attributeFormatParser);
            // Uses ?. because setting UnOrSelectAll on the next line changes items before
            // ExecuteCommand has been assigned.
            States.ItemPropertyChanged += () => { ExecuteCommand?.RaiseCanExecuteChanged(); };
            UnOrSelectAll = true;
            ExecuteCommand = new DelegateCommand(() =>
            {
                IsContinue = true;
                closeAction.Invoke();
            }, () => States.Any(w => w.IsChecked));
        }
    }
}
