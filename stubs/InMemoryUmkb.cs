// Stand-in for the unit knowledge-base server behind IUmkbApiInterface, which can't be had here: an
// in-memory store of unit names and relations that its caller adds, answering the two requests that
// FennoNor.Utility sends.
using System.Collections.Generic;
using System.Linq;
using SMLite.Models;
using UMKBCoreAPI.Interfaces;
using UMKBCoreAPI.Models.Api.Requests.Anj;
using UMKBCoreAPI.Models.Api.Requests.Umkb;
using UMKBCoreAPI.Models.Api.Responses;
using UMKBCoreAPI.Models.Api.Responses.Anj;
using UMKBCoreAPI.Models.Api.Responses.Umkb;

namespace Stubs
{
    public class InMemoryUmkb : IUmkbApiInterface, IUmkbApi, IAnjApi
    {
        private readonly Dictionary<ulong, (ushort Lib, ulong Id, string Name)> units =
            new Dictionary<ulong, (ushort, ulong, string)>();
        private readonly List<(ushort Level, Plex Plex)> relations = new List<(ushort, Plex)>();

        public IUmkbApi Umkb => this;
        public IAnjApi Anj => this;

        /// <summary>
        /// Stores a unit and returns its full id, the library packed with the id.
        /// </summary>
        public ulong AddUnit(ushort lib, ulong id, string name)
        {
            var smid = LibId.GetULongId(lib, id);
            units[smid] = (lib, id, name);
            return smid;
        }

        public void AddRelation(ushort level, Plex plex)
        {
            relations.Add((level, plex));
        }

        /// <summary>
        /// Relations of the requested levels with a requested id at either end, one step deep, and
        /// the names of their ends; an id that is not stored makes the request fail with 404.
        /// </summary>
        public ResponseGetSemantic GetSemantic(RequestGetSemantic request)
        {
            var ids = new HashSet<ulong>();
            foreach (var text in request.LibId)
            {
                if (!ulong.TryParse(text, out var id) || !units.ContainsKey(id))
                {
                    return new ResponseGetSemantic { Alert = new Alert { Code = "404", Message = "Unknown id " + text } };
                }

                ids.Add(id);
            }

            var response = new ResponseGetSemantic { Alert = Alert.GetOk("OK") };
            foreach (var (level, plex) in relations)
            {
                if (request.Level.Contains(level) && (ids.Contains(plex.IdA) || ids.Contains(plex.IdB)))
                {
                    response.Graph.Add(plex);
                    response.Names[plex.IdA] = units[plex.IdA].Name;
                    response.Names[plex.IdB] = units[plex.IdB].Name;
                }
            }

            return response;
        }

        /// <summary>
        /// For each text in order, the stored units of the requested libraries named by it.
        /// </summary>
        public ResponseSearchConceptList SearchConceptList(RequestSearchConceptList request)
        {
            var response = new ResponseSearchConceptList { Alert = Alert.GetOk("OK") };
            foreach (var text in request.Texts)
            {
                response.Result.Add(units.Values
                    .Where(u => u.Name == text && request.Libs.Contains(u.Lib))
                    .Select(u => new Concept { Lib = u.Lib, Id = u.Id })
                    .ToList());
            }

            return response;
        }
    }
}
