/*
 * Declares tag reads, saves and edits, plus bulk adding and removing of tags on a container's
 * items.
 */
using System.Collections;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;

namespace DM2WebDB.dmInterface
{
    public interface IdmTagging
    {
        object getTagInfo(object tagsReqXML);
        TagOperationResp SaveTag(TagOperationReq tagOperationRequest);

        /// <summary>
        /// The all-items variants take no item list, while the selected-items variants also take a
        /// dataFilePath. All four share syncWithCI, cloudId and forceSync.
        /// </summary>
        bool AddTagsOnAllItems(string containerID, string userID, ArrayList tagGUIDList, bool syncWithCI, int cloudId, bool forceSync);
        bool RemoveTagsOnAllItems(string containerID, string userID, ArrayList tagGUIDList, bool syncWithCI, int cloudId, bool forceSync);
        
        bool AddTagsOnSelectedItems(string containerID, string userID, string dataFilePath, ArrayList tagGUIDList, bool syncWithCI, int cloudId, bool forceSync);
        bool RemoveTagsOnSelectedItems(string containerID, string userID, string dataFilePath, ArrayList tagGUIDList, bool syncWithCI, int cloudId, bool forceSync);

        object ModifyTag(object tagOperation);
    }
}
