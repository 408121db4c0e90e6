/*
 * Builds an in-memory unit knowledge base of three length units and two time units linked by
 * conversion factors. It hands that base, with a console logger, to the converter through a cache
 * manager. It then prints conversions by id, by chained factors and by name, one conversion to an
 * unknown unit, and one conditional regex replacement.
 */
using System;
using FennoNor.Utility.Converters.Units.Interfaces;
using FennoNor.Utility.Converters.Units.Models;
using FennoNor.Utility.RegexExtensions;
using SMLite.Models;
using Stubs;
using UMKBCoreAPI.Models.Api.Responses.Umkb;

namespace Example
{
    /// <summary>
    /// Each ILogger method prints one line prefixed by its kind; the Exception overload prints the
    /// exception's ToString through concatenation.
    /// </summary>
    internal class ConsoleLogger : ILogger
    {
        public void WriteMessage(string message) => Console.WriteLine("message: " + message);
        public void WriteException(string message) => Console.WriteLine("exception: " + message);
        public void WriteException(Exception exception) => Console.WriteLine("exception: " + exception);
        public void WriteWarning(string message) => Console.WriteLine("warning: " + message);
    }

    internal static class Program
    {
        private static void Main()
        {
            // The in-memory knowledge base from stubs/ stands in for the server.
            var kb = new InMemoryUmkb();
            // AddUnit packs library 56 into the top 16 bits, so km's full id is (56 << 48) | 1.
            var km = kb.AddUnit(56, 1, "km");
            var m = kb.AddUnit(56, 2, "m");
            var cm = kb.AddUnit(56, 3, "cm");
            var h = kb.AddUnit(56, 4, "h");
            var s = kb.AddUnit(56, 5, "s");
            // With route 1 a relation reads as 1 IdA equals ValueC IdB, so 1 km is 1000 m.
            kb.AddRelation(1901, new Plex { Id = 101, IdA = km, IdB = m, Route = 1, ValueB = 1, ValueC = 1000 });
            kb.AddRelation(1901, new Plex { Id = 102, IdA = m, IdB = cm, Route = 1, ValueB = 1, ValueC = 100 });
            kb.AddRelation(1901, new Plex { Id = 103, IdA = h, IdB = s, Route = 1, ValueB = 1, ValueC = 3600 });

            var converter = new Converter(new CacheManager(kb, new ConsoleLogger()));
            Console.WriteLine("2.5 km in m: " + converter.Convert(km, m, 2.5));
            // No relation joins km and cm directly, so the two relations chain: 1 km = 1000 m =
            // 100000 cm.
            Console.WriteLine("1 km in cm: " + converter.Convert(km, cm, 1));
            Console.WriteLine("1.5 h in s: " + converter.Convert("h", "s", 1.5));
            // Unit 99 was never added, so the knowledge base answers 404, Convert returns null and
            // the null-conditional prints "null".
            Console.WriteLine("1 km in unit 99: " + (converter.Convert(km, LibId.GetULongId(56, 99), 1)?.ToString() ?? "null"));

            // A $(${group}?=text) block keeps its text only where the group matched, so "12kg and
            // 7" becomes "<12> and 7".
            var regex = new CustomRegex(@"(?<num>\d+)(?<unit>[a-z]+)?", "$(${unit}?=<)${num}$(${unit}?=>)");
            Console.WriteLine("12kg and 7: " + regex.Replace("12kg and 7"));
        }
    }
}
