/*
 * Caches unit nodes and the conversion edges between them, filling them from semantic-graph and
 * concept-search calls on the injected API. Units are kept in two indexes, by numeric id and by
 * text, and both indexes share the same Unit objects. A semantic refresh runs two level requests
 * in order: the first builds Derivative and Antiderivative edges and the second builds
 * MathExpression edges. A concept refresh resolves texts to ids, runs a semantic refresh for those
 * ids, then files the units under the searched texts. The plain Update methods skip what is
 * already cached, while the Hard ones request everything they are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FennoNor.Utility.Converters.Units.Interfaces;
using SMLite.Models;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models.Api.Requests.Anj;
using UMKBCoreAPI.Models.Api.Requests.Umkb;
using UMKBCoreAPI.Models.Api.Responses;
using UMKBCoreAPI.Models.Api.Responses.Anj;
using UMKBCoreAPI.Models.Api.Responses.Umkb;

namespace FennoNor.Utility.Converters.Units.Models
{
    public class CacheManager
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Exposed so Converter can write its warnings through the same sink.
        /// </summary>
        public ILogger Logger => _logger;
        private readonly IUmkbApiInterface _umkbApiInterface;

        /// <summary>
        /// Every cached unit keyed by its id; each id maps to exactly one Unit object, which the
        /// name index may also hold.
        /// </summary>
        private Dictionary<ulong, Unit> UnitsById { get; set; } = new Dictionary<ulong, Unit>();
        /// <summary>
        /// Units filed under a text, either the name returned with the graph or a text that found
        /// them in a concept search; one text can hold several units.
        /// </summary>
        private Dictionary<string, List<Unit>> UnitsByName { get; set; } = new Dictionary<string, List<Unit>>();

        public CacheManager(IUmkbApiInterface umkbApiInterface, ILogger logger)
        {
            _umkbApiInterface = umkbApiInterface;
            _logger = logger;
        }

        /// <summary>
        /// Empties both indexes, so the next plain Update call requests every id or text again.
        /// </summary>
        public void Clear()
        {
            UnitsById.Clear();
            UnitsByName.Clear();
        }

        /// <summary>
        /// Returns only the ids already cached; unknown ids are left out rather than fetched, so
        /// the count of the result shows how many were found. A repeated id in the input makes
        /// Dictionary.Add throw.
        /// </summary>
        public Dictionary<ulong, Unit> GetUnits(IEnumerable<ulong> smids)
        {
            var dict = new Dictionary<ulong, Unit>();
            foreach (var smid in smids)
            {
                if (UnitsById.TryGetValue(smid, out var unit))
                {
                    dict.Add(smid, unit);
                }
            }

            return dict;
        }

        /// <summary>
        /// The same lookup by text; it returns the cached lists themselves, so adding to a returned
        /// list changes the cache.
        /// </summary>
        public Dictionary<string, List<Unit>> GetUnits(IEnumerable<string> unitNames)
        {
            var dict = new Dictionary<string, List<Unit>>();
            foreach (var name in unitNames)
            {
                if (UnitsByName.TryGetValue(name, out var units))
                {
                    dict.Add(name, units);
                }
            }

            return dict;
        }

        /// <summary>
        /// Requests only the ids not yet cached. For example, with {5, 7} where 5 is cached, only
        /// [7] is sent; when all ids are cached, no request is made and an OK alert is returned.
        /// </summary>
        public Alert UpdateCacheGetSemantics(HashSet<ulong> smids)
        {
            var list = smids.ToList();
            foreach (var smid in UnitsById.Keys)
            {
                list.Remove(smid);
            }
            return UpdateCacheGetSemantics(list);
        }

        /// <summary>
        /// Requests every given id even if it is cached; existing units are reused and edges
        /// already stored are skipped by link id, so a repeat only adds what is new.
        /// </summary>
        public Alert UpdateCacheGetSemanticsHard(HashSet<ulong> smids)
        {
            var list = smids.ToList();
            return UpdateCacheGetSemantics(list);
        }


        /// <summary>
        /// Runs level 1901 first and level 1902 only when that returns code "200". The second
        /// request gets the same list, which the first may have extended with newly found
        /// neighbours. An empty list makes no request.
        /// </summary>
        private Alert UpdateCacheGetSemantics(List<ulong> list)
        {
            if (list.Count > 0)
            {
                var alert = GetUnits1901(list);
                if (alert.Code == "200")
                {
                    return GetUnits1902(list);
                }
                else
                {
                    return alert;
                }
            }
            return Alert.GetOk("Успешный запрос.");
        }

        /// <summary>
        /// Fetches one level of 1901 links from library 56 around the given ids. Each type-0 link
        /// with ValueB 1 and a ValueC becomes a pair of directed edges, one stored on each end
        /// unit.
        /// </summary>
        private Alert GetUnits1901(List<ulong> list)
        {
            var res = _umkbApiInterface.Umkb.GetSemantic(new RequestGetSemantic
            {
                LibId = list.Select(smid => smid.ToString()).ToList(),
                Lib = new List<ushort> { 56 },
                Level = new List<ushort> { 1901 },
                Route = 1,
                Deep = 1
            });

            if (res.Alert.Code == "200")
            {
                foreach (var plex in res.Graph)
                {
                    // Only type-0 links are used; other types add neither units nor edges.
                    if (plex.Type == 0)
                    {
                        Unit unitA = null;
                        Unit unitB = null;
                        // A unit is created only the first time it is seen; a cached unit keeps
                        // its old name even if the response names it differently.
                        if (!UnitsById.TryGetValue(plex.IdA, out unitA))
                        {
                            unitA = new Unit { ULongId = plex.IdA };
                            UnitsById.Add(plex.IdA, unitA);
                            // Units without a returned name are stored by id only and cannot be
                            // found by text.
                            if (res.Names.TryGetValue(plex.IdA, out var name))
                            {
                                unitA.Name = name;
                                if (UnitsByName.TryGetValue(name, out var units))
                                {
                                    units.Add(unitA);
                                }
                                else
                                {
                                    UnitsByName.Add(name, new List<Unit> { unitA });
                                }
                            }
                        }

                        if (!UnitsById.TryGetValue(plex.IdB, out unitB))
                        {
                            unitB = new Unit { ULongId = plex.IdB };
                            UnitsById.Add(plex.IdB, unitB);
                            if (res.Names.TryGetValue(plex.IdB, out var name))
                            {
                                unitB.Name = name;
                                if (UnitsByName.TryGetValue(name, out var units))
                                {
                                    units.Add(unitB);
                                }
                                else
                                {
                                    UnitsByName.Add(name, new List<Unit> { unitB });
                                }
                            }

                            // New B-side units are appended to the caller's list so the following
                            // 1902 request also covers them; units already cached are not
                            // appended.
                            list.Add(plex.IdB);
                        }

                        if (plex.ValueB != null)
                        {
                            if (plex.ValueB == 1)
                            {
                                if (plex.ValueC != null)
                                {
                                    // Route decides the direction. Route 1 makes the link a
                                    // Derivative of A and an Antiderivative of B, and route 2 does
                                    // the opposite; any other route adds nothing. Both edges carry
                                    // plex.Id and the same ValueC, and Unit.GetUnitRatio applies
                                    // 1/ratio for Derivatives and the ratio itself for
                                    // Antiderivatives.
                                    switch (plex.Route)
                                    {
                                        case 1:
                                        {
                                            // AllEdges is keyed by link id on each unit, so a link
                                            // seen again in a later or hard refresh is not added
                                            // twice.
                                            if (!unitA.AllEdges.ContainsKey(plex.Id))
                                            {
                                                var edge = new UnitEdge
                                                {
                                                    ULongId = plex.Id, IdA = unitA, IdB = unitB,
                                                    Value_B = plex.ValueB, Value_C = plex.ValueC.Value
                                                };
                                                unitA.Derivatives.Add(edge);
                                                unitA.AllEdges.Add(plex.Id, edge);
                                            }

                                            if (!unitB.AllEdges.ContainsKey(plex.Id))
                                            {
                                                var edge = new UnitEdge
                                                {
                                                    ULongId = plex.Id, IdA = unitB, IdB = unitA,
                                                    Value_B = plex.ValueB, Value_C = plex.ValueC.Value
                                                };
                                                unitB.Antiderivatives.Add(edge);
                                                unitB.AllEdges.Add(plex.Id, edge);
                                            }

                                            break;
                                        }
                                        case 2:
                                        {
                                            if (!unitA.AllEdges.ContainsKey(plex.Id))
                                            {
                                                var edge = new UnitEdge
                                                {
                                                    ULongId = plex.Id, IdA = unitA, IdB = unitB,
                                                    Value_B = plex.ValueB, Value_C = plex.ValueC.Value
                                                };
                                                unitA.Antiderivatives.Add(edge);
                                                unitA.AllEdges.Add(plex.Id, edge);
                                            }

                                            if (!unitB.AllEdges.ContainsKey(plex.Id))
                                            {
                                                var edge = new UnitEdge
                                                {
                                                    ULongId = plex.Id, IdA = unitB, IdB = unitA,
                                                    Value_B = plex.ValueB, Value_C = plex.ValueC.Value
                                                };
                                                unitB.Derivatives.Add(edge);
                                                unitB.AllEdges.Add(plex.Id, edge);
                                            }

                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return res.Alert;
        }

        /// <summary>
        /// Fetches level 1902 links for the same ids with Route 0 and stores each qualifying link
        /// as a MathExpression edge on both ends, in response order. That order matters because
        /// Unit pairs the MathExpression entries of compound units by index.
        /// </summary>
        private Alert GetUnits1902(List<ulong> list)
        {
            var res = _umkbApiInterface.Umkb.GetSemantic(new RequestGetSemantic
            {
                LibId = list.Select(smid => smid.ToString()).ToList(),
                Lib = new List<ushort> { 56 },
                Level = new List<ushort> { 1902 },
                Route = 0,
                Deep = 1
            });

            if (res.Alert.Code == "200")
            {
                foreach (var plex in res.Graph)
                {
                    if (plex.Type == 0)
                    {
                        Unit unitA = null;
                        Unit unitB = null;
                        if (!UnitsById.TryGetValue(plex.IdA, out unitA))
                        {
                            unitA = new Unit { ULongId = plex.IdA };
                            UnitsById.Add(plex.IdA, unitA);
                            if (res.Names.TryGetValue(plex.IdA, out var name))
                            {
                                unitA.Name = name;
                                if (UnitsByName.TryGetValue(name, out var units))
                                {
                                    units.Add(unitA);
                                }
                                else
                                {
                                    UnitsByName.Add(name, new List<Unit> { unitA });
                                }
                            }
                        }

                        if (!UnitsById.TryGetValue(plex.IdB, out unitB))
                        {
                            unitB = new Unit { ULongId = plex.IdB };
                            UnitsById.Add(plex.IdB, unitB);
                            if (res.Names.TryGetValue(plex.IdB, out var name))
                            {
                                unitB.Name = name;
                                if (UnitsByName.TryGetValue(name, out var units))
                                {
                                    units.Add(unitB);
                                }
                                else
                                {
                                    UnitsByName.Add(name, new List<Unit> { unitB });
                                }
                            }
                        }

                        if (plex.ValueB != null)
                        {
                            if (plex.ValueB == 1)
                            {
                                if (plex.ValueC != null)
                                {
                                    if (!unitA.AllEdges.ContainsKey(plex.Id))
                                    {
                                        var edge = new UnitEdge
                                        {
                                            ULongId = plex.Id, IdA = unitA, IdB = unitB,
                                            Value_B = plex.ValueB, Value_C = plex.ValueC.Value
                                        };
                                        unitA.MathExpression.Add(edge);
                                        unitA.AllEdges.Add(plex.Id, edge);
                                    }

                                    if (!unitB.AllEdges.ContainsKey(plex.Id))
                                    {
                                        // The reverse edge stores the reciprocal of ValueC, so the
                                        // two directions convert inversely.
                                        var edge = new UnitEdge
                                        {
                                            ULongId = plex.Id, IdA = unitB, IdB = unitA,
                                            Value_B = plex.ValueB, Value_C = 1 / plex.ValueC.Value
                                        };
                                        unitB.MathExpression.Add(edge);
                                        unitB.AllEdges.Add(plex.Id, edge);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return res.Alert;
        }

        /// <summary>
        /// Searches only for texts not already filed by name; if all are known, no request is made.
        /// </summary>
        public Alert UpdateCacheGetConcepts(HashSet<string> texts)
        {
            var requestTexts = texts.ToList();
            foreach (var text in UnitsByName.Keys)
            {
                requestTexts.Remove(text);
            }

            return UpdateCacheGetConcepts(requestTexts);
        }

        /// <summary>
        /// Searches every given text even if it is already filed.
        /// </summary>
        public Alert UpdateCacheGetConceptsHard(HashSet<string> texts)
        {
            var requestTexts = texts.ToList();
            return UpdateCacheGetConcepts(requestTexts);
        }

        /// <summary>
        /// Resolves texts to library-56 ids, loads their graph, and then files each found unit
        /// under every text that found it.
        /// </summary>
        private Alert UpdateCacheGetConcepts(List<string> requestTexts)
        {
            if (requestTexts.Count > 0)
            {
                var res = _umkbApiInterface.Anj.SearchConceptList(new RequestSearchConceptList
                {
                    Texts = requestTexts,
                    Chain = 1,
                    Deep = 1,
                    Linguistics = 1,
                    Secondary = 0,
                    Greedy = 0,
                    Libs = new HashSet<ushort>() {56}
                });

                var conceptsDict = new Dictionary<ulong, List<string>>();
                var unitIds = new HashSet<ulong>();
                if (res.Alert.Code == "200")
                {
                    var index = 0;
                    // Result holds one list per requested text in request order, so index pairs
                    // each hit with its text. For example, with texts ["km", "m"], hits in
                    // Result[1] are filed under "m". Hits outside library 56 are skipped.
                    foreach (var listResult in res.Result)
                    {
                        foreach (var result in listResult)
                        {
                            if (result.Lib == 56)
                            {
                                // LibId.GetULongId joins the library and the local id into the id
                                // used as the UnitsById key.
                                var smid = LibId.GetULongId(result.Lib, result.Id);
                                unitIds.Add(smid);
                                if (!conceptsDict.TryGetValue(smid, out var conceptsList))
                                {
                                    conceptsDict.Add(smid, conceptsList = new List<string>());
                                }

                                conceptsList.Add(requestTexts[index]);
                            }
                        }

                        index++;
                    }
                }

                // When no library-56 hit was found, including when the search failed, the search's
                // own alert is returned and the cache is left unchanged.
                if (unitIds.Count > 0)
                {
                    // The hard semantic fetch loads edges even for ids already cached. Its alert
                    // is returned, but the text filing below runs whatever that alert reports.
                    var alert = UpdateCacheGetSemanticsHard(unitIds);
                    foreach (var smid in conceptsDict.Keys)
                    {
                        // A found id that never appeared in a type-0 link has no Unit, so its
                        // texts are not filed.
                        if (UnitsById.TryGetValue(smid, out var unit))
                        {
                            foreach (var text in conceptsDict[smid])
                            {
                                if (!UnitsByName.TryGetValue(text, out var list))
                                {
                                    UnitsByName.Add(text, list = new List<Unit>());
                                }

                                // A unit may already be listed under its own name or by an earlier
                                // search of the same text.
                                if (!list.Contains(unit))
                                {
                                    list.Add(unit);
                                }
                            }
                        }
                    }

                    return alert;
                }
                else
                {
                    return res.Alert;
                }
            }

            return Alert.GetOk("Успешный запрос.");
        }
    }
}
