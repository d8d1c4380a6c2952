/*
 * Response body for a block test: whether it matched, and the tested position.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PaintCraft.StaticExtensions;

namespace PaintCraft.Services
{
    public class testforblockresponse : responseBody
    {

        public bool matches { get; set; }
        public position position { get; set; }
    }
}
