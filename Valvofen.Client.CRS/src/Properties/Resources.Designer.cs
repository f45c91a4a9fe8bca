namespace Valvofen.Client.CRS.Properties {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Valvofen.Client.CRS.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string Annotation_Issue_DeadlineDate_Header {
            get {
                return ResourceManager.GetString("Annotation.Issue.DeadlineDate.Header", resourceCulture);
            }
        }
        
        public static string Exception_ExcelRowNumber {
            get {
                return ResourceManager.GetString("Exception.ExcelRowNumber", resourceCulture);
            }
        }
        
        public static string Exception_InvalidXlsxFile {
            get {
                return ResourceManager.GetString("Exception.InvalidXlsxFile", resourceCulture);
            }
        }
        
        public static string ExportCommentsToPDF_Success {
            get {
                return ResourceManager.GetString("ExportCommentsToPDF.Success", resourceCulture);
            }
        }
        
        public static string GenerateCRS_Success {
            get {
                return ResourceManager.GetString("GenerateCRS.Success", resourceCulture);
            }
        }
        
        public static string GenerateCRSWindow_CloseButton {
            get {
                return ResourceManager.GetString("GenerateCRSWindow.CloseButton", resourceCulture);
            }
        }
        
        public static string GenerateCRSWindow_OkButton {
            get {
                return ResourceManager.GetString("GenerateCRSWindow.OkButton", resourceCulture);
            }
        }
        
        public static byte[] Icon_ExportCommentsToPDF {
            get {
                object obj = ResourceManager.GetObject("Icon.ExportCommentsToPDF", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Icon_File_Earmark_Arrow_Down {
            get {
                object obj = ResourceManager.GetObject("Icon.File.Earmark.Arrow.Down", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static byte[] Icon_File_Earmark_Arrow_Up {
            get {
                object obj = ResourceManager.GetObject("Icon.File.Earmark.Arrow.Up", resourceCulture);
                return ((byte[])(obj));
            }
        }
        
        public static string ToolbarItem_ExportCommentsToPDF {
            get {
                return ResourceManager.GetString("ToolbarItem.ExportCommentsToPDF", resourceCulture);
            }
        }
        
        public static string ToolbarItem_GenerateCRS {
            get {
                return ResourceManager.GetString("ToolbarItem.GenerateCRS", resourceCulture);
            }
        }
        
        public static string ToolbarItem_UpdateComments {
            get {
                return ResourceManager.GetString("ToolbarItem.UpdateComments", resourceCulture);
            }
        }
        
        public static string UpdateComments_Status_Created {
            get {
                return ResourceManager.GetString("UpdateComments.Status.Created", resourceCulture);
            }
        }
        
        public static string UpdateComments_Status_DocumentNotContainIssue {
            get {
                return ResourceManager.GetString("UpdateComments.Status.DocumentNotContainIssue", resourceCulture);
            }
        }
        
        public static string UpdateComments_Status_DocumentNotFound {
            get {
                return ResourceManager.GetString("UpdateComments.Status.DocumentNotFound", resourceCulture);
            }
        }
        
        public static string UpdateComments_Status_GraphicsMacroMissing {
            get {
                return ResourceManager.GetString("UpdateComments.Status.GraphicsMacroMissing", resourceCulture);
            }
        }
        
        public static string UpdateComments_Status_IncorrectIssueType {
            get {
                return ResourceManager.GetString("UpdateComments.Status.IncorrectIssueType", resourceCulture);
            }
        }
        
        public static string UpdateComments_Status_IssueDeleted {
            get {
                return ResourceManager.GetString("UpdateComments.Status.IssueDeleted", resourceCulture);
            }
        }
        
        public static string UpdateComments_Status_MissingValuesForCommentAttributes {
            get {
                return ResourceManager.GetString("UpdateComments.Status.MissingValuesForCommentAttributes", resourceCulture);
            }
        }
        
        public static string UpdateComments_Status_Unpublished {
            get {
                return ResourceManager.GetString("UpdateComments.Status.Unpublished", resourceCulture);
            }
        }
        
        public static string UpdateComments_Status_Updated {
            get {
                return ResourceManager.GetString("UpdateComments.Status.Updated", resourceCulture);
            }
        }
        
        public static string UpdateComments_Success {
            get {
                return ResourceManager.GetString("UpdateComments.Success", resourceCulture);
            }
        }
        
        public static string Window_ExportCommentsToPDF_ClosingConfirmation {
            get {
                return ResourceManager.GetString("Window.ExportCommentsToPDF.ClosingConfirmation", resourceCulture);
            }
        }
        
        public static string Window_ExportCommentsToPDF_ProgressOfExecution {
            get {
                return ResourceManager.GetString("Window.ExportCommentsToPDF.ProgressOfExecution", resourceCulture);
            }
        }
        
        public static string Window_GenerateCRS_ClosingConfirmation {
            get {
                return ResourceManager.GetString("Window.GenerateCRS.ClosingConfirmation", resourceCulture);
            }
        }
        
        public static string Window_UpdateComments_ClosingConfirmation {
            get {
                return ResourceManager.GetString("Window.UpdateComments.ClosingConfirmation", resourceCulture);
            }
        }
    }
}
