namespace DM2WebDB
{
    /// <summary>
    /// Internal struct; being a value type, copies do not share changes.
    /// </summary>
    struct ObjectStoreDetails
    {
        public bool isCaseSensitive; // path is case sensitive or not
        public string delimiter; // server side delimiter
        /// <summary>
        /// Upper bound on objects per delete call, so bulk deletes must be split into batches of at
        /// most this size.
        /// </summary>
        public int bulkDeletedhreshold; // how many objects can be deleted in one web service API call

        public AppMsg.VMDetails vmDetails;
    }

}
