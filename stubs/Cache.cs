// Stand-in for the product's cache, DM2WebLib.DM2Cache.CacheImpl, which is not available here.
// It keeps the entries in this process with their expiry: an absolute expiry in seconds, a
// sliding expiry in seconds (renewed by each read), or, when neither is given, the default
// lifetime of the entry's cache entity. A key is one entry whatever cache entity it is read or
// written with (the entity only sets the lifetime); a custom entity names a separate set of keys.
using System;
using System.Collections.Concurrent;

namespace DM2WebLib.DM2Cache
{
    public static class CacheImpl
    {
        public enum CacheEntity
        {
            Default,
            AppMgr,
            ARCFILE,
            AUDIT_POLICY,
            CIServers,
            CLIENT_BACKUPSET,
            COLLECTIONS,
            Collections,
            CS_DATA_CLASSIFICATION_PLAN,
            Documentation,
            DORNENIAE,
            DORNENIA_ENTITY,
            Exchange,
            FIVE_MINUTES,
            GlobalParam,
            PrevSecFields,
            QuickSearch,
            RARELY_MUTATING,
            RegistryProperties,
            Restore,
            SERVER_GROUP_SERVER_CACHE,
            ServiceCatalog,
            SESSION,
            SESSION_INFO,
            SETTINGS_LIST_CACHE,
            SubClient,
            VcloudUserProps,
            eMoniker,
            eWebServerAPIMapping,
        }

        private sealed class Entry
        {
            public object Value;
            public DateTime Expires;
            public TimeSpan Sliding;
        }

        private static readonly ConcurrentDictionary<string, Entry> entries = new ConcurrentDictionary<string, Entry>();

        private static TimeSpan DefaultLifetime(CacheEntity entity)
        {
            switch (entity)
            {
                case CacheEntity.FIVE_MINUTES:
                    return TimeSpan.FromMinutes(5);
                case CacheEntity.RARELY_MUTATING:
                    return TimeSpan.FromHours(1);
                default:
                    return TimeSpan.FromMinutes(20);
            }
        }

        private const string Shared = "";

        private static string Key(string key, string entity)
        {
            return entity + "|" + key;
        }

        private static void Put(string key, string entity, object value, TimeSpan absolute, TimeSpan sliding)
        {
            if (key == null)
            {
                return;
            }
            entries[Key(key, entity)] = new Entry
            {
                Value = value,
                Sliding = sliding,
                Expires = sliding > TimeSpan.Zero ? DateTime.UtcNow + sliding : absolute == TimeSpan.MaxValue ? DateTime.MaxValue : DateTime.UtcNow + absolute
            };
        }

        private static object Read(string key, string entity)
        {
            Entry entry;
            if (key == null || !entries.TryGetValue(Key(key, entity), out entry))
            {
                return null;
            }
            if (entry.Expires <= DateTime.UtcNow)
            {
                entries.TryRemove(Key(key, entity), out entry);
                return null;
            }
            if (entry.Sliding > TimeSpan.Zero)
            {
                entry.Expires = DateTime.UtcNow + entry.Sliding;
            }
            return entry.Value;
        }

        public static object Get(string key, CacheEntity entity = CacheEntity.Default)
        {
            return Read(key, Shared);
        }

        public static object Get(string key, string customEntity)
        {
            return Read(key, customEntity);
        }

        public static void Add(string key, object value, CacheEntity entity = CacheEntity.Default)
        {
            Put(key, Shared, value, DefaultLifetime(entity), TimeSpan.Zero);
        }

        public static void AddWithExpiry(string key, object value, CacheEntity entity = CacheEntity.Default, int absoluteExpirySeconds = 0, int slidingExpirySeconds = 0)
        {
            TimeSpan absolute = absoluteExpirySeconds > 0 ? TimeSpan.FromSeconds(absoluteExpirySeconds) : DefaultLifetime(entity);
            Put(key, Shared, value, absolute, TimeSpan.FromSeconds(Math.Max(0, slidingExpirySeconds)));
        }

        public static void AddWithNoExpiration(string key, object value)
        {
            Put(key, Shared, value, TimeSpan.MaxValue, TimeSpan.Zero);
        }

        public static void AddToCustomEntity(string key, object value, string customEntity)
        {
            Put(key, customEntity, value, DefaultLifetime(CacheEntity.Default), TimeSpan.Zero);
        }

        public static void AddToCustomEntityWithExpiry(string key, object value, string customEntity, int absoluteExpirySeconds, int slidingExpirySeconds)
        {
            TimeSpan absolute = absoluteExpirySeconds > 0 ? TimeSpan.FromSeconds(absoluteExpirySeconds) : DefaultLifetime(CacheEntity.Default);
            Put(key, customEntity, value, absolute, TimeSpan.FromSeconds(Math.Max(0, slidingExpirySeconds)));
        }

        public static void Remove(string key, CacheEntity entity = CacheEntity.Default)
        {
            Entry removed;
            if (key != null)
            {
                entries.TryRemove(Key(key, Shared), out removed);
            }
        }
    }
}
