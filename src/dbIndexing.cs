/*
 * Reads and updates schema entity records for each data source, passing every request to a new
 * csIndexing instance and turning its result tables into typed maps. The EDCSolrConfigInfo member
 * names double as the column names read from those tables, so renaming a member breaks the row
 * lookups. GetEntityHashInfos groups the rows by entity type and then by entity name.
 */
using DM2WebDB.DorneNia;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DM2WebDB
{
    public class dbIndexing : dbBase
    {
        public class DBSchemaInfo
        {
            public int datasourceId;
            public int userId;
            public List<EntityInfo> deleteInfos;
            public List<EntityInfo> infos;
        }

        public class EntityInfo
        {
            // SchEntityType
            public int entityType;

            public string entityName;

            public string requestInfo;
            // HashInfo
            public string hashInfo;
            // Status
            public int status;
            // Attribute
            public int attribute;
        }

        public class HashAdditionalInfo
        {
            public string hashValue;
            public int status;
        }
        public class EntityInfoByGroup
        {
            public Dictionary<SchEntityType, Dictionary<string, HashAdditionalInfo>> entityToNamedHashMap;
        }

        public enum EDCSolrConfigInfo
        {
            DataSourceId = 0,
            EntityType,
            EntityName,
            RequestInfo,
            Status,
            LastUpdatedBy,
            LastModifiedTime,
            Attribute,
            HashInfo
        };

        public enum DCSolrConfigInfoStatus
        {
            NONE = 0,
            SYSTEM_CREATED = 1,

        };

        public enum SchEntityType
        {
            UNKNOWN = 0,
            FIELD = 1,
            DYNFIELD,
            COPYFIELD,
            INITPARAMS,
            REQUESTHANDLER,
            UPDATEPROCESSOR,
            SEARCHCOMPONENT,
            TRANSFORMER,
            DEFAULT_PROPERTY,
            USER_PROPERTY,
            QUERYPARSER
        };

        public bool UpdateSolrConfigInfo(string schemaInfoXml)
        {
            csIndexing objIndexing = new csIndexing();
            return objIndexing.UpdateSolrConfigInfo(schemaInfoXml);
        }

        public List<string> GetEntityNames(int datasourceId, SchEntityType entityType)
        {
            csIndexing objIndexing = new csIndexing();
            // The enum goes to csIndexing as its integer value, so FIELD is sent as 1.
            return objIndexing.GetEntityName(datasourceId, ((int) entityType));
        }

        public EntityInfoByGroup GetEntityHashInfos(int datasourceId)
        {
            // Passes UNKNOWN, so csIndexing receives 0 as the type argument.
            return GetEntityHashInfos(datasourceId, SchEntityType.UNKNOWN);
        }

        public EntityInfoByGroup GetEntityHashInfos(int datasourceId, SchEntityType inpEntityType)
        {
            EntityInfoByGroup entityMap = null;
            csIndexing objIndexing = new csIndexing();
            DataTable dtResult = objIndexing.GetEntityHashInfos(datasourceId, ((int) inpEntityType));
            // A null or empty table leaves entityMap null, so callers must check for null. A table
            // whose rows are all filtered out below instead yields an empty map.
            if (dtResult != null && dtResult.Rows != null && dtResult.Rows.Count > 0)
            {
                // A null EntityType becomes 0, which is UNKNOWN, and those rows are dropped along
                // with rows that have blank names. Status is read as a non-nullable int, so a null
                // status throws. Example: rows (FIELD, id), (FIELD, name) and (COPYFIELD, dest)
                // give FIELD mapped to id and name, and COPYFIELD mapped to dest.
                var result = dtResult.Rows.Cast<DataRow>()
                    .Select(row => new {row, entityType = (SchEntityType) row.Field<int?>(EDCSolrConfigInfo.EntityType.ToString()).GetValueOrDefault()})
                    .Select(a => new {a, hash = a.row.Field<string>(EDCSolrConfigInfo.HashInfo.ToString())})
                    .Select(a => new {a, entityName = a.a.row.Field<string>(EDCSolrConfigInfo.EntityName.ToString())})
                    .Select(a => new {a, status = a.a.a.row.Field<int>(EDCSolrConfigInfo.Status.ToString())})
                    .Where(a => !string.IsNullOrWhiteSpace(a.a.entityName) && a.a.a.a.entityType != SchEntityType.UNKNOWN)
                    .Select(a => new {a.a.a.a.entityType, hash = a.a.a.hash, entityName = a.a.entityName, status = a.status})
                    .GroupBy(g => g.entityType);

                entityMap = new EntityInfoByGroup();
                entityMap.entityToNamedHashMap = new Dictionary<SchEntityType, Dictionary<string, HashAdditionalInfo>>();
                foreach (var g in result)
                {
                    // ToDictionary throws if one entity type has the same entity name twice. Add
                    // cannot hit a repeated key, because grouping keeps the keys distinct.
                    entityMap.entityToNamedHashMap.Add(g.Key, g.ToDictionary(i => i.entityName, i => new HashAdditionalInfo { hashValue = i.hash, status = i.status }));
                }
            }
            return entityMap;
        }
    }
}
