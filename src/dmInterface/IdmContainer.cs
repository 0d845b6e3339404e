/*
 * Declares container operations: listing, creating, deleting, access checks, sharing, counts and
 * capability. Most members take and return object, so callers pass request and response messages
 * without typed signatures.
 */
using System.Data.Common;
using DM2ContentIndexingDataContract;
using DM2ContentIndexingMsg;

namespace DM2WebDB.dmInterface
{
    public interface IdmContainer
    {
        object GetContainerList(object containerReq);
        object CreateContainerReq(object createContainerReq);
        object DeleteContainerReq(object deleteContainerReq);
        /// <summary>
        /// Checks a user's access of a given Container_Access type on one container and entity
        /// type.
        /// </summary>
        bool checkContainerAcces(string userGuid, int containerId, int entityType, dmContainer.Container_Access accessType);
        object getSharedUserAndGroupsOnEntity(object req);
        object setSharedUserAndGroupsOnEntity(object req);
        object getUserAndUserGroupsForSharing(object req, SiteMode mode);
        int GetContainerCount(int entityType, string userGuid);
        long GetContainerCapability(string userGUID);
    }
}
