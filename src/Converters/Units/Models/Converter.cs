/*
 * Converts a numeric value between two units, identified either by id or by text, by looking both
 * up in the shared CacheManager and asking the target unit for the factor from the source. Each
 * public Convert allows one refresh: when a unit is missing from the cache, it runs a hard
 * semantic or concept update and then retries once with refreshing disabled. Failures return null,
 * and failed requests are also logged as warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SMLite.Models;
using UMKBCoreAPI.Models.Api.Requests.Umkb;

namespace FennoNor.Utility.Converters.Units.Models
{
    public class Converter
    {
        private readonly CacheManager cacheManager;

        public CacheManager CacheManager => cacheManager;
        
        public Converter(CacheManager cacheManager)
        {
            this.cacheManager = cacheManager;
        }

        /// <summary>
        /// Passing true permits the single cache refresh.
        /// </summary>
        public double? Convert(ulong fromUnitSMID, ulong toUnitSMID, double value)
        {
           return Convert(fromUnitSMID, toUnitSMID, value, true);
        }

        private double? Convert(ulong fromUnitSMID, ulong toUnitSMID, double value, bool isRepeated = false)
        {
            // Equal ids return the value unchanged without consulting the cache, even for ids
            // never loaded.
            if (fromUnitSMID == toUnitSMID)
            {
                return value;
            }

            // Only ids whose library is 56 are converted; any other pair returns null at once.
            if (LibId.ExtractLibFromULongId(fromUnitSMID) == 56 &&
                LibId.ExtractLibFromULongId(toUnitSMID) == 56)
            {
                var smids = new HashSet<ulong> {fromUnitSMID, toUnitSMID};
                var dict = cacheManager.GetUnits(smids);
                // The two ids are distinct here, so a count of 2 means both units are cached.
                if (dict.Count == 2)
                {
                    if (dict.TryGetValue(fromUnitSMID, out var fromUnit) &&
                        dict.TryGetValue(toUnitSMID, out var toUnit))
                    {
                        // When both units are cached but no conversion path exists, null is
                        // returned without refetching.
                        var resultValue = toUnit.GetValue(fromUnit, value);
                        if (resultValue != null)
                        {
                            return resultValue.Value;
                        }
                    }
                    else
                    {
                        cacheManager.Logger.WriteWarning(
                            $"Can't convert value from \"{fromUnitSMID}\" to \"{toUnitSMID}\"");
                    }

                    return null;
                }
                else
                {
                    // isRepeated true allows one hard refresh of both ids. The recursive call
                    // passes false, so a pair still missing afterwards returns null instead of
                    // looping.
                    if (isRepeated)
                    {
                        var reqRes = cacheManager.UpdateCacheGetSemanticsHard(smids);
                        if (reqRes.Code != "200")
                        {
                            cacheManager.Logger.WriteWarning("Bad request \"GetSemantic\":\n " + reqRes.Message);
                            return null;
                        }
                        var resVal = Convert(fromUnitSMID, toUnitSMID, value, false);
                        if (resVal.HasValue)
                        {
                            return resVal.Value;
                        }
                    }
                    return null;
                }
            }
            
            return null;
        }

        public double? Convert(string fromUnitStr, string toUnitStr, double value)
        {
            return Convert(fromUnitStr, toUnitStr, value, true);
        }

        private double? Convert(string fromUnitStr, string toUnitStr, double value, bool isRepeated = false)
        {
            // Identical texts short-circuit before any lookup; texts that differ only in case do
            // not.
            if (fromUnitStr == toUnitStr)
            {
                return value;
            }

            var texts = new HashSet<string>() {fromUnitStr, toUnitStr};
            var dict = cacheManager.GetUnits(texts);
            // A count of 2 means both texts are filed; each text may map to several units.
            if (dict.Count == 2)
            {
                if (dict.TryGetValue(fromUnitStr, out var fromUnitList) &&
                    dict.TryGetValue(toUnitStr, out var toUnitList) &&
                    fromUnitList.Count > 0 && toUnitList.Count > 0)
                {
                    // Tries every target against every source, with targets in the outer loop, and
                    // returns the first factor found, so the result depends on the order in which
                    // units were filed.
                    foreach (var toUnit in toUnitList)
                    {
                        foreach (var fromUnit in fromUnitList)
                        {
                            var resultValue = toUnit.GetValue(fromUnit, value);
                            if (resultValue != null)
                            {
                                return resultValue.Value;
                            }
                        }
                    }
                    
                    return null;
                }
                else
                {
                    cacheManager.Logger.WriteWarning("Can't convert value from \"" + fromUnitStr +
                                                   "\" to \"" + toUnitStr + "\"");
                    return null;
                }
            }
            else
            {
                // A missing text triggers one hard concept search for both texts, then a retry
                // with refreshing turned off.
                if (isRepeated)
                {
                    var reqRes = cacheManager.UpdateCacheGetConceptsHard(texts);
                    if (reqRes.Code != "200")
                    {
                        cacheManager.Logger.WriteWarning("Bad request \"GetConceptList\":\n " + reqRes.Message);
                        return null;
                    }
                
                    var resVal = Convert(fromUnitStr, toUnitStr, value, false);
                    if (resVal != null)
                    {
                        return resVal.Value;
                    }
                }
                return null;
            }
        }
    }
}
