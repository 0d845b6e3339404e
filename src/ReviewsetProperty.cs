/*
 * Supplies fixed string keys for review-set properties: data source, handler and deduplication
 * fields, plus separate data source and handler keys for the email network and conversation
 * thread.
 */
namespace DM2WebDB
{
    public class ReviewsetProperty
    {
        public ReviewsetProperty() { }

        /// <summary>
        /// Each key's value is spelled exactly as its field name.
        /// </summary>
        public static readonly string DataSourceId = "DataSourceId";
        public static readonly string HandlerId = "HandlerId";
        public static readonly string DeduplicateFields = "DeduplicateFields";

        // For email network
        public static readonly string EmailNetworkDataSourceId = "EmailNetworkDataSourceId";
        public static readonly string EmailNetworkHandlerId = "EmailNetworkHandlerId";

        // For Conversation thread
        public static readonly string ConversationDataSourceId = "ConversationDataSourceId";
        public static readonly string ConversationHandlerId = "ConversationHandlerId";

    }
}
