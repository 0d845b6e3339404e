/*
 * Internal sealed dbBase for the entity-token interface; getEntityTokenList creates a
 * csEntityToken and returns its getEntityTokens result typed as object.
 */
using DM2WebLib;

namespace DM2WebDB
{
    internal sealed class dmEntityToken:dbBase,DM2WebDB.dmInterface.IdmEntityToken, DM2WebDB.dmInterface.IdmBase
    {
        #region Base
        public object getEntityTokenList()
        {
            DM2WebDB.DorneNia.csEntityToken entityObj = new DM2WebDB.DorneNia.csEntityToken();

            return entityObj.getEntityTokens();
        }
        #endregion
    }
}
