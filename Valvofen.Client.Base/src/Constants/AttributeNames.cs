/*
 * String constants naming object attributes, so code that reads or writes an attribute shares one
 * spelling instead of repeating literals. Because they are const, each value is copied into
 * calling assemblies at compile time, so a changed value takes effect there only after those
 * assemblies are rebuilt. Every value in the class is distinct, so no two constants address the
 * same attribute.
 */
namespace Valvofen.Client.Base.Constants
{
    public static class AttributeNames
    {
        /// <summary>
        /// Values in this first group are camelCase, unlike the snake_case values further down; for
        /// example, DATE_OF_ASSIGNMENT is "dateOfAssignment" while DATE_OF_SIGNING is
        /// "date_of_signing". A lookup has to use the value exactly as written, whatever the
        /// constant name suggests.
        /// </summary>
        public const string EXECUTOR = "executor";
        public const string TITLE = "title";
        public const string ORDER = "order";
        public const string DESCRIPTION = "description";
        public const string STATE = "state";
        public const string DEADLINE_DATE = "deadlineDate";
        public const string RELATIVE_DEADLINE_DAYS = "relativeDeadlineDays";
        /// <summary>
        /// This name and DEADLINE_DATE and RELATIVE_DEADLINE_DAYS are three separate keys; nothing
        /// in this class builds one from another.
        /// </summary>
        public const string DEADLINE_DATE_RELATIVE_FOR_TEMPLATE = "deadlineDateRelativeForTemplate";

        public const string ANNOTATION = "annotation";
        public const string TEXT = "text";
        public const string DATE_OF_ASSIGNMENT = "dateOfAssignment";
        public const string DATE_OF_COMPLETION = "dateOfCompletion";

        /// <summary>
        /// From here on, values are lower snake_case. ANNOTATION_VERSION is its own key,
        /// "annotation_version", and is not ANNOTATION with a suffix added at run time. The REF_
        /// constants keep the "ref_" prefix in the value too, so a lookup must use the full string,
        /// such as "ref_contract".
        /// </summary>
        public const string ANNOTATION_VERSION = "annotation_version";
        public const string DOCUMENT_TYPE = "document_type";
        public const string SHEET_NUMBER = "sheet_number";
        public const string NAME = "name";
        public const string REF_CONTRACT = "ref_contract";
        public const string REF_SECTION = "ref_section";
        public const string REF_SUBSECTION = "ref_subsection";
        public const string REF_DESIGN_STAGE = "ref_design_stage";
        public const string REF_TITLE = "ref_title";

        public const string CODE = "code";
        public const string EMAIL = "email";
        public const string DATE_OF_SIGNING = "date_of_signing";
        /// <summary>
        /// The RU_ and EN_ pairs are four separate attribute names; this class does nothing to
        /// choose between them by language.
        /// </summary>
        public const string RU_CODE = "ru_code";
        public const string RU_NAME = "ru_name";
        public const string EN_CODE = "en_code";
        public const string EN_NAME = "en_name";
        public const string NOTE = "note";

        public const string JSON_DATA = "json_data";

        public const string TEXT_OF_LETTER = "text_of_letter";
        public const string NAME_OF_RECIPIENT = "name_of_recipient";
        public const string RECIPIENT_EMAIL = "recipient_email";
        /// <summary>
        /// TYPE ("type") and DOCUMENT_TYPE ("document_type") are different keys and cannot stand in
        /// for each other.
        /// </summary>
        public const string TYPE = "type";
        public const string ANSWER = "answer";
        public const string ANSWER_DATE = "answer_date";
        public const string ANSWER_AUTHOR = "answer_author";
        public const string REVISION = "revision";
        public const string PLANNED_COMPLETION_DATE = "planned_completion_date";
        public const string ACTUAL_COMPLETION_DATE = "actual_completion_date";
        public const string PROGRESS = "progress";
        public const string REF_WORKING_DOCUMENTATION_STAMP = "ref_working_documentation_stamp";
        public const string NUMBER = "number";
        public const string REF_FROM_COMPANY = "ref_from_company";
        public const string REF_TO_COMPANY = "ref_to_company";
        public const string DEPARTURE_DATE = "departure_date";
        public const string DATE_OF_RECEIPT = "date_of_receipt";

        public const string TEMPLATE = "template";

        public const string CONFIGURATION = "configuration";

        /// <summary>
        /// This group holds paired *_PLAN and *_FACT names, each a separate attribute. For example,
        /// START_PLAN is "start_plan" and START_FACT is "start_fact".
        /// </summary>
        public const string RELEVANCE = "relevance";
        public const string MARK = "mark";
        public const string DOCUMENTATION_ISSUANCE = "documentation_issuance";
        public const string CHANGE_NUMBER = "change_number";
        public const string TITLE_NUMBER = "title_number";
        public const string PROJECT_STAGE = "project_stage";
        public const string P6_ID = "p6_id";
        public const string DISCIPLINE = "discipline";
        public const string DOCUMENTATION_DEVELOPER = "documentation_developer";
        public const string DOCUMENTATION_PHASE = "documentation_phase";
        public const string LANGUAGE = "language";
        public const string PAGE_FORMAT = "page_format";
        public const string START_PLAN = "start_plan";
        public const string START_FACT = "start_fact";
        public const string CUSTOMER_PLAN = "customer_plan";
        public const string CUSTOMER_FACT = "customer_fact";
        public const string CUSTOMER_COORDINATION_PLAN = "customer_coordination_plan";
        public const string CUSTOMER_COORDINATION_FACT = "customer_coordination_fact";
        public const string ARCHIVE_PLAN = "archive_plan";
        public const string ARCHIVE_FACT = "archive_fact";
        public const string RESPONSIBLE = "responsible";

        /// <summary>
        /// Like every constant here, these hold only key names; the class defines no value types or
        /// defaults for the attributes they name.
        /// </summary>
        public const string FIRST_CODE = "first_code";
        public const string PERSON = "person";
        public const string TABLE_START_ROW = "table_start_row";
        public const string EVENTS = "events";
    }
}
