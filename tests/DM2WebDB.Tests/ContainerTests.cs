/*
 * Tests container lookups and access checks with no database server reachable. The cache-backed
 * tests seed CacheImpl under GUIDs or random ids, then use AnyCommandWith to show that no database
 * command carried those values. The access tests check which procedure each access kind calls and
 * that a failed call denies access. The cache key formats of dmContainer are rebuilt here by hand,
 * so these tests break if those formats change.
 */
using System;
using System.Linq;
using DM2WebLib.DM2Cache;
using Xunit;

namespace DM2WebDB.Tests
{
    public class ContainerTests
    {
        private static string Unique()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Returns true only when a single log line both says Executing and contains the value, so
        /// a value that appears only in error or info lines does not count as a database call.
        /// </summary>
        private static bool AnyCommandWith(string log, string value)
        {
            return log.Split('\n').Any(l => l.Contains("Executing") && l.Contains(value));
        }

        [Fact]
        public void ReviewSetListOfAUserSendsItsRequestAndComesBackEmptyWithoutTheServer()
        {
            string userGuid = Unique();
            DM2ContentIndexingDataContract.GetContainersResp resp = null;
            // A failed list request yields an empty response, not null or an exception.
            string log = TestLog.During(() => resp = dmContainer.getContainers(userGuid));
            Assert.NotNull(resp);
            Assert.Empty(resp.containers);
            // The request is sent as XML carrying the user GUID and the ReviewSet entity type.
            Assert.Contains("<userGuid>" + userGuid + "</userGuid><entityType>ReviewSet</entityType>", log);
            Assert.Contains("Error executing : [DM2GetContainerList]", log);
        }

        [Theory]
        [InlineData(dmContainer.Container_Access.VIEW, "sec_canViewDM2EntityType", "@o_canViewEntityType")]
        [InlineData(dmContainer.Container_Access.EDIT, "sec_canEditDM2EntityType", "@o_canEditEntityType")]
        [InlineData(dmContainer.Container_Access.DELETE, "sec_canDeleteDM2EntityType", "@o_canDeleteEntityType")]
        [InlineData(dmContainer.Container_Access.EXECUTE, "sec_canExecuteDM2EntityType", "@o_canExecuteEntityType")]
        [InlineData(dmContainer.Container_Access.MANAGE, "sec_canManageDM2EntityType", "@o_canManageEntityType")]
        [InlineData(dmContainer.Container_Access.RESTORE, "sec_canRestoreDM2EntityType", "@o_canRestoreEntityType")]
        public void EachAccessKindAsksItsOwnProcedureAndIsDeniedWithoutTheServer(dmContainer.Container_Access access, string procedure, string output)
        {
            string userGuid = Unique();
            bool allowed = true;
            // The call, made through dmRestoreBin.instance(), passes entity id 41 before entity
            // type 7, while the command sends type before id. Commcell and user ids go out as 0,
            // and the output parameter is logged at its initial 0.
            string log = TestLog.During(() => allowed = dmRestoreBin.instance().checkContainerAcces(userGuid, 41, 7, access));
            Assert.False(allowed);
            Assert.Contains("Executing [" + procedure + "] with @i_commcellId:[0] , @i_userId:[0] , @i_entityType:[7] , @i_entityId:[41] , @i_userGuid:[" + userGuid + "] , " + output + ":[0]", log);
        }

        [Fact]
        public void AccessIsDeniedWithoutAskingWhenTheKindUserOrTypeIsMissing()
        {
            string userGuid = Unique();
            var container = new dmContainer();
            bool none = true, noUser = true, noType = true;
            string log = TestLog.During(() =>
            {
                // Access kind NONE, an empty user GUID and entity type 0 each return false.
                none = container.checkContainerAcces(userGuid, 41, 7, dmContainer.Container_Access.NONE);
                noUser = container.checkContainerAcces("", 41, 7, dmContainer.Container_Access.VIEW);
                noType = container.checkContainerAcces(userGuid, 41, 0, dmContainer.Container_Access.VIEW);
            });
            Assert.False(none);
            Assert.False(noUser);
            Assert.False(noType);
            // No executed command carries this GUID, so the NONE and type-0 checks were refused
            // before any query.
            Assert.False(AnyCommandWith(log, userGuid));
        }

        [Fact]
        public void MigrationPendingTakesTheCachedGuidAndAsksOnlyForTheMigrationState()
        {
            // An id of 100000 or more keeps the key clear of the small ids other tests cache.
            int containerId = new Random().Next(100000, int.MaxValue);
            string containerGuid = Unique();
            // With the GUID already cached for this id, isMigrationPending skips the id-to-GUID
            // query and goes straight to the state query.
            CacheImpl.Add("CONTAINER_GUID_FOR_ID_" + containerId, containerGuid, CacheImpl.CacheEntity.FIVE_MINUTES);
            bool pending = true;
            string log = TestLog.During(() => pending = new dmContainer().isMigrationPending(containerId));
            // The failed state query reports no pending migration.
            Assert.False(pending);
            Assert.Contains("Executing [SELECT TOP 1 State FROM Migrations_Jobctrl WITH (NOLOCK) WHERE ContainerGuid = @containerGuid] with @containerGuid:[" + containerGuid + "]", log);
            Assert.False(AnyCommandWith(log, "@containerId:[" + containerId + "]"));
        }

        [Fact]
        public void CachedContainersAndSetsAreServedWithoutADatabaseCall()
        {
            var container = new dmContainer();
            int id = new Random().Next(100000, int.MaxValue);
            string guid = Unique(), name = Unique();
            var cached = new DM2ContentIndexingMsg.Container { containerGuid = guid, containerName = name };
            CacheImpl.Add("CONTAINER_GUID_FOR_ID_" + id, guid, CacheImpl.CacheEntity.FIVE_MINUTES);
            // The container itself is keyed by its GUID under the default cache entity.
            CacheImpl.Add("containerns_" + guid, cached);
            CacheImpl.Add("TagSetOfTagId_" + id, cached, CacheImpl.CacheEntity.FIVE_MINUTES);
            // isContainerExists reads a custom entity named Container_{name}_{type}, with type 3
            // here. Inside it, it reads the key UserId followed by the id passed as its third
            // argument, and the stored tuple supplies the out id 12 and the GUID.
            CacheImpl.AddToCustomEntity("UserId" + id, Tuple.Create(12, guid), "Container_" + name + "_3");

            string foundGuid = null;
            DM2ContentIndexingMsg.Container byGuid = null, tagSet = null;
            bool exists = false;
            int existingId = 0;
            string existingGuid = null;
            string log = TestLog.During(() =>
            {
                foundGuid = container.getContainerGuid(id);
                byGuid = container.GetCachedContainer(guid);
                tagSet = container.GetTagSet(id);
                exists = container.isContainerExists(name, 3, id, out existingId, out existingGuid);
            });
            Assert.Equal(guid, foundGuid);
            Assert.Same(cached, byGuid);
            Assert.Same(cached, tagSet);
            Assert.True(exists);
            Assert.Equal(12, existingId);
            Assert.Equal(guid, existingGuid);
            // The ":[" prefix limits the id check to a bracketed parameter value, so the id
            // matching some unrelated number in a line does not count.
            Assert.False(AnyCommandWith(log, guid) || AnyCommandWith(log, name) || AnyCommandWith(log, ":[" + id + "]"));
        }
    }
}
