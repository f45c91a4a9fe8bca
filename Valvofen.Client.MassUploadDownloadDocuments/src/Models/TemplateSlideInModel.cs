/*
 * Keeps the list of templates for the parent object's type, together with the current selection.
 * The constructor starts an async load through FilterService, selects the first template that
 * comes back and then raises AsyncInitCompleted. The create, update and remove methods pass the
 * work to FilterService or to the template, then update the collection and the selection to match.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Ascon.Pilot.SDK;
using Valvofen.Client.MassUploadDownloadDocuments.Services;
using Prism.Mvvm;

namespace Valvofen.Client.MassUploadDownloadDocuments.Models
{
    public class TemplateSlideInModel : BindableBase
    {
        /// <summary>
        /// Raised once, after the initial template load has filled Templates.
        /// </summary>
        public delegate void AsyncInitCompletedEventHandler();
        public event AsyncInitCompletedEventHandler AsyncInitCompleted;
        protected virtual void OnAsyncInitCompleted()
        {
            this.AsyncInitCompleted?.Invoke();
        }
        
        private readonly FilterService _filterService;
        private readonly string _parentTypeName;

        public ObservableCollection<TemplateModel> Templates { get; } = new ObservableCollection<TemplateModel>();

        private TemplateModel _selectedTemplate;
        private string _templateName;

        public string TemplateName
        {
            get => _templateName;
            set
            {
                _templateName = value;
                RaisePropertyChanged(nameof(TemplateName));
            }
        }
        public TemplateModel SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                _selectedTemplate = value;
                RaisePropertyChanged(nameof(SelectedTemplate));
            }
        }

        public TemplateSlideInModel(FilterService filterService, IDataObject parent)
        {
            _filterService = filterService;
            // Only the parent's type name is kept, and every FilterService call is scoped by it.
            _parentTypeName = parent.Type.Name;

            // This call is not awaited, so the constructor returns with Templates still empty. A
            // handler attached after the load completes misses the event.
            InitAsync();
        }

        private async void InitAsync()
        {
            Templates.AddRange(await _filterService.LoadTemplates(_parentTypeName));
            // Stays null when no templates were loaded.
            SelectedTemplate = Templates.FirstOrDefault();
            this.OnAsyncInitCompleted();
        }

        public void CreateTemplate(FilterModel filterModel)
        {
            // Uses whatever TemplateName is set at call time as the new template's name.
            var template = _filterService.CreateTemplate(_parentTypeName, _templateName, filterModel);
            Templates.Add(template);
            SelectedTemplate = template;
        }

        public void UpdateTemplate(FilterModel filterModel, TemplateModel templateModel)
        { 
            templateModel.UpdateTemplate(_filterService, filterModel);
            // Makes the updated template the selection when it was not selected already.
            if (!templateModel.Equals(_selectedTemplate))
                SelectedTemplate = templateModel;
        }

        public void RemoveSelectedTemplate()
        {
            // Throws NullReferenceException when nothing is selected. After removal,
            // SelectedTemplate still refers to the removed item.
            _selectedTemplate.RemoveTemplate(_filterService);
            Templates.Remove(_selectedTemplate);
        }
    }
}
