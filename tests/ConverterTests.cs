/*
 * xUnit tests of Converter against a fresh in-memory knowledge base, since xUnit builds a new
 * instance for each test. The constructor registers nine units in library 56. It stores simple
 * factors at level 1901 and composite units' terms at level 1902, then builds the converter, so
 * each test starts with an empty cache. The tests check conversion by id and by name, chained and
 * reversed factors, composite units, lazy loading, failed requests and ids from another library.
 */
using System;
using System.Collections.Generic;
using FennoNor.Utility.Converters.Units.Interfaces;
using FennoNor.Utility.Converters.Units.Models;
using SMLite.Models;
using Stubs;
using UMKBCoreAPI.Models.Api.Responses.Umkb;
using Xunit;

namespace FennoNor.Utility.Tests
{
    public class ConverterTests
    {
        /// <summary>
        /// Keeps only warnings, so tests can assert that a failed request logs exactly one and a
        /// normal run logs none.
        /// </summary>
        private class ListLogger : ILogger
        {
            public List<string> Warnings { get; } = new List<string>();
            public void WriteMessage(string message) { }
            public void WriteException(string message) { }
            public void WriteException(Exception exception) { }
            public void WriteWarning(string message) => Warnings.Add(message);
        }

        private readonly InMemoryUmkb kb = new InMemoryUmkb();
        private readonly ListLogger logger = new ListLogger();
        private readonly Converter converter;
        private readonly ulong km, m, cm, h, s, kW, W, kWh, Ws;

        public ConverterTests()
        {
            km = kb.AddUnit(56, 1, "km");
            m = kb.AddUnit(56, 2, "m");
            cm = kb.AddUnit(56, 3, "cm");
            h = kb.AddUnit(56, 4, "h");
            s = kb.AddUnit(56, 5, "s");
            kW = kb.AddUnit(56, 6, "kW");
            W = kb.AddUnit(56, 7, "W");
            kWh = kb.AddUnit(56, 8, "kW*h");
            Ws = kb.AddUnit(56, 9, "W*s");
            Relate(1901, 1, km, m, 1000);
            // Route 2 reads the other way: 1 m is 100 cm.
            Relate(1901, 2, cm, m, 100);
            Relate(1901, 1, h, s, 3600);
            Relate(1901, 1, kW, W, 1000);
            // Route 0 relations at level 1902 list a composite unit's terms, each with factor 1:
            // kW*h is made of kW and h.
            Relate(1902, 0, kWh, kW, 1);
            Relate(1902, 0, kWh, h, 1);
            Relate(1902, 0, Ws, W, 1);
            Relate(1902, 0, Ws, s, 1);
            converter = new Converter(new CacheManager(kb, logger));
        }

        /// <summary>
        /// ValueB is fixed at 1, so each relation's factor comes from valueC alone.
        /// </summary>
        private void Relate(ushort level, int route, ulong idA, ulong idB, double valueC)
        {
            kb.AddRelation(level, new Plex { Id = idA * 100 + idB, IdA = idA, IdB = idB, Route = route, ValueB = 1, ValueC = valueC });
        }

        [Fact]
        public void ConvertsById_LoadingUnitsOnFirstCall()
        {
            // Before any Convert the cache holds neither unit; the first call loads both.
            Assert.Empty(converter.CacheManager.GetUnits(new[] { km, m }));
            Assert.Equal(2500, converter.Convert(km, m, 2.5));
            Assert.Equal(2, converter.CacheManager.GetUnits(new[] { km, m }).Count);
            Assert.Equal(0.5, converter.Convert(m, km, 500));
            Assert.Equal(100, converter.Convert(m, cm, 1));
            // 2.5 km chains km to m and then m to cm, reading the route 2 relation backward: 2.5 *
            // 1000 * 100 = 250000.
            Assert.Equal(250000, converter.Convert(km, cm, 2.5));
            // km and s share no path, so the result is null, and no warning is logged.
            Assert.Null(converter.Convert(km, s, 1));
            Assert.Empty(logger.Warnings);
        }

        [Fact]
        public void ConvertsByName()
        {
            Assert.Equal(5400, converter.Convert("h", "s", 1.5));
            Assert.Null(converter.Convert("h", "parsec", 1));
        }

        [Fact]
        public void CompositeUnitsMultiplyEveryTerm()
        {
            Assert.Equal(1000, converter.Convert(kW, W, 1));
            Assert.Equal(3600, converter.Convert(h, s, 1));
            // Every term is multiplied: 1 kW*h = 1000 W * 3600 s = 3600000 W*s. The reverse,
            // 7200000 / 3600000 = 2, is compared to 9 decimals because the division may not be
            // exact.
            Assert.Equal(3600000, converter.Convert("kW*h", "W*s", 1));
            Assert.Equal(2, converter.Convert("W*s", "kW*h", 7200000).Value, 9);
        }

        [Fact]
        public void ReverseSearchFindsWhatTheForwardSearchMisses()
        {
            var Wh = kb.AddUnit(56, 10, "W*h");
            var J = kb.AddUnit(56, 11, "J");
            Relate(1901, 1, kWh, Wh, 1000);
            Relate(1901, 1, Wh, Ws, 3600);
            Relate(1901, 1, Ws, J, 1);
            // Loads kW*h's and W*s's terms but not kW-W and h-s, so the search from J stops at W*s,
            // whose terms do not convert to kW*h's, and only the search from kW*h finds J.
            Assert.Equal(1000, converter.Convert(kWh, Wh, 1));
            // 2 kW*h = 2 * 1000 W*h * 3600 W*s * 1 J = 7200000 J.
            Assert.Equal(7200000, converter.Convert(kWh, J, 2).Value, 6);
        }

        [Fact]
        public void FailedRequestGivesNullAndBadRequestWarning()
        {
            // Id 99 was never added, so GetSemantic fails with 404, Convert gives null and exactly
            // one warning is logged.
            Assert.Null(converter.Convert(km, LibId.GetULongId(56, 99), 1));
            Assert.StartsWith("Bad request \"GetSemantic\"", Assert.Single(logger.Warnings));
        }

        [Fact]
        public void IdsOfAnotherLibraryGiveNull()
        {
            // The same name in library 57 converts in neither direction, even with a relation to m
            // present.
            var otherKm = kb.AddUnit(57, 1, "km");
            Relate(1901, 1, otherKm, m, 1000);
            Assert.Null(converter.Convert(otherKm, m, 1));
            Assert.Null(converter.Convert(m, otherKm, 1));
        }
    }
}
