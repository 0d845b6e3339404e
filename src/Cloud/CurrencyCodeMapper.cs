/*
 * Maps ISO currency codes to display symbols. The map is built once from every specific culture's
 * region. GetSymbol looks a code up and, when no symbol is known, logs the miss and returns the
 * code itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DM2WebLib;
using DM2WebLib.Utils;

namespace DM2WebDB.Cloud
{
    public static class CurrencyCodeMapper
    {
        private static readonly Dictionary<string, string> SymbolsByCode;

        public static string GetSymbol(string code)
        {
            EvDebugDM2Wrapper evDebugObj = LogUtil.getLogger();
            string symbol = "$";

            try
            {
                symbol = SymbolsByCode[code];
            }
            catch (Exception)
            {
                evDebugObj.DebugLvl(nameof(contractManagement) + "::" + nameof(GetSymbol), 5, "Currency Symbol for [{0}] is not available. Hence currency code will be used in the Royalty Report instead of symbol", code);
                // A null code also lands here through the dictionary's null-key exception, and is
                // returned as null.
                symbol = code;
            }
            return symbol;
        }
        static CurrencyCodeMapper()
        {
            SymbolsByCode = new Dictionary<string, string>();

            // Several regions share a currency, so the first culture enumerated for a code decides
            // its symbol and later ones are skipped by the ContainsKey check.
            foreach (var ri in CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(x => new RegionInfo(x.Name)))
            {

                if (!SymbolsByCode.ContainsKey(ri.ISOCurrencySymbol))
                {
                    SymbolsByCode.Add(ri.ISOCurrencySymbol, ri.CurrencySymbol); 
                }
            }
        }
    }
}
