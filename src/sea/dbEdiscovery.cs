/*
 * Validates arguments and forwards eDiscovery and content-indexing queries to csEdiscovery,
 * creating a fresh csEdiscovery for every call so nothing is kept between calls. Invalid ids or
 * empty requests raise CustomException, mostly with EINVALIDINPUT, before anything is forwarded.
 * The static builders turn client, agent, instance, backupset, subclient and app group ids and
 * names into an AppMsg.Associations. GetAllInstances, GetAllBackupsets and GetAllAgents wrap that
 * in a request carrying user, locale and property level, and serialize it with XMLHelper.encode
 * before forwarding. The other methods pass strings, ids or request objects through as given.
 */
using System;
using System.Collections.Generic;
using DM2WebDB.DorneNia.sea;
using DM2WebLib;
using DM2WebLib.Utils;
using DM2WebLib.DM2Cache;


namespace DM2WebDB.sea {
		/// <summary>
		/// Has no fields, so instances are interchangeable and each method builds its own
		/// csEdiscovery.
		/// </summary>
		public class dbEdiscovery
		{
			public string SetEDiscoveryClientProperties (string request)
			{
				// Null and empty strings are both rejected; whitespace-only text passes through.
				if (string.IsNullOrEmpty(request))
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, "Empty request received");
				}

				return new csEdiscovery().SetEDiscoveryClientProperties(request);
			}

			public Tuple<int, String, String> GetEntityExtractionRulesSet(AppMsg.ListPropertyLevels level, bool getDisabled, int userId, int localeId)
			{
				// Only positive user ids are accepted; 0 and negatives throw, with the value in
				// the message.
				if (userId <= 0)
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, String.Format("Invalid user id: [{0}]", userId));
				}

				return new csEdiscovery().GetEntityExtractionRulesSet(level, getDisabled, userId, localeId);
			}

			public String GetEligibleDCPlans(int userId, int simPackageId, bool contentAnalyzerEnabled, bool entityPolicyEnabled, bool ciPolicyEnabled, ApiMsg.ContentIndexing_Target_App appType)
			{
				if (userId <= 0)
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, String.Format("Invalid user id: [{0}]", userId));
				}
				// Unlike userId, a simPackageId of 0 is allowed; only negatives are rejected.
				if (simPackageId < 0)
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, String.Format("Invalid simPackageId: [{0}]", simPackageId));
				}

				return new csEdiscovery().GetEligibleDCPlans(userId,simPackageId, contentAnalyzerEnabled, entityPolicyEnabled, ciPolicyEnabled, appType);
			}

			public String GetNamedServer(int userId, int localeId, string requestXml)
			{
				if (userId <= 0)
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, String.Format("Invalid user id: [{0}]", userId));
				}
				// A localeId of 0 passes; -1 and below throw, the same range the < 0 checks in
				// other methods enforce.
				if (localeId <= -1)
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, String.Format("Invalid locale id: [{0}]", localeId));
				}
				if (string.IsNullOrEmpty(requestXml))
				{
					// On this path requestXml is null or empty, so the message ends with empty
					// brackets.
					throw new CustomException(ErrorCode.EINVALIDINPUT, "Empty request: [" + requestXml + "]");
				}

				return new csEdiscovery().GetNamedServer( userId,  localeId,  requestXml);
			}

			public String GetClientHierarchy(string request)
			{
				if (string.IsNullOrEmpty(request))
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, "Empty request received");
				}

				return new csEdiscovery().GetClientHierarchy(request);
			}

			public String GetAssociatedEntities(string request)
			{
				if (string.IsNullOrEmpty(request))
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, "Empty request received");
				}

				return new csEdiscovery().GetAssociatedEntities(request);
			}
			
			/// <summary>
			/// Fills a GenericEntity field by field, copying ids only when greater than 0 and names
			/// only when non-empty, so defaulted arguments leave the matching fields unset. For
			/// example, clientId 5, clientName null and instanceId 3 yield an entity with only
			/// clientId 5, instanceId 3 and the type set. The entity type is set in every case, and
			/// a new entity is returned each time.
			/// </summary>
			static public CvEntitiesMsg.GenericEntity getGenericentity(CvEntitiesMsg.EntityType entityType, int clientId, string clientName, int iDataAgentId = 0, string dataAgent = "", int instanceId = 0, string instanceName = "", int backupsetId = 0, string backupsetName = "", int subclientId = 0, string subclientName = "", int appGroupId = 0, string appGroupName = "")
			{
				CvEntitiesMsg.GenericEntity entity = new CvEntitiesMsg.GenericEntity();
				if (clientId > 0)
					entity.clientId = clientId;
				if (!string.IsNullOrEmpty(clientName))
					entity.clientName = clientName;
				if (iDataAgentId >0)
					entity.applicationId = iDataAgentId;
				if (!string.IsNullOrEmpty(dataAgent))
					entity.appName = dataAgent;
				if (instanceId >0)
					entity.instanceId = instanceId;
				if (!string.IsNullOrEmpty(instanceName))
					entity.instanceName = instanceName;
				if (backupsetId > 0)
					entity.backupsetId = backupsetId;
				if (!string.IsNullOrEmpty(backupsetName))
					entity.backupsetName = backupsetName;
				if (subclientId > 0)
					entity.subclientId = subclientId;
				if (!string.IsNullOrEmpty(subclientName))
					entity.subclientName = subclientName;
				if (appGroupId > 0)
					entity.appGroupId = appGroupId;
				if (!string.IsNullOrEmpty(appGroupName))
					entity.appGroupName = appGroupName;
				entity._type_ = entityType;
				return entity;
			}

			/// <summary>
			/// Wraps the one entity built by getGenericentity in a single-element entity list on a
			/// new Associations, the type that GetAllInstances, GetAllBackupsets and GetAllAgents
			/// take as their association argument.
			/// </summary>
			static public AppMsg.Associations GetAssociationEntity(CvEntitiesMsg.EntityType entityType, int clientId, string clientName, int iDataAgentId = 0, string iDataAgent = "", int instanceId = 0, string instanceName = "", int backupsetId = 0, string backupsetName = "", int subclientId = 0, string subclientName = "", int appGroupId = 0, string appGroupName = "")
			{
				AppMsg.Associations association = new AppMsg.Associations();
				List<CvEntitiesMsg.GenericEntity> entityList = new List<CvEntitiesMsg.GenericEntity>();
				CvEntitiesMsg.GenericEntity entity = getGenericentity(entityType, clientId, clientName, iDataAgentId, iDataAgent, instanceId, instanceName, backupsetId, backupsetName, subclientId, subclientName, appGroupId, appGroupName);
				if (entity != null)
					entityList.Add(entity);
				else
					return null;
				association.entity = entityList;
				return association;
			}

			/// <summary>
			/// propLevel is cast straight to ListPropertyLevels with no range check, so any int
			/// reaches the request; 1 is used when it is omitted. The association is placed in the
			/// request as given.
			/// </summary>
			public String GetAllInstances(AppMsg.Associations association, int userId, int localeId, int propLevel=1)
			{
				AppMsg.GetInstancePropertiesRequest getInstPropReq = new AppMsg.GetInstancePropertiesRequest()
				{
					processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo()
					{
						user = new CvEntitiesMsg.UserEntity() { userId = userId},
						locale = new CvEntitiesMsg.LocaleEntity() { localeId = localeId }
					},
					filterOptions = new AppMsg.ListOptions()
					{
						propertyLevel = (AppMsg.ListPropertyLevels)propLevel
					},
					association = association
				};

				// XMLHelper.encode serializes the whole request object into the string handed to
				// csEdiscovery.
				string request_xml = DM2WebLib.XMLHelper.encode(getInstPropReq);

				return new csEdiscovery().GetAllInstances(request_xml);
			}
			
			/// <summary>
			/// excludeHiddenBackupsets is a tri-state. -1, the default, leaves the entity flags
			/// untouched. 0 sets flags.exclude to false, and any other value sets it to true; for
			/// example, 2 gives exclude = true.
			/// </summary>
			public String GetAllBackupsets(AppMsg.Associations association, int userId, int localeId, int excludeHiddenBackupsets= -1, int propLevel=1)
			{
				AppMsg.GetBackupsetPropertiesRequest getBackupsetPropReq = new AppMsg.GetBackupsetPropertiesRequest()
				{
					processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo()
					{
						user = new CvEntitiesMsg.UserEntity() { userId = userId},
						locale = new CvEntitiesMsg.LocaleEntity() { localeId = localeId }
					},
					filterOptions = new AppMsg.ListOptions()
					{
						propertyLevel = (AppMsg.ListPropertyLevels)propLevel
					},
					association = association
				};
				
				// request and getBackupsetPropReq are the same object, and request.association is
				// the caller's association. Setting flags below therefore also changes the
				// caller's first entity.
				AppMsg.GetBackupsetPropertiesRequest request = getBackupsetPropReq;
				if (excludeHiddenBackupsets != -1)
				{
					// When excludeHiddenBackupsets is not -1, the association and its entity list
					// must be non-null with at least one entry, since entity[0] is read directly.
					// Flags is created on demand, so only exclude is changed.
					if (request.association.entity[0].flags == null)
					{
						request.association.entity[0].flags = new CvEntitiesMsg.EntityFlags();
					}
	
					if (excludeHiddenBackupsets == 0)
					{
						request.association.entity[0].flags.exclude = false;
					}
					else
					{
						request.association.entity[0].flags.exclude = true;
					}
				}
				string request_xml = DM2WebLib.XMLHelper.encode(request);

				return new csEdiscovery().GetAllBackupsets(request_xml);
			}
			
			/// <summary>
			/// Builds the same kind of request as GetAllInstances, but propertyLevel is required
			/// and comes second, before userId and localeId.
			/// </summary>
			public string GetAllAgents(AppMsg.Associations associations, int propertyLevel, int userId, int localeId)
			{
				AppMsg.GetAgentPropertiesRequest iGetAgentPropertiesIn = new AppMsg.GetAgentPropertiesRequest
				{
					association = associations,
					filterOptions = new AppMsg.ListOptions { propertyLevel = (AppMsg.ListPropertyLevels)propertyLevel},
					processinginstructioninfo = new CvEntitiesMsg.ProcessingInstructionInfo
					{
						user = new CvEntitiesMsg.UserEntity { userId = userId},
						locale = new CvEntitiesMsg.LocaleEntity { localeId = localeId }
					}
				};
				
				string request_xml = DM2WebLib.XMLHelper.encode(iGetAgentPropertiesIn);

				return new csEdiscovery().GetAllAgents(request_xml);
			}

			/// <summary>
			/// The request is encoded as given, with no argument checks.
			/// </summary>
			public string GetEmailPolicyAssociation(IdaMsg.GetEmailPolicyAssociationReq request)
			{
				string request_xml = DM2WebLib.XMLHelper.encode(request);

				return new csEdiscovery().GetEmailPolicyAssociation(request_xml);
			}
			/// <summary>
			/// Checks run in the order userId, localeId, request, so when several values are bad
			/// the first failing one decides the message. mode is forwarded untouched along with
			/// the encoded request.
			/// </summary>
			public string GetAllSubclientsForClient(AppMsg.GetSubClientPropertiesRequest request, int userId, int localeId, int mode)
			{
				if (userId <= 0)
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, String.Format("Invalid user id: [{0}]", userId));
				}
				if (localeId < 0)
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, String.Format("Invalid locale id: [{0}]", localeId));
				}
				if (request == null)
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, "Empty request");
				}

				return new csEdiscovery().GetAllSubclientsForClient(DM2WebLib.XMLHelper.encode(request), userId, localeId, mode);
			}

			/// <summary>
			/// Only clientId is validated; excludeFlagMask is forwarded as given.
			/// </summary>
			public String GetClientJobResultDir(int clientId, int excludeFlagMask)
			{ 
				if (clientId <= 0)
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, String.Format("Invalid clientId id: [{0}]", clientId));
				}

				return new csEdiscovery().GetClientJobResultDir(clientId, excludeFlagMask);
			}

			public String GetRunningJobSummary(int userId, string requestXml)
			{ 
				if (userId <= 0)
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, String.Format("Invalid userId id: [{0}]", userId));
				}
				if (string.IsNullOrEmpty(requestXml))
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, "Empty request received: [" + requestXml + "]");
				}

				return new csEdiscovery().GetRunningJobSummary(userId, requestXml); 
			}

			/// <summary>
			/// Unlike GetAllSubclientsForClient, this method forwards the request object itself,
			/// without XML encoding.
			/// </summary>
			public String GetTaskList(int userId, int localeId, TMMsgMsg.GetTaskListReq taskListReq)
			{
				if (userId <= 0)
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, String.Format("Invalid userId id: [{0}]", userId));
				}
				if (localeId < 0)
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, String.Format("Invalid locale id: [{0}]", localeId));
				}
				if (taskListReq == null)
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, "Empty request received");
				}

				return new csEdiscovery().GetTaskList(userId, localeId, taskListReq);
			}

			/// <summary>
			/// Forwards datasourceId without validation; the returned id comes straight from
			/// csEdiscovery.
			/// </summary>
			public int GetRunningJobIdForDatasource(int datasourceId)
			{
				return new csEdiscovery().GetRunningJobIdForDatasource(datasourceId);
			}

			public int GetLatestJobIdForDatasource(int datasourceId)
			{
				// Same pass-through pattern as GetRunningJobIdForDatasource, with no check on
				// datasourceId.
				return new csEdiscovery().GetLatestJobIdForDatasource(datasourceId);
			}

			public String SaveRequestManagerTask(String request)
			{
				return new csEdiscovery().SaveRequestManagerTask(request);
			}

			public DM2ContentIndexingMsg.GenericActivateSummary getFSOSummary(int userId)
			{
				return new csEdiscovery().getFSOSummary(userId);
			}
			
			public DM2ContentIndexingMsg.GenericActivateSummary getGDPRSummary(string req)
			{
				return new csEdiscovery().getGDPRSummary(req);
			}

			/// <summary>
			/// A null result from csEdiscovery is replaced by an empty response, so this method
			/// never returns null.
			/// </summary>
			public DM2ContentIndexingMsg.IndexServerNodeDiskResp GetIndexServerNodeStats(int userid, bool fetchStatsByRole, int indexServerClientId)
			{
				DM2ContentIndexingMsg.IndexServerNodeDiskResp result = new csEdiscovery().GetIndexServerNodeStats(userid, fetchStatsByRole, indexServerClientId);

				if (result == null)
				{
					result = new DM2ContentIndexingMsg.IndexServerNodeDiskResp();
				}

				return result;
			}

			public List<DM2ContentIndexingMsg.SEDataSource> GetArchAssociatedDatasources(int userId) 
			{
				// This check and the one in GetArchivingSubclientsInfo throw with the literal code
				// 10551 rather than an ErrorCode constant.
				if (userId <= 0)
				{
					throw new CustomException(10551, "Invalid user Id");
				}

				return new csEdiscovery().GetArchAssociatedDatasources(userId);
			}

			public AppMsg.GetSubClientPropertiesResponse GetArchivingSubclientsInfo(int userId, int datasourceId)
			{
				// Both ids must be positive; one bad value is enough to throw, and the message
				// reports both values.
				if (userId <= 0 || datasourceId <= 0)
				{
					throw new CustomException(10551, String.Format("Invalid user Id [{0} or datasourceId [{1}]", userId, datasourceId));
				}

				return new csEdiscovery().GetArchivingSubclientsInfo(userId, datasourceId);
			}

			public DM2ContentIndexingMsg.ProxyRoleResp getProxyRole(int clientId, string filerName, bool isPseudoClient)
			{
				return new csEdiscovery().getProxyRole(clientId, filerName, isPseudoClient);
			}

			public List<DM2ContentIndexingMsg.ArchivingSubclientInfo> getArchiveSubClients(int backupSetId, int clientId, string sourceSubClId)
			{
				return new csEdiscovery().getArchiveSubClients(backupSetId, clientId, sourceSubClId);
			}

			public int getClientIdFromHostName(string hostName, int excludeFlagMask)
			{
				return new csEdiscovery().getClientIdFromHostName(hostName, excludeFlagMask);
			}

			public List<int> GetCloudStorageInstance(int clientId, int instanceType)
			{
				if (clientId <= 0 || instanceType <= 0)
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, String.Format("Invalid client id: [{0}], instanceType: [{1}]", clientId, instanceType));
				}

				return new csEdiscovery().GetCloudStorageInstance(clientId,instanceType);
			}

			public DM2ContentIndexingMsg.ArchivingSubclientInfo getArchiveRule(int subClientId)
			{
				return new csEdiscovery().getArchiveRule(subClientId);
			}

			public int getMailBoxCount(int datasourceId, int subclientId, int crawlType)
			{
				return new csEdiscovery().getMailBoxCount(datasourceId, subclientId, crawlType);
			}

			public int getDSTypeFromPlanID(int planID) {
				// planID 0 and negatives throw; this message does not include the value.
				if (planID <= 0)
				{
					throw new CustomException(ErrorCode.EINVALIDINPUT, "Invalid plan id");
				}

				return new csEdiscovery().getDSTypeFromPlanID(planID);
			}

			public int getBakupSetIdWithNoJobs(int datasourceId)
			{
				return new csEdiscovery().getBakupSetIdWithNoJobs(datasourceId);
			}
		}
}
