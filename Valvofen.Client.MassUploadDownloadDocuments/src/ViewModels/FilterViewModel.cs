/*
 * Drives the mass document download window. It builds a FilterModel for the selected object's type
 * and lets the user choose attributes, export columns and an Excel target path. The user can also
 * save and reuse named templates, then run MassDocumentDownloadService, which reports progress
 * back to this class. Most properties pass straight through to FilterModel or
 * TemplateSlideInModel, whose PropertyChanged events are re-raised here under the same names.
 * Columns mirrors FilterModel.Columns through a collection-change handler, and the download
 * command doubles as cancel while a run is active. Attribute editors report their validity through
 * ValidationResultCallback, which gates the download.
 */
using Ascon.Pilot.SDK;
using Valvofen.Client.Base;
using Valvofen.Client.Base.Args;
using Valvofen.Client.Base.Exceptions;
using Valvofen.Client.Base.Utils;
using Valvofen.Client.Base.ViewModels;
using Valvofen.Client.MassUploadDownloadDocuments.Enums;
using Valvofen.Client.MassUploadDownloadDocuments.Models;
using Valvofen.Client.MassUploadDownloadDocuments.Models.Attributes;
using Valvofen.Client.MassUploadDownloadDocuments.Services;
using Valvofen.Client.MassUploadDownloadDocuments.ValueConverters;
using Valvofen.Client.MassUploadDownloadDocuments.ViewModels.Attributes;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using IDataObject = Ascon.Pilot.SDK.IDataObject;

namespace Valvofen.Client.MassUploadDownloadDocuments.ViewModels
{
    public class FilterViewModel : BindableBase, IProgress<ProgressReportArgs>
    {
        /// <summary>
        /// The object the window was opened for. Its type seeds FilterModel, and it is passed to
        /// the templates model and to each download service.
        /// </summary>
        private readonly IDataObject _selectedObject;
        /// <summary>
        /// Ids of attribute editors currently reporting invalid input. The download stays disabled
        /// while any id is present.
        /// </summary>
        private readonly HashSet<Guid> _validationErrors;
        #region Ссылки
        private readonly FilterService _filterService;
        private readonly FilterModel _filterModel;
        private readonly TemplateSlideInModel _templateSlideInModel;
        #endregion
        #region Поля для работы со сложными binding.
        /// <summary>
        /// Captured in the constructor. Report sends each update through this context, so the
        /// property setters run on the creating thread.
        /// </summary>
        private readonly SynchronizationContext _synchronizationContext;
        #endregion
        #region Поля для работы со сложными binding.

        /// <summary>
        /// Starts true and is false while a download runs. The enablement of several commands
        /// depends on it.
        /// </summary>
        private bool _isNotRunning = true;
        #endregion
        #region Оболочка модели для работы binding.

        private bool _progressIsIndeterminate;
        private double _progressMinimum;
        private double _progressMaximum;
        private double _progressValue;
        private string _progressText;
        #endregion
        #region Оболочка модели для работы binding.
        private bool _isShowTemplatesSlideIn;
        #endregion
        /// <summary>
        /// Replaced after every run, because a token source that has been cancelled cannot be
        /// reused. The setter is private, so only the download method swaps it.
        /// </summary>
        public CancellationTokenSource CancellationTokenSource { get; private set; }
        public ObservableCollection<TypeInfo> Types => _filterModel.Types;
        public TypeInfo SelectedType
        {
            get => _filterModel.SelectedType;
            set
            {
                // A new type changes the attribute list, so Attributes is re-raised. Select-all is
                // also re-evaluated, because it needs a type that allows columns.
                _filterModel.SelectedType = value;
                RaisePropertyChanged(nameof(Attributes));
                SelectAllTypeAttributesCommand?.RaiseCanExecuteChanged();
            }
        }
        public ObservableCollection<IAttributeViewModel> Attributes
        {
            get
            {
                // Rebuilt through FilterConvert on every read rather than cached. With no type
                // selected, an empty list is returned.
                return SelectedType == null
                    ? new ObservableCollection<IAttributeViewModel>()
                    : FilterConvert.ToAttributeViewModels(_filterService, _filterModel);
            }
        }
        public bool ReservedParentIdAttribute
        {
            get => _filterModel.ReservedParentIdAttribute;
            set => _filterModel.ReservedParentIdAttribute = value;
        }
        public bool IsSourceFile
        {
            get => _filterModel.IsSourceFile;
            set => _filterModel.IsSourceFile = value;
        }
        public bool IsFilesFromLinksTab
        {
            get => _filterModel.IsFilesFromLinksTab;
            set => _filterModel.IsFilesFromLinksTab = value;
        }
        public bool IsFilesFromFilesTab
        {
            get => _filterModel.IsFilesFromFilesTab;
            set => _filterModel.IsFilesFromFilesTab = value;
        }
        public bool IsFilesTabAllFormats
        {
            get => _filterModel.IsFilesTabAllFormats;
            set => _filterModel.IsFilesTabAllFormats = value;
        }
        public bool IsFilesTabPdfOnly
        {
            get => _filterModel.IsFilesTabPdfOnly;
            set => _filterModel.IsFilesTabPdfOnly = value;
        }
        /// <summary>
        /// View-model mirror of FilterModel.Columns, kept in the same order by the constructor's
        /// collection handler and by MoveColumnItem.
        /// </summary>
        public ObservableCollection<ExcelColumnSettingsViewModel> Columns { get; } = new ObservableCollection<ExcelColumnSettingsViewModel>();
        public string XlsxFilePath
        {
            get => _filterModel.XlsxFilePath;
            // Only the save-file dialog sets the path. Each change re-evaluates DownloadCommand,
            // which needs a non-blank path.
            private set
            {
                _filterModel.XlsxFilePath = value;
                DownloadCommand?.RaiseCanExecuteChanged();
            }
        }
        #region Сложные binding 
        public bool ProgressIsIndeterminate
        {
            get => _progressIsIndeterminate;
            private set
            {
                _progressIsIndeterminate = value;
                RaisePropertyChanged(nameof(ProgressIsIndeterminate));
            }
        }
        public double ProgressMinimum
        {
            get => _progressMinimum;
            private set
            {
                _progressMinimum = value;
                RaisePropertyChanged(nameof(ProgressMinimum));
            }
        }
        public double ProgressMaximum
        {
            get => _progressMaximum;
            private set
            {
                _progressMaximum = value;
                RaisePropertyChanged(nameof(ProgressMaximum));
            }
        }
        public double ProgressValue
        {
            get => _progressValue;
            private set
            {
                _progressValue = value;
                RaisePropertyChanged(nameof(ProgressValue));
            }
        }
        public string ProgressText
        {
            get => _progressText;
            private set
            {
                _progressText = value;
                RaisePropertyChanged(nameof(ProgressText));
            }
        }
        public bool IsNotRunning
        {
            get => _isNotRunning;
            private set
            {
                // DownloadCommand is not re-evaluated here, because its condition ignores
                // IsNotRunning and it stays clickable as the cancel action.
                _isNotRunning = value;
                RaisePropertyChanged(nameof(IsNotRunning));

                ShowHideTemplatesSlideInCommand?.RaiseCanExecuteChanged();
                SelectAllTypeAttributesCommand?.RaiseCanExecuteChanged();
                SelectXlsxFilePathCommand?.RaiseCanExecuteChanged();
            }
        }
        #endregion

        #region Оболочка модели для работы binding.
        public bool IsShowTemplatesSlideIn
        {
            get => _isShowTemplatesSlideIn;
            private set
            {
                _isShowTemplatesSlideIn = value;
                RaisePropertyChanged(nameof(IsShowTemplatesSlideIn));
            }
        }
        #endregion

        public string TemplateName
        {
            get => _templateSlideInModel.TemplateName;
            set
            {
                _templateSlideInModel.TemplateName = value;
                // Saving needs a non-blank name, so every edit re-checks the save command.
                SaveTemplateCommand?.RaiseCanExecuteChanged();
            }
        }
        public ObservableCollection<TemplateModel> Templates => _templateSlideInModel.Templates;
        public TemplateModel SelectedTemplate
        {
            get => _templateSlideInModel.SelectedTemplate;
            set
            {
                // Load and remove both need a selection, so both are re-checked.
                _templateSlideInModel.SelectedTemplate = value;
                LoadTemplateCommand?.RaiseCanExecuteChanged();
                RemoveTemplateCommand?.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand SelectAllTypeAttributesCommand { get; }
        public DelegateCommand SelectXlsxFilePathCommand { get; }
        public DelegateCommand DownloadCommand { get; }
        public DelegateCommand ShowHideTemplatesSlideInCommand { get; }
        public DelegateCommand SaveTemplateCommand { get; }
        public DelegateCommand LoadTemplateCommand { get; }
        public DelegateCommand RemoveTemplateCommand { get; }

        /// <summary>
        /// FilterModel and TemplateSlideInModel are created before the commands. ResetProgress runs
        /// last, so the bound bar starts at 0 of 1.
        /// </summary>
        public FilterViewModel(FilterService filterService, IDataObject selectedObject)
        {
            _selectedObject = selectedObject;
            _filterService = filterService;
            _validationErrors = new HashSet<Guid>();
            // The view model must be created on the thread whose context should receive progress
            // updates, because Report sends through this captured value.
            _synchronizationContext = SynchronizationContext.Current;

            CancellationTokenSource = new CancellationTokenSource();

            _filterModel = new FilterModel(filterService, selectedObject.Type);
            // Notifications are re-raised unchanged, so a model property refreshes only the
            // wrapper of the same name.
            _filterModel.PropertyChanged += (sender, args) => RaisePropertyChanged(args.PropertyName);
            // Only Add, Remove and Reset are mirrored. A Move on the model is ignored here, which
            // is why MoveColumnItem moves both lists itself.
            _filterModel.Columns.CollectionChanged += (sender, args) =>
            {
                if (args.Action == NotifyCollectionChangedAction.Add)
                {
                    // Only NewItems[0] is wrapped, giving one view model for each Add
                    // notification.
                    Columns.Add(new ExcelColumnSettingsViewModel((ExcelColumnSettingsModel)args.NewItems?[0]));
                }
                else if (args.Action == NotifyCollectionChangedAction.Remove)
                {
                    // Removes by the model's old index, which lines up only because both lists
                    // keep the same order.
                    Columns.RemoveAt(args.OldStartingIndex);
                }
                else if (args.Action == NotifyCollectionChangedAction.Reset)
                {
                    Columns.Clear();
                }
            };

            _templateSlideInModel = new TemplateSlideInModel(_filterService, selectedObject);
            _templateSlideInModel.AsyncInitCompleted += OnTemplateSlideInModelOnAsyncInitCompleted;
            _templateSlideInModel.PropertyChanged += (sender, args) => RaisePropertyChanged(args.PropertyName);

            SelectAllTypeAttributesCommand = new DelegateCommand(() =>
                {
                    // Each attribute of the selected type is added in the type's order through
                    // FilterModel.Columns.Add. Each Add then reaches Columns through the handler
                    // above.
                    foreach (var attributeModel in SelectedType.AttributeModels.Select(s => s.Attribute))
                    {
                        _filterModel.Columns.Add(SelectedType.Type, attributeModel);
                    }
                },
                () => IsNotRunning && SelectedType?.AvailableAsColumns == true);

            SelectXlsxFilePathCommand = new DelegateCommand(() =>
                {
                    // The WinForms dialog is disposed after use. The path changes only on OK, so
                    // cancelling keeps the previous path.
                    using (var dialog = new System.Windows.Forms.SaveFileDialog
                    {
                        Filter = Util.GetExcelFilters(),
                        DefaultExt = Base.Properties.Resources.File_Excel_DefaultExt
                    })
                    {
                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            XlsxFilePath = dialog.FileName;
                        }
                    }
                },
                () => IsNotRunning);

            // There is no IsNotRunning check, so the command stays enabled during a run and a
            // second click reaches the cancel branch.
            DownloadCommand = new DelegateCommand(DownloadCommandExecuteMethod,
                () => !string.IsNullOrWhiteSpace(XlsxFilePath) && _validationErrors.Count == 0);

            #region Binding слайдеров
            ShowHideTemplatesSlideInCommand = new DelegateCommand(() =>
                {
                    IsShowTemplatesSlideIn = !IsShowTemplatesSlideIn;
                },
                () => IsNotRunning);

            SaveTemplateCommand = new DelegateCommand(() =>
            {
                // Templates are matched by exact name. string.Equals on two strings compares
                // ordinally, so names differing only in case count as different templates.
                var existingTemplate = Templates.FirstOrDefault(t => string.Equals(t.Name, TemplateName));

                if (existingTemplate != null)
                {
                    // Overwriting an existing template needs a Yes. No leaves it untouched and
                    // shows no balloon.
                    var result = MessageBox.Show(
                        string.Format(Properties.Resources.FilterWindow_Button_SaveTemplate_ExistsConfirmation, TemplateName),
                        Properties.Resources.FilterWindow_Title, MessageBoxButton.YesNo, MessageBoxImage.Question);

                    if (result == MessageBoxResult.Yes)
                    {
                        _templateSlideInModel.UpdateTemplate(_filterModel, existingTemplate);
                        filterService.PilotDialogService.ShowBalloon(Properties.Resources.FilterWindow_Title, 
                            string.Format(Properties.Resources.FilterWindow_Button_SaveTemplate_Updated, TemplateName), 
                            PilotBalloonIcon.Info);
                    }
                }
                else
                {
                    _templateSlideInModel.CreateTemplate(_filterModel);
                    filterService.PilotDialogService.ShowBalloon(Properties.Resources.FilterWindow_Title, 
                        string.Format(Properties.Resources.FilterWindow_Button_SaveTemplate_Created, TemplateName),
                        PilotBalloonIcon.Info);
                }
            }, 
            () => !string.IsNullOrWhiteSpace(TemplateName));

            LoadTemplateCommand = new DelegateCommand(() =>
                {
                    // Fills the filter model from the template and copies its name into the name
                    // box, so a later save finds this template by name and offers to overwrite it.
                    // The slide-in then closes.
                    _filterModel.LoadFromTemplate(SelectedTemplate);
                    TemplateName = SelectedTemplate.Name;
                    IsShowTemplatesSlideIn = false;
                }, 
                () => SelectedTemplate != null);

            RemoveTemplateCommand = new DelegateCommand(() => { _templateSlideInModel.RemoveSelectedTemplate(); }, 
                () => SelectedTemplate != null);
            #endregion

            ResetProgress();
        }

        /// <summary>
        /// While a run is active, a click cancels the current token and returns. Otherwise a new
        /// run starts with exceptions from the download caught inside, because an async void method
        /// cannot pass them to a caller.
        /// </summary>
        private async void DownloadCommandExecuteMethod()
        {
            if (!IsNotRunning)
            {
                CancellationTokenSource.Cancel();
                return;
            }

            // A service is built for each run from the current filter model, so edits made since
            // the last run apply.
            var service = new MassDocumentDownloadService(_filterService, _selectedObject, _filterModel);
            
            IsNotRunning = false;
            try
            {
                // This instance is the IProgress sink, so the service's reports arrive in Report.
                await service.MassDocumentDownloadAsync(CancellationTokenSource.Token, this);
                _filterService.PilotDialogService.ShowBalloon(
                    Properties.Resources.ToolbarItem_MassDocumentDownload, 
                    Properties.Resources.MassDocumentDownload_Success,
                    PilotBalloonIcon.Info);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                // Cancellation is ended silently by the empty catch above. A ValvofenException
                // shows its own message, other errors are wrapped in the default template, and
                // both kinds are logged.
                MessageBox.Show(
                    e is ValvofenException ? e.Message : string.Format(Base.Properties.Resources.Exception_Default, e.Message),
                    Properties.Resources.ToolbarItem_MassDocumentDownload,
                    MessageBoxButton.OK, MessageBoxImage.Error);

                Logger.Error(e);
            }

            // Reached after success, failure or cancellation alike. A fresh token is created, the
            // running state is cleared and the bar is reset.
            CancellationTokenSource = new CancellationTokenSource();
            IsNotRunning = true;
            ResetProgress();
        }
        private void ResetProgress()
        {
            ProgressIsIndeterminate = false;
            ProgressMinimum = 0;
            // A maximum of 1 with a value of 0 shows an empty determinate bar until the service
            // sets its own range.
            ProgressMaximum = 1;
            ProgressValue = 0;
            ProgressText = string.Empty;
        }

        public void Report(ProgressReportArgs value)
        {
            // Send blocks the reporting thread until the UI update finishes, so reports are
            // applied one at a time in order.
            _synchronizationContext.Send(
                state =>
                {
                    var args = (ProgressReportArgs)state;

                    // Only members set in args are applied, and a null member keeps the current
                    // value. For example, a report with only Value = 3 moves the bar and keeps the
                    // text and bounds.
                    if (args.IsIndeterminate.HasValue)
                    {
                        ProgressIsIndeterminate = args.IsIndeterminate.Value;
                    }

                    if (args.Text != null)
                    {
                        ProgressText = args.Text;
                    }

                    if (args.Maximum.HasValue)
                    {
                        ProgressMaximum = args.Maximum.Value;
                    }

                    if (args.Minimum.HasValue)
                    {
                        ProgressMinimum = args.Minimum.Value;
                    }

                    if (args.Value.HasValue)
                    {
                        ProgressValue = args.Value.Value;
                    }
                },
                value);
        }
        /// <summary>
        /// Moves the model and the mirror together. The constructor's handler ignores Move, so
        /// without the second call the lists would drift. For example, Move(0, 2) puts the first
        /// column third in both lists.
        /// </summary>
        public void MoveColumnItem(int oldIndex, int newIndex)
        {
            _filterModel.Columns.Move(oldIndex, newIndex);
            Columns.Move(oldIndex, newIndex);
        }

        #region Обработка Binding слайдеров.
        /// <summary>
        /// Called by attribute editors with their own id. The set counts an editor once however
        /// often it reports invalid, and one valid report clears it.
        /// </summary>
        public void ValidationResultCallback(bool isValid, Guid id)
        {
            if (isValid)
            {
                _validationErrors.Remove(id);
            }
            else
            {
                _validationErrors.Add(id);
            }
            DownloadCommand?.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Templates load asynchronously, so the commands that need a selection are re-checked once
        /// loading ends.
        /// </summary>
        private void OnTemplateSlideInModelOnAsyncInitCompleted()
        {
            LoadTemplateCommand?.RaiseCanExecuteChanged();
            RemoveTemplateCommand?.RaiseCanExecuteChanged();
        }
        #endregion
    }
}
