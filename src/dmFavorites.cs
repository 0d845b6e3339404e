/*
 * Sends a user's favorite items to sqlDMFavorites. Adding and removing take a DataTable of items
 * and return the DAO's success flag, and reading filters by user and client ID.
 */
using System.Data;
using DM2WebDB.SQL2005;

namespace DM2WebDB
{
    public class dmFavorites : dbBase
    {

        /// <summary>
        /// Column ordinals for favorite rows: userId 0 through modified 10.
        /// </summary>
        public enum Columns
        {
            userId = 0,
            clientId,
            subclientId,
            filePath,
            fileDisplayName,
            fileModificationTime,
            isFolder,
            isLiveBrowse,
            flag,
            created,
            modified
        }

        public bool AddFavorites(System.Data.DataTable tblItems)
        {
            var sqlFavorites = new sqlDMFavorites();
            return sqlFavorites.AddFavorites(tblItems);
        }

        public DataTable GetFavorites(int userId, int clientId)
        {
            var sqlFavorites = new sqlDMFavorites();
            return sqlFavorites.GetFavorites(userId, clientId);
        }

        public bool RemoveFavorites(DataTable tblItems)
        {
            var sqlFavorites  = new sqlDMFavorites();
            return sqlFavorites.RemoveFavorites(tblItems);
        }
    }
}
