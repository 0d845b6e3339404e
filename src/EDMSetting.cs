/*
 * Numbers default settings with consecutive codes 0x00 to 0x16 rather than single bits. Despite
 * the Flags attribute, ORing two members yields another member; for example 0x01 | 0x02 gives
 * 0x03, DEFAULT_Search_Timeout.
 */
using System;

namespace DM2WebDB
{
    [Flags]
    public enum EDMSetting
    {
        DEFAULT_Max_number_of_queries_per_user = 0x00,
        DEFAULT_Max_number_of_result_sets_per_user = 0x01,
        DEFAULT_Number_of_results_per_page_in_result_set = 0x02,
        DEFAULT_Search_Timeout = 0x03,
        DEFAULT_Results_Polling_Interval = 0x04,
        DEFAULT_Number_of_results_per_page_in_Search_results = 0x05,
        DEFAULT_Switch_to_Review_set_upon_item_add = 0x06,
        DEFAULT_End_user_based_security = 0x07,
        DEFAULT_Show_Email_Advanced_search_tabs = 0x08,
        DEFAULT_Show_File_Advanced_search_tabs = 0x09,
        /// <summary>
        /// From 0x0A on, the order differs from EDMUserPreference, where Default_search_tab_to_show
        /// is 0x0F and Allow_emails_export_to_PST is 0x0A. A numeric cast between the two enums
        /// therefore lands on a different setting.
        /// </summary>
        DEFAULT_Default_search_tab_to_show = 0x0A,
        DEFAULT_Allow_emails_export_to_PST = 0x0B,
        DEFAULT_Enable_Document_Highlighting = 0x0C,
        DEFAULT_Enable_Search_Option = 0x0D,
        DEFAULT_Enable_Browse_Option = 0x0E,
        DEFAULT_Enable_MyContents_Option = 0x0F,
        DEFAULT_Disable_End_User_Setting = 0x10,
        RESTORE_OFFSET_SYNC_OPTION = 0x11,
        CREATE_DATASOURCE_FOR_REVIEWSET = 0x12,
        ENABLE_ENDUSER_SPECIAL_SEARCH_CRITERIA = 0x13,
        EnableEndUserTagging = 0x14,
        EnableTagValuePush = 0x15,
        EnableQueryFacet = 0x16,
    };
}
