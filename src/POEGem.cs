/*
 * Init reads Gems.json through the IAccessAssets dependency service, deserializes a list and
 * replaces the static Gems map with it, keyed by Name.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace POEMate
{
    public class POEGem
    {
        public static Dictionary<string, POEGem> Gems = new Dictionary<string, POEGem>();

        public string Name;
        public string Color = "";
        public double CT;
        public string[] Tags = new string[0];
        public string[] Qt = new string[0];
        public string[] Attr = new string[0];
        public GemLevel[] Level = new GemLevel[0];

        public static void Init()
        {
            string json = DependencyService.Get<IAccessAssets>().ReadAsText("Gems.json");
            // Two gems with the same Name make ToDictionary throw, which leaves the previous map
            // in place.
            Gems = JsonConvert.DeserializeObject<List<POEGem>>(json).ToDictionary(p => p.Name);
        }
    }

    public class GemLevel
    {
        public double[] X = new double[0];
        public int MC;
    }
}
