namespace Valvofen.Client.ImportReferenceBooks.Properties {
    using System;
    
    
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или заново постройте свой VS-проект.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, используемый этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valvofen.Client.ImportReferenceBooks.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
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
        ///   Ищет локализованную строку, похожую на Закрыть.
        /// </summary>
        public static string Button_Close {
            get {
                return ResourceManager.GetString("Button.Close", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ok.
        /// </summary>
        public static string Button_Ok {
            get {
                return ResourceManager.GetString("Button.Ok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ...
        /// </summary>
        public static string Button_SelectFile {
            get {
                return ResourceManager.GetString("Button.SelectFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Справочник успешно экспортирован.
        /// </summary>
        public static string ExportReferenceBooks_Success {
            get {
                return ResourceManager.GetString("ExportReferenceBooks.Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованный ресурс типа System.Byte[].
        /// </summary>
        public static byte[] Icon_ExportReferenceBook {
            get {
                object obj = ResourceManager.GetObject("Icon.ExportReferenceBook", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Ищет локализованный ресурс типа System.Byte[].
        /// </summary>
        public static byte[] Icon_ImportReferenceBook {
            get {
                object obj = ResourceManager.GetObject("Icon.ImportReferenceBook", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Создано.
        /// </summary>
        public static string ImportReferenceBooks_Status_Created {
            get {
                return ResourceManager.GetString("ImportReferenceBooks.Status.Created", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновлено.
        /// </summary>
        public static string ImportReferenceBooks_Status_Updated {
            get {
                return ResourceManager.GetString("ImportReferenceBooks.Status.Updated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Справочник успешно импортирован.
        /// </summary>
        public static string ImportReferenceBooks_Success {
            get {
                return ResourceManager.GetString("ImportReferenceBooks.Success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Экспортировать справочник.
        /// </summary>
        public static string MenuItem_ExportReferenceBooks {
            get {
                return ResourceManager.GetString("MenuItem.ExportReferenceBooks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Импортировать справочник.
        /// </summary>
        public static string MenuItem_ImportReferenceBooks {
            get {
                return ResourceManager.GetString("MenuItem.ImportReferenceBooks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Строка с макросами не указана или указана неверно.
        /// </summary>
        public static string Validation_RowNumberWithMacros {
            get {
                return ResourceManager.GetString("Validation.RowNumberWithMacros", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Справочник еще не сохранен. Выйти без сохранения?.
        /// </summary>
        public static string Window_ExportReferenceBooks_ClosingConfirmation {
            get {
                return ResourceManager.GetString("Window.ExportReferenceBooks.ClosingConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Справочник еще не импортирован. Выйти без импорта?.
        /// </summary>
        public static string Window_ImportReferenceBooks_ClosingConfirmation {
            get {
                return ResourceManager.GetString("Window.ImportReferenceBooks.ClosingConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Типы справочников.
        /// </summary>
        public static string Window_ImportReferenceBooks_ComboBox_ReferenceBooks_Header {
            get {
                return ResourceManager.GetString("Window.ImportReferenceBooks.ComboBox.ReferenceBooks.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл Excel с макросами.
        /// </summary>
        public static string Window_ImportReferenceBooks_TextBox_ExcelFilePath_Header {
            get {
                return ResourceManager.GetString("Window.ImportReferenceBooks.TextBox.ExcelFilePath.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Номер строки с макросами.
        /// </summary>
        public static string Window_ImportReferenceBooks_TextBox_RowNumberWithMacros_Header {
            get {
                return ResourceManager.GetString("Window_ImportReferenceBooks.TextBox.RowNumberWithMacros.Header", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Листы.
        /// </summary>
        public static string Window_ImportReferenceBooks_TextBox_Sheets_Header {
            get {
                return ResourceManager.GetString("Window.ImportReferenceBooks.TextBox.Sheets.Header", resourceCulture);
            }
        }
    }
}
