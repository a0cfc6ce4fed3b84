/*
 * Data classes for a passive skill tree and its sprite art, with public fields so a JSON
 * serializer such as Json.NET can fill them by name. PoESkillTree keys Node and Group objects by
 * int, and keeps sprites and asset strings in two-level dictionaries keyed by string and then by
 * float. Sprite maps names to Art2D rectangles, and SpriteAtlas does the same through SpriteFrame
 * plus a Meta size. List and array fields start empty, so a load that omits them leaves no null,
 * but masteryEffects stays null when absent.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PoEClasses
{
    public class PoESkillTree
    {
        public Dictionary<int, Node> nodes = new Dictionary<int, Node>();
        public Dictionary<int, Group> groups = new Dictionary<int, Group>();
        public Dictionary<string, Dictionary<float, Sprite>> sprites = new Dictionary<string, Dictionary<float, Sprite>>();
        public Dictionary<string, Dictionary<float, string>> assets = new Dictionary<string, Dictionary<float, string>>();
        public string imageRoot;
    }

    public class Node
    {
        public int id;
        public string dn;
        public List<string> sd = new List<string>();
        public int g;
        public int o;
        public int oidx;
        public string icon;
        public string inactiveIcon;
        public List<int> ot = new List<int>();
        public bool not;
        public bool ks;
        public bool m;
        public bool isProxy;
        public bool isBlighted;
        public string ascendancyName;
        public bool isAscendancyStart;
        public bool isMultipleChoice;
        public bool isMultipleChoiceOption;
        public int passivePointsGranted;
        public int? classStartIndex;
        public MasteryEffect[] masteryEffects;
    }

    public class Group
    {
        public float x;
        public float y;
        public List<int> n = new List<int>();
        public bool isProxy;
    }

    public class Sprite
    {
        public string filename;
        public int w;
        public int h;
        public Dictionary<string, Art2D> coords = new Dictionary<string, Art2D>();
    }

    public class Art2D
    {
        public int x;
        public int y;
        public int w;
        public int h;
    }

    public class SpriteAtlas
    {
        public Dictionary<string, SpriteFrame> frames = new Dictionary<string, SpriteFrame>();
        public Meta meta;
    }

    public class SpriteFrame
    {
        public Art2D frame;
        public Art2D spriteSourceSize;
    }

    public class Meta
    {
        public Art2D size;
    }

    public class MasteryEffect
    {
        public int effect { get; set; }
        public string[] stats { get; set; } = new string[0];
        /// <summary>
        /// Description joins the stats with the platform newline, so two stats give two lines;
        /// JsonIgnore keeps this computed text out of serialized JSON.
        /// </summary>
        [JsonIgnore]
        public string Description => string.Join(Environment.NewLine, stats);
    }
}
