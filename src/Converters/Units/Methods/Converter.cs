/*
 * Converts a numeric value between two measurement units kept in the shared CacheManager.Instance
 * cache, with the units found either by numeric id or by string code. Each overload fetches both
 * units in one batch and asks the target unit to convert from the source unit. When a unit is
 * missing, it refreshes the cache and calls itself once more with isRepeated set to false.
 * Failures are passed to SendMessage and return null instead of throwing.
 */
using System.Collections.Generic;
using UMKBRequests.Models.API.Semantic;
using FennoNor.Utility.Converters.Units.Models;

namespace FennoNor.Utility.Converters.Units.Methods
{
    public static class Converter
    {
        /// <summary>
        /// Looks up both units by numeric id and returns the converted value, or null when either
        /// unit is unknown or the units cannot be converted. isRepeated permits one cache refresh.
        /// </summary>
        public static double? Convert(ulong fromUnitSMID, ulong toUnitSMID, double value, bool isRepeated = true)
        {
            if (CacheManager.Instance != null)
            {
                // The set drops duplicates, so converting a unit to itself (for example ids 5 and
                // 5) gives a set of one, and a single returned unit then counts as complete.
                var ulongCodes = new HashSet<ulong> { fromUnitSMID, toUnitSMID };
                var units = CacheManager.Instance.GetUnits(ulongCodes);

                // A count lower than the number of distinct ids means at least one unit is
                // missing, so the cache is refreshed and the lookup is retried once.
                if (units.Count == ulongCodes.Count)
                {
                    // This branch is reached when the counts match but a requested id is not a key
                    // in the result. In that case, no conversion is attempted.
                    if (units.TryGetValue(fromUnitSMID, out var fromUnit) && units.TryGetValue(toUnitSMID, out var toUnit))
                    {
                        // The target unit performs the conversion from the source unit, and null
                        // means this pair cannot be converted.
                        var convertedValue = toUnit.GetValueFrom(fromUnit, value);
                        if (convertedValue != null)
                        {
                            return convertedValue;
                        }
                    }
                    else
                    {
                        CacheManager.Instance.SendMessage($"Can't convert value from \"{fromUnitSMID}\" to \"{toUnitSMID}\"");
                    }
                    return null;
                }
                else if (isRepeated)
                {
                    Alert alert;
                    // The hard GetSemantic refresh is preferred when its key is set, and
                    // GetSemanticList is used only as the fallback. Any code other than 200 ends
                    // the call with null.
                    if (!CacheManager.Instance.isEmptyGetSemanticKey)
                    {
                        alert = CacheManager.Instance.UpdateCacheGetSemanticsHard(ulongCodes);
                        if (alert.code != 200)
                        {
                            CacheManager.Instance.SendMessage("Bad request \"GetSemantic\":\n " + alert.message);
                            return null;
                        }
                    }
                    else if (!CacheManager.Instance.isEmptyGetSemanticListKey)
                    {
                        alert = CacheManager.Instance.UpdateCacheGetSemanticList(ulongCodes);
                        if (alert.code != 200)
                        {
                            CacheManager.Instance.SendMessage("Bad request \"GetSemanticList\":\n " + alert.message);
                            return null;
                        }
                    }
                    else
                    {
                        CacheManager.Instance.SendMessage("Key \"GetSemanticList\" is empty or null!");
                        return null;
                    }

                    // Passing false stops further recursion, so there is at most one refresh per
                    // call. If the units are still missing, the retry ends at the final return
                    // null.
                    var convertedValue = Convert(fromUnitSMID, toUnitSMID, value, false);
                    if (convertedValue != null)
                    {
                        return convertedValue;
                    }
                    return null;
                }
                // Reached on the retry call, when units are still missing after the refresh.
                return null;
            }
            else
            {
                CacheManager.Instance?.SendMessage($"CacheManager.Instance -> Object is null! Please initialise object.");
                // Without a cache instance, no lookup or refresh can happen, so the result is
                // null.
                return null;
            }
        }

        /// <summary>
        /// Looks up units by code. A code can map to several units, so every pairing is tried.
        /// isRepeated permits one cache refresh.
        /// </summary>
        public static double? Convert(string fromUnitStr, string toUnitStr, double value, bool isRepeated = true)
        {
            if (CacheManager.Instance != null)
            {
                // As with ids, equal codes collapse into one entry, so the count check expects a
                // single list.
                var stringCodes = new HashSet<string> { fromUnitStr, toUnitStr };
                var units = CacheManager.Instance.GetUnits(stringCodes);

                if (units.Count == stringCodes.Count)
                {
                    // Each code maps to a list of units, and an empty list on either side is
                    // treated like an unknown code.
                    if (units.TryGetValue(fromUnitStr, out var fromUnit) 
                        && units.TryGetValue(toUnitStr, out var toUnit)
                        && fromUnit.Count > 0 && toUnit.Count > 0)
                    {
                        // Every target unit is paired with every source unit, and the first
                        // non-null result is returned, so list order decides which pairing wins.
                        // For example, with from [A, B] and to [C], C from A is tried before C
                        // from B.
                        foreach (var toU in toUnit)
                        {
                            foreach (var fromU in fromUnit)
                            {
                                var convertedValue = toU.GetValueFrom(fromU, value);
                                if (convertedValue != null)
                                {
                                    return convertedValue;
                                }
                            }
                        }
                    }
                    else
                    {
                        CacheManager.Instance.SendMessage($"Can't convert value from \"{fromUnitStr}\" to \"{toUnitStr}\"");
                    }
                    return null;
                }
                else if (isRepeated)
                {

                    // The concept refresh runs only when both the GetSemantic and GetConceptList
                    // keys are set. Otherwise the call ends with null.
                    if (!CacheManager.Instance.isEmptyGetSemanticKey && !CacheManager.Instance.isEmptyGetConceptListKey)
                    {
                        var alert = CacheManager.Instance.UpdateCacheGetConceptsHard(stringCodes);
                        if (alert.code != 200)
                        {
                            CacheManager.Instance.SendMessage("Bad request \"GetConceptList\":\n " + alert.message);
                            return null;
                        }
                    }
                    else
                    {
                        CacheManager.Instance.SendMessage("Key \"GetSemanticList\" is empty or null!");
                        return null;
                    }

                    // This is a single retry with isRepeated false. A code that is still absent
                    // falls through to the final return null.
                    var convertedValue = Convert(fromUnitStr, toUnitStr, value, false);
                    if (convertedValue != null)
                    {
                        return convertedValue;
                    }
                    return null;
                }
                return null;
            }
            else
            {
                CacheManager.Instance?.SendMessage($"CacheManager.Instance -> Object is null! Please initialise object.");
                return null;
            }
        }
    }
}
