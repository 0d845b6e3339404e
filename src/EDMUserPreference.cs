/*
 * Numbers per-user preferences with 51 consecutive codes, 0x00 to 0x32. Although the enum is
 * marked Flags, each member is one code, and ORing two members gives the value of an unrelated
 * member. The members cover search limits and paging, UI control state, facet counts, search
 * engine choice and alternate restore location settings.
 */
using System;

namespace DM2WebDB
{
    [Flags]
    public enum EDMUserPreference
    {
        Max_number_of_queries_per_user = 0x00,
        Max_number_of_result_sets_per_user = 0x01,
        Number_of_results_per_page_in_result_set = 0x02,
        Search_Timeout = 0x03,
        Results_Polling_Interval = 0x04,
        Number_of_results_per_page_in_Search_results = 0x05,
        Switch_to_Review_set_upon_item_add = 0x06,
        End_user_based_security = 0x07,
        Show_Email_Advanced_search_tabs = 0x08,
        Show_File_Advanced_search_tabs = 0x09,
        /// <summary>
        /// Allow_emails_export_to_PST is 0x0A here, but 0x0A is DEFAULT_Default_search_tab_to_show
        /// in EDMSetting, so values cannot be cast between the two enums.
        /// </summary>
        Allow_emails_export_to_PST = 0x0A,
        Enable_Document_Highlighting = 0x0B,
        Enable_Search_Option = 0x0C,
        Enable_Browse_Option = 0x0D,
        Enable_MyContents_Option = 0x0E,
        Default_search_tab_to_show = 0x0F,
        Display_Original_Email_Fields_Option = 0x10,
        Default_Query_Language = 0x11,
        Default_Search_Engine = 0x12,
        Default_Advanced_search_tabs = 0x13,
        SearchAllVerRB = 0x14,
        QueryLangList = 0x15,
        ContentIndexingJobsCheckBox = 0x16,
        BackupJobsCheckBox = 0x17,
        EnableFailedFileCB = 0x18,
        ApptypTree = 0x19,
        DataOwnedByDrpDownList = 0x1A,
        ExpandGrpsChkBx = 0x1B,
        SearchEmailCB = 0x1C,
        DateDropDown = 0x1D,
        EmailTree = 0x1E,
        FileTree = 0x1F,
        SearchFileCB = 0x20,
        timeList = 0x21,
        dateRangeList = 0x22,
        DropDownList1 = 0x23,
        Auto_Redirect_after_adding_items_to_result_set = 0x24,
        Show_ToMyMailBox = 0x25,
        /// <summary>
        /// The seven facet count members run from 0x26 to 0x2C, one per facet field.
        /// </summary>
        MODIFIEDTIME_FACET_COUNT = 0x26,
        SIZEINKB_FACET_COUNT = 0x27,
        CLIENTID_FACET_COUNT = 0x28,
        EXT_NAME_FACET_COUNT = 0x29,
        EMAIL_FROM_STRING_FACET_COUNT = 0x2A,
        CUSTODIAN_FACET_COUNT = 0x2B,
        FOLDER_PATH_FACET_COUNT = 0x2C,
        Auto_Detect_Search_Engine = 0x2D,
        EndUser_Special_Search_Criteria = 0x2E,
        Configure_End_User_Search_Engine = 0x2F,
        /// <summary>
        /// The three alternate web server restore members, 0x30 to 0x32, end the list, so a new
        /// member would take 0x33.
        /// </summary>
        AlternateWebServerRestoreLocation = 0x30,
        AlternateWebServerRestoreUserName = 0x31,
        AlternateWebServerRestorePassword = 0x32,
    };
}
