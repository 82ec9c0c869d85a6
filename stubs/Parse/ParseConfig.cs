// Stand-in for the Parse SDK's ParseConfig: fetching it is a round trip to the server.
using System.Threading.Tasks;

namespace Parse
{
    public class ParseConfig
    {
        public static Task<ParseConfig> GetAsync()
        {
            return ParseStore.Run(store => new ParseConfig());
        }
    }
}
