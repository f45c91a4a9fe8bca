namespace Valvofen.Client.Workflow.Properties {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс был автоматически создан при помощи StronglyTypedResourceBuilder
    // класс с помощью таких средств, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX, а затем перезапустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valvofen.Client.Workflow.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture для текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Применить.
        /// </summary>
        public static string Button_ApplyEditor {
            get {
                return ResourceManager.GetString("Button.ApplyEditor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Применить.
        /// </summary>
        public static string Button_ApplyFilters {
            get {
                return ResourceManager.GetString("Button.ApplyFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Закрыть.
        /// </summary>
        public static string Button_Close {
            get {
                return ResourceManager.GetString("Button.Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Закрыть.
        /// </summary>
        public static string Button_CloseEditor {
            get {
                return ResourceManager.GetString("Button.CloseEditor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Закрыть.
        /// </summary>
        public static string Button_CloseFilters {
            get {
                return ResourceManager.GetString("Button.CloseFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Создать.
        /// </summary>
        public static string Button_Create {
            get {
                return ResourceManager.GetString("Button.Create", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Сбросить.
        /// </summary>
        public static string Button_ResetFilters {
            get {
                return ResourceManager.GetString("Button.ResetFilters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Сохранить.
        /// </summary>
        public static string Button_Save {
            get {
                return ResourceManager.GetString("Button.Save", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Атрибуты.
        /// </summary>
        public static string DistributionMatrixPage_Matrix_Column_WorkflowSettingsAttributes_Header {
            get {
                return ResourceManager.GetString("DistributionMatrixPage.Matrix.Column.WorkflowSettingsAttributes.Head" +
                        "er", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Имя выборки.
        /// </summary>
        public static string DistributionMatrixPage_Matrix_Column_WorkflowSettingsName_Header {
            get {
                return ResourceManager.GetString("DistributionMatrixPage.Matrix.Column.WorkflowSettingsName.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Шаблон маршрута.
        /// </summary>
        public static string DistributionMatrixPage_Matrix_Column_WorkflowSettingsTemplate_Header {
            get {
                return ResourceManager.GetString("DistributionMatrixPage.Matrix.Column.WorkflowSettingsTemplate.Header" +
                        "", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Тип выборки.
        /// </summary>
        public static string DistributionMatrixPage_Matrix_Column_WorkflowSettingsType_Header {
            get {
                return ResourceManager.GetString("DistributionMatrixPage.Matrix.Column.WorkflowSettingsType.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Править настройки маршрута.
        /// </summary>
        public static string DistributionMatrixPage_ToolbarItem_Editor_Title {
            get {
                return ResourceManager.GetString("DistributionMatrixPage.ToolbarItem.Editor.Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Фильтры.
        /// </summary>
        public static string DistributionMatrixPage_ToolbarItem_Filter_Title {
            get {
                return ResourceManager.GetString("DistributionMatrixPage.ToolbarItem.Filter.Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Связанные процессы.
        /// </summary>
        public static string DistributionMatrixPage_ToolbarItem_InitiatedWorkflows_Title {
            get {
                return ResourceManager.GetString("DistributionMatrixPage.ToolbarItem.InitiatedWorkflows.Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Поиск локализованного ресурса типа System.Byte[].
        /// </summary>
        public static byte[] Icon_Table {
            get {
                object obj = ResourceManager.GetObject("Icon.Table", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Тип объекта-источника.
        /// </summary>
        public static string InitiatedWorkflowsPage_Matrix_Column_Source_Header {
            get {
                return ResourceManager.GetString("InitiatedWorkflowsPage.Matrix.Column.Source.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Порядок этапа.
        /// </summary>
        public static string InitiatedWorkflowsPage_Matrix_Column_StepOrder_Header {
            get {
                return ResourceManager.GetString("InitiatedWorkflowsPage.Matrix.Column.StepOrder.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Дата назначения задания.
        /// </summary>
        public static string InitiatedWorkflowsPage_Matrix_Column_TaskDateOfAssignment_Header {
            get {
                return ResourceManager.GetString("InitiatedWorkflowsPage.Matrix.Column.TaskDateOfAssignment.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Дата выполнения задания.
        /// </summary>
        public static string InitiatedWorkflowsPage_Matrix_Column_TaskDateOfCompletion_Header {
            get {
                return ResourceManager.GetString("InitiatedWorkflowsPage.Matrix.Column.TaskDateOfCompletion.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Дедлайн задания.
        /// </summary>
        public static string InitiatedWorkflowsPage_Matrix_Column_TaskDeadlineDate_Header {
            get {
                return ResourceManager.GetString("InitiatedWorkflowsPage.Matrix.Column.TaskDeadlineDate.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Описание задания.
        /// </summary>
        public static string InitiatedWorkflowsPage_Matrix_Column_TaskDescription_Header {
            get {
                return ResourceManager.GetString("InitiatedWorkflowsPage.Matrix.Column.TaskDescription.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Кому поручено.
        /// </summary>
        public static string InitiatedWorkflowsPage_Matrix_Column_TaskExecutor_Header {
            get {
                return ResourceManager.GetString("InitiatedWorkflowsPage.Matrix.Column.TaskExecutor.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Относительный дедлайн (дней).
        /// </summary>
        public static string InitiatedWorkflowsPage_Matrix_Column_TaskRelativeDeadlineDays_Header {
            get {
                return ResourceManager.GetString("InitiatedWorkflowsPage.Matrix.Column.TaskRelativeDeadlineDays.Header" +
                        "", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Состояние задания.
        /// </summary>
        public static string InitiatedWorkflowsPage_Matrix_Column_TaskState_Header {
            get {
                return ResourceManager.GetString("InitiatedWorkflowsPage.Matrix.Column.TaskState.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Заголовок задания.
        /// </summary>
        public static string InitiatedWorkflowsPage_Matrix_Column_TaskTitle_Header {
            get {
                return ResourceManager.GetString("InitiatedWorkflowsPage.Matrix.Column.TaskTitle.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Состояние процесса.
        /// </summary>
        public static string InitiatedWorkflowsPage_Matrix_Column_WorkflowState_Header {
            get {
                return ResourceManager.GetString("InitiatedWorkflowsPage.Matrix.Column.WorkflowState.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Заголовок процесса.
        /// </summary>
        public static string InitiatedWorkflowsPage_Matrix_Column_WorkflowTitle_Header {
            get {
                return ResourceManager.GetString("InitiatedWorkflowsPage.Matrix.Column.WorkflowTitle.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Выборки.
        /// </summary>
        public static string Tab_DistributionMatrix {
            get {
                return ResourceManager.GetString("Tab.DistributionMatrix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Матрица распределений.
        /// </summary>
        public static string ToolbarItem_DistributionMatrix {
            get {
                return ResourceManager.GetString("ToolbarItem.DistributionMatrix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Связанные процессы.
        /// </summary>
        public static string ToolbarItem_RelatedWorkflows {
            get {
                return ResourceManager.GetString("ToolbarItem.RelatedWorkflows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Атрибут.
        /// </summary>
        public static string WorkflowSettingsWindow_AttributesColumn_Attribute_Header {
            get {
                return ResourceManager.GetString("WorkflowSettingsWindow.AttributesColumn.Attribute.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Значение.
        /// </summary>
        public static string WorkflowSettingsWindow_AttributesColumn_Value_Header {
            get {
                return ResourceManager.GetString("WorkflowSettingsWindow.AttributesColumn.Value.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Атрибуты.
        /// </summary>
        public static string WorkflowSettingsWindow_AttributesSection {
            get {
                return ResourceManager.GetString("WorkflowSettingsWindow.AttributesSection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Создать настройки маршрута.
        /// </summary>
        public static string WorkflowSettingsWindow_Create {
            get {
                return ResourceManager.GetString("WorkflowSettingsWindow.Create", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Настройки маршрута с именем &apos;{0}&apos; уже существуют.
        /// </summary>
        public static string WorkflowSettingsWindow_Create_Exists {
            get {
                return ResourceManager.GetString("WorkflowSettingsWindow.Create.Exists", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Правка настроек.
        /// </summary>
        public static string WorkflowSettingsWindow_Edit {
            get {
                return ResourceManager.GetString("WorkflowSettingsWindow.Edit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Понятие. Необходимо доработать CommonSearch, чтобы на противоположной стороне связи можно было искать по типу.
        /// </summary>
        public static string WorkflowSettingsWindow_Events_Change {
            get {
                return ResourceManager.GetString("WorkflowSettingsWindow.Events.Change", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Находит локализованную строку, похожую на Создание нового объекта в файловом хранилище.
        /// </summary>
        public static string WorkflowSettingsWindow_Events_Create {
            get {
                return ResourceManager.GetString("WorkflowSettingsWindow.Events.Create", resourceCulture);
            }
        }
    }
}
