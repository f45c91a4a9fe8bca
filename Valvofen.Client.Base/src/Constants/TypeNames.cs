/*
 * String constants holding type names, used to refer to object types by a single shared spelling.
 * Being const, their values are compiled into callers, so renaming a value takes effect only after
 * callers are rebuilt.
 */
namespace Valvofen.Client.Base.Constants
{
    public static class TypeNames
    {
        public const string DOCUMENT_REMARK_FOLDER = "doc_remarksFolder";
        public const string DOCUMENT_REMARK = "doc_remark";
        public const string DOCUMENT_ISSUE = "doc_issue";
        public const string REFERENCE_BOOKS = "referencebook_folder"; // Справочники
        public const string VALVOFEN_DOCUMENT_CRS = "valvofen_document_crs";
        public const string VALVOFEN_DOCUMENT_TRM = "valvofen_document_trm";
        /// <summary>
        /// The constant name and its value differ here ("valvofen_filter_template"), as they do for
        /// REFERENCE_BOOKS and VALVOFEN_MDR_TABLE_CONFIGURATION; the value is what identifies the
        /// type.
        /// </summary>
        public const string VALVOFEN_DOCUMENT_EXPORT_CONFIGURATION = "valvofen_filter_template";
        public const string VALVOFEN_EXCEL_TEMPLATE = "valvofen_excel_template";
        public const string VALVOFEN_WORKFLOW_TRIGGERS_FOLDER = "valvofen_workflow_triggers_folder";
        public const string VALVOFEN_WORKFLOW_TRIGGER = "valvofen_workflow_trigger";
        public const string VALVOFEN_EMAIL_TEMPLATE = "valvofen_email_template";
        public const string VALVOFEN_MDR_TABLE_CONFIGURATION = "valvofen_mdr_template";
    }
}
