// Stand-in for the UMKBCoreAPI package, which can't be had here: the client interface of the unit
// knowledge base and the request and response types that FennoNor.Utility uses, written from its
// callers.
using System.Collections.Generic;
using UMKBCoreAPI.Models.Api.Requests.Anj;
using UMKBCoreAPI.Models.Api.Requests.Umkb;
using UMKBCoreAPI.Models.Api.Responses.Anj;
using UMKBCoreAPI.Models.Api.Responses.Umkb;

namespace UMKBCoreAPI.Interfaces
{
    public interface IUmkbApiInterface
    {
        IUmkbApi Umkb { get; }
        IAnjApi Anj { get; }
    }

    public interface IUmkbApi
    {
        ResponseGetSemantic GetSemantic(RequestGetSemantic request);
    }

    public interface IAnjApi
    {
        ResponseSearchConceptList SearchConceptList(RequestSearchConceptList request);
    }
}

namespace UMKBCoreAPI.Models.Api.Requests.Umkb
{
    public class RequestGetSemantic
    {
        public List<string> LibId { get; set; }
        public List<ushort> Lib { get; set; }
        public List<ushort> Level { get; set; }
        public int Route { get; set; }
        public int Deep { get; set; }
    }
}

namespace UMKBCoreAPI.Models.Api.Requests.Anj
{
    public class RequestSearchConceptList
    {
        public List<string> Texts { get; set; }
        public int Chain { get; set; }
        public int Deep { get; set; }
        public int Linguistics { get; set; }
        public int Secondary { get; set; }
        public int Greedy { get; set; }
        public HashSet<ushort> Libs { get; set; }
    }
}

namespace UMKBCoreAPI.Models.Api.Responses
{
    public class Alert
    {
        public string Code { get; set; }
        public string Message { get; set; }

        public static Alert GetOk(string message)
        {
            return new Alert { Code = "200", Message = message };
        }
    }
}

namespace UMKBCoreAPI.Models.Api.Responses.Umkb
{
    /// <summary>
    /// One relation between two concepts; the ends are full ids (library and id packed).
    /// </summary>
    public class Plex
    {
        public ulong Id { get; set; }
        public ulong IdA { get; set; }
        public ulong IdB { get; set; }
        public int Type { get; set; }
        public int Route { get; set; }
        public int? ValueB { get; set; }
        public double? ValueC { get; set; }
    }

    public class ResponseGetSemantic
    {
        public Responses.Alert Alert { get; set; }
        public List<Plex> Graph { get; set; } = new List<Plex>();
        public Dictionary<ulong, string> Names { get; set; } = new Dictionary<ulong, string>();
    }
}

namespace UMKBCoreAPI.Models.Api.Responses.Anj
{
    /// <summary>
    /// A concept found by text: its library and its id inside that library.
    /// </summary>
    public class Concept
    {
        public ushort Lib { get; set; }
        public ulong Id { get; set; }
    }

    public class ResponseSearchConceptList
    {
        public Responses.Alert Alert { get; set; }
        public List<List<Concept>> Result { get; set; } = new List<List<Concept>>();
    }
}
