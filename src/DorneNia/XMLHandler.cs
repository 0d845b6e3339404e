/*
 * Forwards XML requests to a new XMLHandlerCppSharp instance created per call. strXML and strError
 * are passed by ref, so values the handler writes come back to the caller, and its int result is
 * returned unchanged.
 */
using System;
using DM2WebLib;
using AppMgrCppSharp;
using DM2WebLib.Utils;

namespace DM2WebDB.DorneNia
{
    public class XMLHandler
    {
        public static int HandleXMLReq(uint userId, uint localeId, uint messageType, ref String strXML, ref string strError, string strXMLFeature)
        {
            return new XMLHandlerCppSharp().handleXMLRequest(userId, localeId, messageType, ref strXML, ref strError, strXMLFeature);
        }

        public static int HandleXMLReq(uint userId, uint localeId, uint messageType, ref String strXML, ref string strError)
        {
            return new XMLHandlerCppSharp().handleXMLRequest(userId, localeId, messageType, ref strXML, ref strError);
        }
    }
}
