/*
 * Models the passive skill tree. Reload parses the bundled tree JSON and the sprite-atlas JSON
 * into SkillNodes and StartNodes, group background images, node links and ascendancy disc
 * positions. Taps from the graph view pass through TapOnCoords to ActivateNode or DeactivateNode.
 * These walk the Neighbor lists breadth-first, and a committed change ends in
 * UpdateActiveNodesStates and then BuildStatsTotals. BuildStatsTotals parses the attribute text of
 * every active node into summed totals and sorts those totals into AttributeGroups. It then drives
 * the pseudo totals and the life/mana/ES and sustain calculators. Builds move in and out as base64
 * tree URLs through LoadFromURL and SaveToURL, and property setters raise PropertyChanged for data
 * binding.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NControl.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PoEClasses;
using System.Threading;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Serialization;
using System.Linq;
using System.IO;
using System.Net.Http;


namespace POEMate
{
    /// <summary>
    /// The static locator properties below read the instance stored in App.skilltree, so they only
    /// resolve after that field has been assigned.
    /// </summary>
    public class SkillTree : INotifyPropertyChanged
    {
        public int ScreenHeight, ScreenWidth;
        /// <summary>
        /// Reload fills AssetSprites, NodesSprites and FacesSprites from Assets.json, Nodes.json
        /// and Faces.json; every node, frame and start-face bitmap takes its texture rectangle and
        /// atlas size from one of them.
        /// </summary>
        public SpriteAtlas AssetSprites, NodesSprites, GroupsSprites, FacesSprites;
        /// <summary>
        /// Holds the JSON text cut out of the downloaded tree page; DownloadSkillTree writes it to
        /// SkillTreePath and also deserializes it to collect the image URLs.
        /// </summary>
        string skilltreeobj;
        /// <summary>
        /// Created only in StartTreeDownload, and only when Init leaves IsLoaded false;
        /// AbortTreeDownload and DownloadFileCompleted both use it.
        /// </summary>
        private BackgroundWorker downloader;
        ProgressBar bar;
        public string AppDataPath, AssetsPath, SkillTreePath, NodesJSONpath, FacesJSONpath, AssetsJSONpath;
        static object syncObject = new object(); // Lock for offence/defence update
        public string TreeAddress = "http://www.pathofexile.com/passive-skill-tree/";
        /// <summary>
        /// Indexed by class start index 0 to 6; entry i names the face frame in FacesSprites used
        /// for the StartNode whose classStartIndex is i.
        /// </summary>
        public List<string> ClassFaces = new List<string>() { "centerscion", "centermarauder", "centerranger", "centerwitch", "centerduelist", "centertemplar", "centershadow" };
        /// <summary>
        /// Indexed by node Size minus one when Reload looks up sprite coordinates, so Size 1 to 3
        /// pick the normal, notable and keystone sheets and Size 4 (mastery) picks masteryInactive.
        /// </summary>
        public List<string> SSCategories = new List<string>() { "normalActive", "notableActive", "keystoneActive", "masteryInactive" };
        /// <summary>
        /// Row is the class index in the same order as ClassFaces, and column is the ascendancy
        /// number minus one, as stored in byte 5 of a tree URL. Reload marks every node whose
        /// ascendancy appears in row 7 as IsAscendancy2.
        /// </summary>
        public readonly string[][] AscendancyNames = new string[8][]
            {
                new string[] { "Ascendant"},
                new string[] { "Juggernaut", "Berserker", "Chieftain" },
                new string[] { "Raider", "Deadeye", "Pathfinder" },
                new string[] { "Occultist", "Elementalist", "Necromancer" },
                new string[] { "Slayer", "Gladiator", "Champion" },
                new string[] { "Inquisitor", "Hierophant", "Guardian" },
                new string[] { "Assassin", "Trickster", "Saboteur" },
                new string[] { "Warden", "Warlock", "Primalist" }
            };
        /// <summary>
        /// LoadFromURL resets this to -1 and then sets it to the ascendancy byte read from a
        /// version 4 or later URL.
        /// </summary>
        public int AscendancyIndex = -1;
        /// <summary>
        /// Undirected edges as two-element node ID arrays, rebuilt by Reload; each pair is stored
        /// once and is also expanded into both nodes' Neighbor lists.
        /// </summary>
        public List<int[]> NodeLinks;
        public int BackgroundVBO = 123456789;
        /// <summary>
        /// Keyed by tree node ID. Reload also adds the three normal bandit nodes at IDs -1 to -3,
        /// plus the SpecialNodes entries that carry gem, aura and extra stats.
        /// </summary>
        public Dictionary<int, SkillNode> SkillNodes = new Dictionary<int, SkillNode>();
        /// <summary>
        /// Keyed by class start index 0 to 6, as read from each node's classStartIndex.
        /// </summary>
        public Dictionary<int, StartNode> StartNodes = new Dictionary<int, StartNode>();
        /// <summary>
        /// TapOnCoords compares each hit against this: the first tap on a node only previews the
        /// change, and a second tap on the same node commits it.
        /// </summary>
        public SkillNode LastTappedNode;
        public List<POEBitmap> AssetImages = new List<POEBitmap>();
        public POEBitmap InactiveFace;
        public POEBitmap SearchMask;
        public POEBitmap InactivePathColor;
        public POEBitmap ActivePathColor;
        public POEBitmap WillDeactivatePathColor;
        public POEBitmap WillActivatePathColor;
        public POEBitmap JewelRadiusColor;
        public POEBitmap InRadiusInactive;
        public POEBitmap InRadiusActive;
        public POEBitmap AscendancyButtonOff;
        public POEBitmap AscendancyButtonOn;
        public POEBitmap Ascendancy2ButtonOff;
        public POEBitmap Ascendancy2ButtonOn;
        public POEBitmap AscendancyStart;
        public POEBitmap CenterBitmap;
        public Dictionary<string, POEBitmap> JewelGems = new Dictionary<string, POEBitmap>();
        public List<POEBitmap> NodeFrames = new List<POEBitmap>();
        public bool IsLoaded = false;
        public Dictionary<string, AttributeCategory> AttributeCategories = new Dictionary<string, AttributeCategory>();
        /// <summary>
        /// Replaced on every BuildStatsTotals run with the summed value of each parsed attribute
        /// category; CharLevel reads the "+ Passive Point" entry from it.
        /// </summary>
        public SafeDictionary<string, double> StatsTotal = new SafeDictionary<string, double>();
        public Dictionary<string, AttributeGroup> AttributeGroups = new Dictionary<string, AttributeGroup>();
        public LifeManaES LifeManaESStats;
        public SafeDictionary<string, double> Pseudos = new SafeDictionary<string, double>();
        public VMPseudoSettings PseudoSettings;
        public AuraReservation Auras;
        public Sustain MainSkillSustain;
        /// <summary>
        /// These static accessors let bindings reach the shared instance's calculators without
        /// holding a reference to the tree.
        /// </summary>
        public static LifeManaES LifeManaESStatsLocator => App.skilltree.LifeManaESStats;
        public static AuraReservation AuraReservationLocator => App.skilltree.Auras;
        public static Sustain SustainLocator => App.skilltree.MainSkillSustain;
        public static VMPseudoSettings VMPseudoSettingsLocator => App.skilltree.PseudoSettings;
        /// <summary>
        /// When true, BuildStatsTotals returns at once, so callers can set several properties in a
        /// row and rebuild the totals once at the end.
        /// </summary>
        public bool SuppressBuildTotals = false;
        /// <summary>
        /// Init loads this build after every Reload.
        /// </summary>
        public string DefaultBuild = "http://www.pathofexile.com/passive-skill-tree/AAAAAwAA5dGLqg==";
        /// <summary>
        /// ci starts at -1 so that the first assignment of ClassIndex = 0 does not hit the early
        /// return for an unchanged value.
        /// </summary>
        private int ci = -1;
        private int ci2 = 8; // start at no secondary class
        /// <summary>
        /// These six dictionaries are keyed by ascendancy name and filled by InitAscendancyCenters.
        /// MoveAscendancyNodesToDisc reads the two disc-centre maps; the button centres and
        /// rotations are there for drawing.
        /// </summary>
        public Dictionary<string, Point> AscendancyCenter = new Dictionary<string, Point>();
        public Dictionary<string, Point> AscendancyButtonCenter = new Dictionary<string, Point>();
        public Dictionary<string, double> AscendancyButtonRotation = new Dictionary<string, double>();
        public Dictionary<string, Point> Ascendancy2Center = new Dictionary<string, Point>();
        public Dictionary<string, Point> Ascendancy2ButtonCenter = new Dictionary<string, Point>();
        public Dictionary<string, double> Ascendancy2ButtonRotation = new Dictionary<string, double>();
        /// <summary>
        /// An empty string means no secondary ascendancy is chosen; AscendancyClass and
        /// Ascendancy2Class both test for it before moving the secondary disc.
        /// </summary>
        private string ascendancy2Class = "";
        public List<string> HiddenGroups = new List<string>();
        /// <summary>
        /// For each ascendancy name found on the nodes, finds the start node of its base class and
        /// computes where its two buttons and two discs sit around that start node. The primary
        /// button and disc sit on one side of the start node along a line through the tree origin,
        /// and the secondary ones sit on the opposite side. It needs StartNodes filled and must run
        /// before MoveAscendancyNodesToDisc.
        /// </summary>
        public void InitAscendancyCenters()
        {
            // A 499-pixel square bitmap whose Scale and Width size the offsets below; it is never
            // drawn.
            POEBitmap bitmap = new POEBitmap();
            bitmap.Height = bitmap.Width = 499;
            AscendancyCenter.Clear();
            Ascendancy2Center.Clear();
            AscendancyButtonCenter.Clear();
            Ascendancy2ButtonCenter.Clear();
            AscendancyButtonRotation.Clear();
            Ascendancy2ButtonRotation.Clear();
            // Each base class takes three consecutive entries, with Scion padded to three by
            // repeating Ascendant, so that an entry's position divided by three gives the class
            // start index.
            List<string> AllAscendancies = new List<string> { "Ascendant", "Ascendant", "Ascendant", "Juggernaut", "Berserker", "Chieftain", "Deadeye", "Raider", "Pathfinder", "Necromancer", "Elementalist", "Occultist",
            "Slayer", "Gladiator", "Champion", "Inquisitor", "Hierophant", "Guardian", "Assassin", "Saboteur", "Trickster", "Warden", "Warlock", "Primalist" };
            foreach (var AscName in SkillNodes.Values.Select(p => p.Ascendancy).Distinct())
            {
                if (AscName == null)
                    continue;
                // Example: "Deadeye" is entry 6, and 6 / 3 gives start index 2. Warden, Warlock
                // and Primalist are entries 21 to 23 and give 7, which the check below skips. A
                // name that is not in the list gives IndexOf -1, and -1 / 3.0 truncates to 0.
                int Start = (int)(Math.Truncate(AllAscendancies.IndexOf(AscName) / 3.0));
                if (Start > 6) // safety feature for new ascendancy classes
                    continue;
                Point Center = StartNodes[Start].Position;
                int r = 270;
                double anx = 0, any = 1;
                // Unit direction from the tree origin to the start node, with Y flipped. A start
                // node within 10 units of the origin on both axes keeps the default (0, 1), which
                // gives angle 0.
                double module = Math.Sqrt(Center.X * Center.X + Center.Y * Center.Y);
                if (!(Math.Abs(Center.X) < 10 && Math.Abs(Center.Y) < 10))
                {
                    anx = Center.X / module;
                    any = -Center.Y / module;
                }
                // Atan2(x, y) measures the angle from the up axis. Example: a start node at (1000,
                // 0) gives direction (1, 0), so the angle is pi/2 and cos(angle + pi/2) = -1. The
                // primary button then lands 270·Scale toward the origin, at x = 1000 - 270·Scale.
                double angle = Math.Atan2(anx, any);
                AscendancyButtonRotation.Add(AscName, angle);
                // The secondary button sits on the opposite side, so its rotation is mirrored as
                // pi minus the primary angle.
                Ascendancy2ButtonRotation.Add(AscName, Math.PI - angle);
                double x = Center.X + r * Math.Cos(angle + Math.PI / 2) * bitmap.Scale;
                double y = Center.Y + r * Math.Sin(angle + Math.PI / 2) * bitmap.Scale;
                AscendancyButtonCenter.Add(AscName, new Point(x, y));
                // The secondary button uses a radius 40 shorter than the primary one and is
                // subtracted, which puts it on the outer side of the start node.
                double x2 = Center.X - (r - 40) * Math.Cos(angle + Math.PI / 2) * bitmap.Scale;
                double y2 = Center.Y - (r - 40) * Math.Sin(angle + Math.PI / 2) * bitmap.Scale;
                Ascendancy2ButtonCenter.Add(AscName, new Point(x2, y2));
                // The primary disc centre is pushed out by the radius plus half the disc width;
                // Ascendant uses a radius of 300 and every other ascendancy uses 260.
                if (AscName == "Ascendant")
                    r = 300;
                else
                    r = 260;
                double xa = Center.X + (r + bitmap.Width * bitmap.Scale / 2.0) * Math.Cos(angle + Math.PI / 2);
                double ya = Center.Y + (r + bitmap.Width * bitmap.Scale / 2.0) * Math.Sin(angle + Math.PI / 2);
                AscendancyCenter.Add(AscName, new Point(xa, ya));
                // The secondary disc always uses radius 260 and lies on the opposite side of the
                // start node from the primary disc.
                r = 260;
                double xa2 = Center.X - (r + bitmap.Width * bitmap.Scale / 2.0) * Math.Cos(angle + Math.PI / 2);
                double ya2 = Center.Y - (r + bitmap.Width * bitmap.Scale / 2.0) * Math.Sin(angle + Math.PI / 2);
                Ascendancy2Center.Add(AscName, new Point(xa2, ya2));

            }
        }


        /// <summary>
        /// Text-only reward lists exposed through the bandit reward properties; the stats that are
        /// actually counted come from the bandit SkillNodes that Reload adds.
        /// </summary>
        public List<string> normalBanditRewards = new List<string>() { "OAK:  1% life regen/sec,  2% physical damage reduction,  20% increased physical damage",
            "ALIRA:  5 mana regen/sec,  20% increased critical strike multiplier,  +15% to all elemental resistance",
            "KRAITYN:  6% increased Attack, Cast and Movement Speed,  3% dodge attacks" };
        public List<string> cruelBanditRewards = new List<string>() { "16% Phys Dmg", "5% Cast Spd", "8% Attack Spd" };
        public List<string> mercilessBanditRewards = new List<string>() { "Endurance", "Power", "Frenzy" };

        /// <summary>
        /// The secondary class start index, where 8 means none. Switching to 8 keeps the old
        /// secondary start node active only when it is also the primary class. Any other value
        /// activates that class's start node and matching SkillNode; the previous secondary's start
        /// node is left as it is.
        /// </summary>
        public int ClassIndex2
        {
            set
            {
                if (ci2 != value)
                {
                    if (value == 8) // no class
                    {
                        StartNodes[ci2].IsActive = ci2 == ci;
                        SkillNodes[StartNodes[ci2].NodeID].IsActive = ci2 == ci;
                    }
                    else
                    {
                        StartNodes[value].IsActive = true;
                        SkillNodes[StartNodes[value].NodeID].IsActive = true;
                    }
                    ci2 = value;
                    NotifyPropertyChanged("ClassIndex2");
                }
            }
            get
            {
                return ci2;
            }
        }
        /// <summary>
        /// Switching class deactivates the old start node, activates the new one, and then prunes.
        /// The new start has to be active before UpdateActiveNodesStates, because ConnectedToStart
        /// searches for it as the root. Without that, every allocated node would be dropped. The
        /// camera then moves to the class, and the totals are rebuilt.
        /// </summary>
        public int ClassIndex
        {
            set
            {
                if (ci == value)
                    return;
                // The ContainsKey guard covers the first assignment, when ci is still -1 and has
                // no start node.
                if (StartNodes.ContainsKey(ci))
                {
                    StartNodes[ci].IsActive = false;
                    SkillNodes[StartNodes[ci].NodeID].IsActive = false;
                }
                ci = value;
                NotifyPropertyChanged("ClassIndex");
                int id = StartNodes[ci].NodeID;
                if (StartNodes.ContainsKey(ci))
                {
                    StartNodes[ci].IsActive = true;
                    SkillNodes[StartNodes[ci].NodeID].IsActive = true;
                }
                UpdateActiveNodesStates();
                App.UI.GraphViewControl.MoveToChar(ci);
                BuildStatsTotals();
            }
            get
            {
                return ci;
            }
        }


        private string ascendancyClass = "";
        /// <summary>
        /// Changing the primary ascendancy deactivates every node of the old one. Leaving Ascendant
        /// also resets ClassIndex2 to 8 and re-prunes, because Ascendant "Path of the" nodes are
        /// what set a secondary class. A chosen secondary disc is then repositioned against the new
        /// primary's Ascendancy2Center entry.
        /// </summary>
        public string AscendancyClass
        {
            set
            {
                if (ascendancyClass != value)
                {
                    foreach (var node in SkillNodes.Values.Where(p => p.Ascendancy == ascendancyClass))
                        node.IsActive = false;
                    if (ascendancyClass == "Ascendant")
                    {
                        ClassIndex2 = 8;
                        UpdateActiveNodesStates();
                    }
                    ascendancyClass = value;
                    NotifyPropertyChanged("AscendancyClass");
                    // The IsLoaded check skips repositioning while Reload or an initial load is
                    // still filling the node table.
                    if (IsLoaded && ascendancy2Class != "")
                        MoveAscendancyNodesToDisc(ascendancy2Class, ascendancyClass);
                    BuildStatsTotals();
                }
            }
            get
            {
                return ascendancyClass;
            }
        }
        /// <summary>
        /// Switching the secondary ascendancy deactivates the old one's nodes and activates the
        /// start node of the new one. The new ascendancy must have a node with AscendancyStart,
        /// because FirstOrDefault would otherwise return null. The secondary disc is then moved
        /// next to the current primary ascendancy.
        /// </summary>
        public string Ascendancy2Class
        {
            set
            {
                if (ascendancy2Class != value)
                {
                    if (ascendancy2Class != "")
                    {
                        foreach (var node in SkillNodes.Values.Where(p => p.Ascendancy == ascendancy2Class))
                            node.IsActive = false;
                    }
                    ascendancy2Class = value;
                    NotifyPropertyChanged("Ascendancy2Class");
                    if (ascendancy2Class != "")
                    {
                        var node = SkillNodes.Values.FirstOrDefault(p => p.Ascendancy == ascendancy2Class && p.AscendancyStart);
                        node.IsActive = true;
                        if (IsLoaded)
                            MoveAscendancyNodesToDisc(ascendancy2Class, ascendancyClass);
                    }
                    BuildStatsTotals();
                }
            }
            get
            {
                return ascendancy2Class;
            }
        }
        /// <summary>
        /// Counts active nodes that cost a passive point. Sizes 1 to 3 and masteries are counted,
        /// while ascendancy and blighted nodes are not. Class start nodes have Size 4 and are not
        /// masteries, so they are never counted.
        /// </summary>
        public int PointsSpent
        {
            get
            {
                return SkillNodes.Values.Count(node =>
                {
                    if (node.IsActive && (node.Size < 4 || node.IsMastery) && !node.IsAscendancy)
                        return !node.IsBlighted;
                    else
                        return false;
                });
            }
        }
        /// <summary>
        /// Ascendancy points spent on the primary ascendancy. The free start node and the
        /// multiple-choice ring node are left out, so each counted node is one point against the
        /// 8-point cap that ActivateNode and HandleMultipleChoiceNode enforce.
        /// </summary>
        public int AscendancyPointsSpent
        {
            get
            {
                return SkillNodes.Values.Count(node => node.IsActive && node.IsAscendancy && !node.IsAscendancy2 && !node.AscendancyStart && !node.MultipleChoiseNode && !node.IsBlighted);
            }
        }
        public int Ascendancy2PointsSpent
        {
            get
            {
                return SkillNodes.Values.Count(node => node.IsActive && node.IsAscendancy && node.IsAscendancy2 && !node.AscendancyStart && !node.MultipleChoiseNode && !node.IsBlighted);
            }
        }
        /// <summary>
        /// Turns points spent into a character level by removing the passives granted by quests at
        /// the act thresholds. BanditNormal 0 adds 2 bonus points; the 10 and 20 bonuses are fixed
        /// at 0. The blocks are tested in order, and a later match overwrites an earlier one.
        /// Example with BanditNormal 0: 20 points give level 21, 30 to 38 points give level 30, and
        /// 45 points give 1 + 45 - 7 - 2 = 37.
        /// </summary>
        public int CharLevel
        {
            get
            {
                int ret = 1;
                int bonusTrialPassives = BanditNormal == 0 ? 2 : 0;
                int bonusTrialPassives10 = 0;
                int bonusTrialPassives20 = 0;
                int points = PointsSpent;
                if (points <= 29)
                {
                    ret = 1 + points;
                }
                if (points > 29 && points <= 36 + bonusTrialPassives)
                {
                    ret = 30;
                }
                if (points > 36 + bonusTrialPassives && points <= 53 + bonusTrialPassives)
                {
                    ret = 1 + points - 7 - bonusTrialPassives;
                }
                if (points > 51 + bonusTrialPassives && points <= 58 + bonusTrialPassives + bonusTrialPassives10)
                {
                    ret = 45;
                }
                if (points > 58 + bonusTrialPassives + bonusTrialPassives10 && points <= 73 + bonusTrialPassives + bonusTrialPassives10)
                {
                    ret = 1 + points - 14 - bonusTrialPassives - bonusTrialPassives10;
                }
                if (points > 73 + bonusTrialPassives + bonusTrialPassives10 && points <= 80 + bonusTrialPassives + bonusTrialPassives10 + bonusTrialPassives20)
                {
                    ret = 60;
                }
                if (points > 80 + bonusTrialPassives + bonusTrialPassives10 + bonusTrialPassives20)
                {
                    ret = 1 + points - 22 - bonusTrialPassives - bonusTrialPassives10 - bonusTrialPassives20;
                }
                // Points granted by nodes come back as "+ Passive Point" totals, and these lower
                // the level needed, because those points were not earned by levelling.
                return ret - (int)StatsTotal["+ Passive Point"];
            }
        }

        /// <summary>
        /// The normal bandit choice: 0 is none and 1 to 3 pick one bandit. CharLevel is notified as
        /// well, because its bonus points depend on whether this is 0.
        /// </summary>
        public int BanditNormal
        {
            set
            {
                if (banditNormal != value)
                {
                    banditNormal = value;
                    NotifyPropertyChanged("CharLevel");
                    NotifyPropertyChanged("BanditRewards");
                    NotifyPropertyChanged("BanditNormal");
                    ActivateBanditsNodes(-1, value);
                }
            }
            get
            {
                return banditNormal;
            }
        }
        /// <summary>
        /// Same pattern for the cruel choice, which toggles the node IDs -4 to -6.
        /// </summary>
        public int BanditCruel
        {
            set
            {
                if (banditCruel != value)
                {
                    banditCruel = value;
                    NotifyPropertyChanged("BanditRewards");
                    NotifyPropertyChanged("BanditCruel");
                    ActivateBanditsNodes(-4, value);
                }
            }
            get
            {
                return banditCruel;
            }
        }
        /// <summary>
        /// Same pattern for the merciless choice, which toggles the node IDs -7 to -9.
        /// </summary>
        public int BanditMerciless
        {
            set
            {
                if (banditMerciless != value)
                {
                    banditMerciless = value;
                    NotifyPropertyChanged("BanditRewards");
                    NotifyPropertyChanged("BanditMerciless");
                    ActivateBanditsNodes(-7, value);
                }
            }
            get
            {
                return banditMerciless;
            }
        }
        public List<string> NormalBanditRewards
        {
            get
            {
                return normalBanditRewards;
            }
            set
            {
                if (normalBanditRewards != value)
                {
                    normalBanditRewards = value;
                    NotifyPropertyChanged("NormalBanditRewards");
                }
            }
        }
        public List<string> CruelBanditRewards
        {
            get
            {
                return cruelBanditRewards;
            }
            // Raises PropertyChanged for both the normal and the cruel list when the reference
            // changes, and for the cruel list even when it does not.
            set
            {
                if (cruelBanditRewards != value)
                {
                    cruelBanditRewards = value;
                    NotifyPropertyChanged("NormalBanditRewards");
                }
                NotifyPropertyChanged("CruelBanditRewards");
            }
        }
        public List<string> MercilessBanditRewards
        {
            get
            {
                return mercilessBanditRewards;
            }
            // Raises PropertyChanged for both the normal and the merciless list when the reference
            // changes, and for the merciless list even when it does not.
            set
            {
                if (mercilessBanditRewards != value)
                {
                    mercilessBanditRewards = value;
                    NotifyPropertyChanged("NormalBanditRewards");
                }
                NotifyPropertyChanged("MercilessBanditRewards");
            }
        }
        /// <summary>
        /// The three bandit choices packed as three digits, such as "200". The setter compares
        /// ordinally, parses only the first character and assigns it to BanditNormal; ResetTree
        /// passes "000".
        /// </summary>
        public string BanditRewards
        {
            get
            {
                return string.Format("{0}{1}{2}", BanditNormal, BanditCruel, BanditMerciless);
            }
            set
            {
                if (string.Equals(BanditRewards, value, System.StringComparison.Ordinal))
                    return;
                BanditNormal = Convert.ToInt32(value.Substring(0, 1));
                NotifyPropertyChanged("BanditRewards");
            }
        }
        private int banditNormal;
        private int banditCruel;
        private int banditMerciless;


        /// <summary>
        /// Start is the highest of three consecutive negative bandit node IDs. All three are
        /// switched off, and then value 1, 2 or 3 activates Start + 1 - value. Example: Start -1
        /// with value 2 activates -2, and value 0 leaves all three off. The totals are always
        /// rebuilt.
        /// </summary>
        void ActivateBanditsNodes(int Start, int value)
        {
            SkillNodes[Start].IsActive = false;
            SkillNodes[Start - 1].IsActive = false;
            SkillNodes[Start - 2].IsActive = false;
            if (value > 0 && value < 4)
                SkillNodes[Start + 1 - value].IsActive = true;
            BuildStatsTotals();
        }


        /// <summary>
        /// Download bookkeeping shared by the worker thread and the WebClient completion callbacks:
        /// counter counts completed files, nActiveThreads counts downloads in flight, and
        /// maxcounter is the number of URLs. They are changed through Interlocked.
        /// </summary>
        private int counter, nActiveThreads, maxcounter;
        static float NodeRectSize = 60f;
        /// <summary>
        /// notifier releases the worker once the last file completes; notifier2 is a gate that
        /// keeps fewer than 20 downloads running at a time.
        /// </summary>
        System.Threading.AutoResetEvent notifier, notifier2;
        /// <summary>
        /// Creates the calculators the stat pipeline feeds, and the attribute categories with their
        /// keywords. BuildStatsTotals walks the categories in enumeration order, and each total key
        /// goes to the first category whose keyword it contains. Keys that match a Misc keyword are
        /// held back for Misc, which takes everything left over.
        /// </summary>
        public SkillTree()
        {
            LifeManaESStats = new LifeManaES(this);
            PseudoSettings = new VMPseudoSettings();
            Auras = new AuraReservation(this);
            MainSkillSustain = new Sustain();
            AttributeCategories.Add("Pseudo Totals", new AttributeCategory("Pseudo Totals", null));
            AttributeCategories.Add("Attributes", new AttributeCategory("Attributes", new string[] { "to strength", "to intelligence", "to dexterity" }));
            AttributeCategories.Add("Life", new AttributeCategory("Life", new string[] { "life" }));
            AttributeCategories.Add("Mana", new AttributeCategory("Mana", new string[] { "mana" }));
            AttributeCategories.Add("Defence", new AttributeCategory("Defence", new string[] { "resistance", "armour", "evasion", "energy shield", "defences", "block", "dodge", "damage reduction", "mana before life" }));
            AttributeCategories.Add("Offence", new AttributeCategory("Offence", new string[] { "damage", "attack speed", "cast speed", "accuracy", "crit" }));
            AttributeCategories.Add("Misc", new AttributeCategory("Misc", new string[] { "minion", "totem life", "totems gain", "totems have % additional", "damage converted", "non-fire damage", "damage penetrates", "energy shield to mana", "enemies you hit with elemental damage" }));
            AttributeGroups.Add("Pseudo Totals", new AttributeGroup("Pseudo Totals"));
            AttributeGroups.Add("Attributes", new AttributeGroup("Attributes"));
            AttributeGroups.Add("Life", new AttributeGroup("Life"));
            AttributeGroups.Add("Mana", new AttributeGroup("Mana"));
            AttributeGroups.Add("Defence", new AttributeGroup("Defence"));
            AttributeGroups.Add("Offence", new AttributeGroup("Offence"));
            AttributeGroups.Add("Misc", new AttributeGroup("Misc"));
            PseudoSummary.InitSortOrder();

        }


        void DownloadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The worker reports progress as a percentage from 0 to 100, and the progress bar
            // expects a value from 0 to 1.
            bar.Progress = e.ProgressPercentage / 100.0;
        }

        void DownloadComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            // A finished, uncancelled download rebuilds the tree through Init.
            if (!e.Cancelled)
                Init();
        }
        /// <summary>
        /// Loads the tree synchronously first; the background download starts only if that load
        /// leaves IsLoaded false. The progress bar is looked up by name on App.UI, so that element
        /// must exist.
        /// </summary>
        public void StartTreeDownload()
        {
            Init();
            if (!IsLoaded) // means SkillTree.json was not found
            {
                bar = App.UI.FindByName("DLProgress") as ProgressBar;
                downloader = new BackgroundWorker();
                downloader.ProgressChanged += DownloadProgressChanged;
                downloader.DoWork += DownloadSkillTree;
                downloader.RunWorkerCompleted += DownloadComplete;
                downloader.WorkerReportsProgress = true;
                downloader.WorkerSupportsCancellation = true;
                downloader.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Requires that StartTreeDownload has actually created the worker; otherwise downloader is
        /// null.
        /// </summary>
        public void AbortTreeDownload()
        {
            downloader.CancelAsync();
        }
        /// <summary>
        /// Runs once for each finished file, on a callback thread. It disposes that file's client
        /// and reports progress as done·100/maxcounter. It then lowers the in-flight count, reopens
        /// the gate once the count drops below 20, and signals the worker when done reaches
        /// maxcounter. Callbacks that arrive after the worker has stopped only dispose their
        /// client.
        /// </summary>
        void DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            if (!downloader.IsBusy)
                return;
            int done = Interlocked.Increment(ref counter);
            downloader.ReportProgress(done * 100 / maxcounter);
            if (Interlocked.Decrement(ref nActiveThreads) < 20)
                notifier2.Set();
            if (done == maxcounter)
                notifier.Set();
        }
        /// <summary>
        /// Runs on the worker thread. It fetches the tree page, cuts out the tree JSON and saves
        /// it, then empties the assets folder and downloads every node icon and asset image into
        /// it, at most 20 at a time. It blocks until the last completion signals. It uses
        /// AssetsPath and SkillTreePath, which the shown code never assigns, so callers must set
        /// them first.
        /// </summary>
        public void DownloadSkillTree(object sender, DoWorkEventArgs e)
        {
            WebClient client = new WebClient();
            notifier = new AutoResetEvent(false);
            notifier2 = new AutoResetEvent(true);
            client.DownloadFileCompleted += DownloadFileCompleted;

            string pagesource = client.DownloadString(TreeAddress);
            client.Dispose();
            Regex reSkillTree = new Regex("var passiveSkillTreeData.*");
            // The regex keeps the script line starting at the tree variable. "root" becomes "main"
            // and the escaped "\/" becomes "/", so the text deserializes as PoESkillTree.
            skilltreeobj = reSkillTree.Match(pagesource).Value.Replace("root", "main").Replace("\\/", "/");
            // Removes the first 27 characters, the length of "var passiveSkillTreeData = ", and
            // the last two characters, leaving only the JSON value.
            skilltreeobj = skilltreeobj.Substring(27, skilltreeobj.Length - 27 - 2) ?? "";

            if (Directory.Exists(AssetsPath))
                Directory.Delete(AssetsPath, true);
            Directory.CreateDirectory(AssetsPath);
            if (File.Exists(SkillTreePath))
                File.Delete(SkillTreePath);
            File.WriteAllText(SkillTreePath, skilltreeobj);
            // The tree is marked unloaded until DownloadComplete runs Init.
            IsLoaded = false;

            PoEClasses.PoESkillTree st = JsonConvert.DeserializeObject<PoEClasses.PoESkillTree>(skilltreeobj);
            // The last character of imageRoot is removed before the node icon paths are appended
            // to it.
            string baseurl = st.imageRoot.Remove(st.imageRoot.Length - 1);

            // Node icons are de-duplicated; the asset images are taken only from entries that have
            // a 0.3835 zoom key.
            List<string> Urls = st.nodes.Values.Select(p => baseurl + p.icon).Distinct().ToList();
            foreach (var image in st.assets)
                if (image.Value.ContainsKey(0.3835f))
                    Urls.Add(image.Value[0.3835f]);

            counter = 1;
            maxcounter = Urls.Count;

            // Each pass first waits on the gate. Cancellation is checked before each new file
            // starts, so downloads already in flight still finish. Each file is saved under the
            // text after the last '/' of its URL.
            foreach (string imageUrl in Urls)
            {
                notifier2.WaitOne();

                WebClient client2 = new WebClient();
                client2.DownloadFileCompleted += DownloadFileCompleted;

                if (downloader.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                var filename = imageUrl.Substring(imageUrl.LastIndexOf('/') + 1);
                string path = Path.Combine(AssetsPath, filename);
                client2.DownloadFileAsync(new Uri(imageUrl), path);
                // When the in-flight count reaches 20, the gate is closed, so the next WaitOne
                // blocks until a completion brings the count below 20.
                if (Interlocked.Increment(ref nActiveThreads) >= 20)
                    notifier2.Reset();
            }

            // Keeps the worker alive until the completions finish; only after that does
            // RunWorkerCompleted fire and call Init.
            notifier.WaitOne();
        }
        /// <summary>
        /// Rebuilds the node table, selects class 0 and loads DefaultBuild. The start node is
        /// activated explicitly, because Reload recreates every node as inactive. If ci was already
        /// 0 from an earlier load, the ClassIndex setter returns without touching the new nodes.
        /// </summary>
        public void Init()
        {
            Reload();
            ClassIndex = 0;
            StartNodes[ClassIndex].IsActive = true;
            SkillNodes[StartNodes[ClassIndex].NodeID].IsActive = true;
            App.UI.GraphViewControl.skilltree = this;
            LoadFromURL(DefaultBuild);
        }
        /// <summary>
        /// Clears and rebuilds all tree state from the four bundled JSON assets. The steps are:
        /// sprite bitmaps, SkillNodes and StartNodes from the tree nodes, group background images,
        /// ascendancy disc placement, links and neighbour lists, and finally the bandit and special
        /// pseudo-nodes. IsLoaded is false for the whole rebuild and becomes true only at the end.
        /// </summary>
        public void Reload()
        {
            SkillNodes.Clear();
            AssetImages.Clear();
            NodeFrames.Clear();
            JewelGems.Clear();
            StartNodes.Clear();
            IsLoaded = false;
            IAccessAssets loader = DependencyService.Get<IAccessAssets>();
            string skilltreeTxt = loader.ReadAsText("POESkillTree.json");
            string nodesTxt = loader.ReadAsText("Nodes.json");
            string facesTxt = loader.ReadAsText("Faces.json");
            string assetsTxt = loader.ReadAsText("Assets.json");

            PoESkillTree st = JsonConvert.DeserializeObject<PoESkillTree>(skilltreeTxt);
            NodesSprites = JsonConvert.DeserializeObject<SpriteAtlas>(nodesTxt);
            FacesSprites = JsonConvert.DeserializeObject<SpriteAtlas>(facesTxt);
            AssetSprites = JsonConvert.DeserializeObject<SpriteAtlas>(assetsTxt);

            // Every atlas frame whose name contains "Color" is shrunk: sampling starts 4 rows
            // lower and, since the height drops by 10, ends 6 rows higher.
            foreach (var res in AssetSprites.frames.Keys.Where(p => p.Contains("Color")))
            {
                AssetSprites.frames[res].frame.y = AssetSprites.frames[res].frame.y + 4;
                AssetSprites.frames[res].frame.h = AssetSprites.frames[res].frame.h - 10;
            }

            // Index 0 holds an empty bitmap. The frames follow in the order normal, notable,
            // keystone, small ascendancy and large ascendancy.
            NodeFrames.Add(new POEBitmap());
            NodeFrames.Add(new POEBitmap(NodesSprites.frames["Skill_Frame_Allocated.png"].frame, NodesSprites.meta.size.w, NodesSprites.meta.size.h));
            NodeFrames.Add(new POEBitmap(NodesSprites.frames["NotableFrameAllocated.png"].frame, NodesSprites.meta.size.w, NodesSprites.meta.size.h));
            NodeFrames.Add(new POEBitmap(NodesSprites.frames["KeystoneFrameAllocated.png"].frame, NodesSprites.meta.size.w, NodesSprites.meta.size.h));
            NodeFrames.Add(new POEBitmap(NodesSprites.frames["AscendancySmallFrameAllocated.png"].frame, NodesSprites.meta.size.w, NodesSprites.meta.size.h));
            NodeFrames.Add(new POEBitmap(NodesSprites.frames["AscendancyLargeFrameAllocated.png"].frame, NodesSprites.meta.size.w, NodesSprites.meta.size.h));

            InactiveFace = new POEBitmap(FacesSprites.frames["Start_Node_Background.gif"].frame, FacesSprites.meta.size.w, FacesSprites.meta.size.h);
            InactivePathColor = new POEBitmap(AssetSprites.frames["InactivePathColor.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h);
            ActivePathColor = new POEBitmap(AssetSprites.frames["ActivePathColor.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h);
            WillDeactivatePathColor = new POEBitmap(AssetSprites.frames["WillDeactivatePathColor.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h);
            WillActivatePathColor = new POEBitmap(AssetSprites.frames["WillActivatePathColor.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h);
            SearchMask = new POEBitmap(AssetSprites.frames["SearchMask.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h);
            JewelRadiusColor = new POEBitmap(AssetSprites.frames["JewelRadiusColor.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h);
            InRadiusInactive = new POEBitmap(AssetSprites.frames["InRadiusInactive.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h);
            InRadiusActive = new POEBitmap(AssetSprites.frames["InRadiusActive.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h);
            AscendancyStart = new POEBitmap(AssetSprites.frames["AscendancyStart.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h);
            AscendancyButtonOff = new POEBitmap(AssetSprites.frames["AscendancyButtonOff.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h);
            AscendancyButtonOn = new POEBitmap(AssetSprites.frames["AscendancyButtonOn.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h);
            Ascendancy2ButtonOff = new POEBitmap(AssetSprites.frames["Ascendancy2ButtonOff.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h);
            Ascendancy2ButtonOn = new POEBitmap(AssetSprites.frames["Ascendancy2ButtonOn.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h);
            JewelGems.Add("None", new POEBitmap(AssetSprites.frames["JewelEmpty.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h));
            JewelGems.Add("Crimson", new POEBitmap(AssetSprites.frames["JewelRed.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h));
            JewelGems.Add("Viridian", new POEBitmap(AssetSprites.frames["JewelGreen.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h));
            JewelGems.Add("Cobalt", new POEBitmap(AssetSprites.frames["JewelBlue.png"].frame, AssetSprites.meta.size.w, AssetSprites.meta.size.h));
            // Skipped entries: nodes without a display name, medium and small jewel sockets, proxy
            // nodes, and nodes in group 0. The remaining sockets are all renamed "Jewel Socket".
            foreach (PoEClasses.Node node in st.nodes.Values)
            {
                if (string.IsNullOrEmpty(node.dn)) continue;
                if (node.dn == "Medium Jewel Socket") continue;
                if (node.dn == "Small Jewel Socket") continue;
                if (node.isProxy) continue;
                if (node.g == 0) continue;
                SkillNode p = new SkillNode()
                {
                    ID = node.id,
                    Name = node.dn.Contains("Jewel Socket") ? "Jewel Socket" : node.dn,
                    Attributes = node.sd.ToArray(),
                    GroupSize = node.o,
                    IsSocket = node.dn.Contains("Jewel Socket"),
                    OrbitIndex = node.oidx,
                    FileName = node.icon.Substring(node.icon.LastIndexOf('/') + 1),
                    linkID = node.ot,
                    Ascendancy = node.ascendancyName,
                    IsAscendancy = node.ascendancyName != null,
                    AscendancyStart = node.isAscendancyStart,
                    MultipleChoiseNode = node.isMultipleChoice,
                    MultipleChoiseOption = node.isMultipleChoiceOption,
                    IsBlighted = node.isBlighted
                };
                // Size codes: 2 for sockets and notables, 3 for keystones, 4 for masteries and 1
                // for everything else. Class start nodes are forced to 4 further down.
                if (p.IsSocket || node.not == true)
                    p.Size = 2;
                else if (node.ks == true)
                    p.Size = 3;
                else if (node.m == true)
                    p.Size = 4;
                else
                    p.Size = 1;

                // A keystone with a single attribute string is split on newlines, commas and
                // periods, so each clause becomes its own attribute line.
                if (p.Size == 3 && p.Attributes.Length == 1) // work-around for poedb multi-line keystones
                    p.Attributes = p.Attributes[0].Split('\n', ',', '.');
                // Nodes with this name are dropped here; Reload adds its own node with that name
                // at the end to carry computed extra stats.
                if (p.Name == "Varios added stats") // This is used to add extra stats, for points that provide other stats
                    continue;
                for (int i = 0; i < p.Attributes.Length; i++) // Manual patch for lines that contain more than 1 attribute
                    p.Attributes[i] = p.Attributes[i].Replace(System.Environment.NewLine, " ").Trim();
                // Nodes that grant passive points get a single "+N Passive Point" line.
                // ParseAttribute turns "+2 Passive Point" into the category "+ Passive Point" with
                // the value 2, which is the key CharLevel subtracts.
                if (node.passivePointsGranted > 0)
                {
                    p.Attributes = new string[] { string.Format("+{0} Passive Point", node.passivePointsGranted) };
                }
                if (p.Name == "Acrobatics Improvement")
                    p.Attributes[0] = p.Attributes[0].Replace("chance", "Chance");
                if (p.IsSocket)
                    p.Attributes = new string[] { "1 Jewel Socket" };
                // Keeps a separate copy of the original attribute text next to Attributes, which
                // other code can change.
                p.UnmodifiedAttributes = p.Attributes.ToArray();

                // Orbit geometry: the angle is 2π·OrbitIndex divided by the slots on that orbit.
                // The position is the group centre plus (r·sin a, -r·cos a), so index 0 is
                // straight up and the index advances clockwise. Example: with 4 slots, index 1
                // gives a = π/2 and lands r to the right of the centre. Arc is the same angle in
                // degrees.
                p.OrbitRadius = SkillNode.OrbitRadiusMultiplier[p.GroupSize] * SkillNode.BaseRadius * p.Scale;
                p.OrbitAngle = 2 * Math.PI * p.OrbitIndex / SkillNode.skillsPerOrbit[p.GroupSize];
                p.GroupCenter = new Point(st.groups[node.g].x * p.Scale, st.groups[node.g].y * p.Scale);
                p.Position = new Point(p.GroupCenter.X - p.OrbitRadius * Math.Sin(-p.OrbitAngle), p.GroupCenter.Y - p.OrbitRadius * Math.Cos(-p.OrbitAngle));
                p.Arc = 360 * p.OrbitIndex / SkillNode.skillsPerOrbit[p.GroupSize];
                p.MasteryEffects = node.masteryEffects;

                // Masteries look up their inactive icon. Any failed lookup falls back to an empty
                // Art2D rectangle. IsMastery is set only when the lookup succeeds.
                if (!p.IsSocket)
                {
                    try
                    {
                        string fileName = node.m ? node.inactiveIcon : node.icon;
                        p.TextureCoords = st.sprites[SSCategories[p.Size - 1]][0.3835f].coords[fileName];
                        p.IsMastery = node.m;
                    }
                    catch
                    {
                        p.TextureCoords = new PoEClasses.Art2D();
                    }
                }
                p.TextureWidth = NodesSprites.meta.size.w;
                p.TextureHeight = NodesSprites.meta.size.h;
                // Mastery nodes use a texture height of 1024 in place of the node atlas height.
                if (p.IsMastery)
                {
                    p.TextureHeight = 1024;
                }
                if (!p.IsSocket)
                {
                    p.Width = p.TextureCoords.w;
                }
                if (!p.IsSocket)
                    p.Height = p.TextureCoords.h;

                // Class start nodes are drawn at their group centre with no icon or frames. A
                // StartNode with the class face sprite is registered under its class start index.
                if (node.classStartIndex.HasValue)
                {
                    p.StartID = node.classStartIndex.Value;
                    p.GroupSize = 3;
                    p.Size = 4;
                    p.OrbitIndex = 0;
                    p.Position = p.GroupCenter;
                    p.UnallocatedFrameFile = "";
                    p.AllocatedFrameFile = "";
                    p.FileName = "";
                    StartNode s = new StartNode(FacesSprites.frames[ClassFaces[p.StartID]].frame, FacesSprites.meta.size.w, FacesSprites.meta.size.h)
                    {
                        NodeID = p.ID,
                        ID = p.StartID,
                        Position = p.Position
                    };
                    StartNodes.Add(p.StartID, s);
                }
                SkillNodes.Add(node.id, p);
            }
            // Draws one background per non-proxy group, sized by the largest orbit (1 to 3) among
            // its non-ascendancy nodes and centred on that node's group centre. Groups made only
            // of ascendancy nodes, or only of orbit 0 or orbit 4+ nodes, get none. IDs are
            // numbered in creation order.
            int index = 0;
            foreach (var gr in st.groups)
            {
                if (!gr.Value.isProxy)
                {
                    int size = 0;
                    Point center = new Point();
                    foreach (var nodeid in gr.Value.n)
                        if (SkillNodes.ContainsKey(nodeid) && SkillNodes[nodeid].Ascendancy == null)
                            if ((SkillNodes[nodeid].GroupSize > 0) && (SkillNodes[nodeid].GroupSize < 4))
                                if (size < SkillNodes[nodeid].GroupSize)
                                {
                                    size = SkillNodes[nodeid].GroupSize;
                                    center = SkillNodes[nodeid].GroupCenter;
                                }
                    if (size > 0)
                    {
                        POEBitmap p = new POEBitmap();
                        p.ID = index++;
                        p.Position = center;
                        p.FileName = string.Format("Group_Background_{0}.gif", size);
                        p.Width = AssetSprites.frames[p.FileName].spriteSourceSize.w;
                        p.Height = AssetSprites.frames[p.FileName].spriteSourceSize.h;
                        p.TextureCoords = AssetSprites.frames[p.FileName].frame;
                        p.TextureWidth = AssetSprites.meta.size.w;
                        p.TextureHeight = AssetSprites.meta.size.h;
                        AssetImages.Add(p);
                    }
                }
            }
            // Must run after the node loop because it reads StartNodes positions. The snapshots
            // below must exist before MoveAscendancyNodesToDisc, because that method reads
            // PositionInitial.
            InitAscendancyCenters();

            foreach (var node in SkillNodes.Values)
            {
                // Disc moves always translate from these initial positions, so moving an
                // ascendancy again never compounds its offset.
                node.GroupCenterInitial = new Point(node.GroupCenter.X, node.GroupCenter.Y);
                node.PositionInitial = new Point(node.Position.X, node.Position.Y);
                node.IsAscendancy2 = AscendancyNames[7].Contains(node.Ascendancy);
            }
            // Every ascendancy starts on its primary disc; no adjustment name is passed here.
            foreach (var ascName in SkillNodes.Values.Where(p => p.Ascendancy != null).Select(p => p.Ascendancy).Distinct())
            {
                MoveAscendancyNodesToDisc(ascName);
            }


            // A link is added unless the same pair, in either direction, is already stored exactly
            // once, and only when both IDs are real nodes. Links to filtered-out nodes are
            // therefore dropped.
            NodeLinks = new List<int[]>();
            foreach (KeyValuePair<int, SkillNode> skillNode in SkillNodes)
                // Only do a connection if it doesn't already exist
                foreach (int i in skillNode.Value.linkID)
                    if (NodeLinks.Count(nd => nd[0] == i && nd[1] == skillNode.Key || nd[0] == skillNode.Key && nd[1] == i) != 1 && SkillNodes.ContainsKey(skillNode.Key) && SkillNodes.ContainsKey(i))
                        NodeLinks.Add(new int[] { skillNode.Key, i });

            // Neighbor lists are made symmetric, so every search can walk an edge in both
            // directions.
            foreach (var link in NodeLinks)
            {
                if (!SkillNodes[link[0]].Neighbor.Contains(SkillNodes[link[1]]))
                    SkillNodes[link[0]].Neighbor.Add(SkillNodes[link[1]]);
                if (!SkillNodes[link[1]].Neighbor.Contains(SkillNodes[link[0]]))
                    SkillNodes[link[1]].Neighbor.Add(SkillNodes[link[0]]);
            }
            // The bandit and special nodes are added after the links, so they have no neighbours.
            // ConnectedToStart treats nodes without neighbours as connected. The special nodes
            // start active so their stats are always summed.
            SkillNodes.Add(-1, new SkillNode(-1, "Normal Oak", "1% of Life Regenerated per second\n2% additional Physical Damage Reduction\n20% increased Physical Damage"));
            SkillNodes.Add(-2, new SkillNode(-2, "Normal Alira", "+5 Mana Regenerated per second\n+20% to Critical Strike Multiplier\n+15% to all Elemental Resistances"));
            SkillNodes.Add(-3, new SkillNode(-3, "Normal Kraityn", "6% increased Attack and Cast Speed\n3% Chance to Dodge Attacks\n6% increased Movement Speed"));
            SkillNodes.Add((int)SpecialNodes.GemsQuality, new SkillNode((int)SpecialNodes.GemsQuality, "Quality bonuses from Gems", ""));
            SkillNodes[(int)SpecialNodes.GemsQuality].IsActive = true;
            SkillNodes.Add((int)SpecialNodes.GemsBonuses, new SkillNode((int)SpecialNodes.GemsBonuses, "Main bonuses from Gems", ""));
            SkillNodes[(int)SpecialNodes.GemsBonuses].IsActive = true;
            SkillNodes.Add((int)SpecialNodes.AuraBonuses, new SkillNode((int)SpecialNodes.AuraBonuses, "Main bonuses from Auras", ""));
            SkillNodes[(int)SpecialNodes.AuraBonuses].IsActive = true;
            SkillNodes.Add((int)SpecialNodes.ArmourFromReservedLifeBonuses, new SkillNode((int)SpecialNodes.ArmourFromReservedLifeBonuses, "Varios added stats", ""));
            SkillNodes[(int)SpecialNodes.ArmourFromReservedLifeBonuses].IsActive = true;
            // Set only after the table is complete; BuildStatsTotals and the ascendancy setters
            // check this flag.
            IsLoaded = true;
        }

        /// <summary>
        /// Shifts every node of one ascendancy rigidly, so that its start node lands on a target
        /// disc centre. With no adjustment name the target is AscendancyCenter[Ascendancy].
        /// Otherwise it is Ascendancy2Center keyed by the adjustment (primary) ascendancy, placing
        /// the secondary disc opposite it. A missing target returns without moving anything. The
        /// ascendancy must have a start node, or First throws.
        /// </summary>
        public void MoveAscendancyNodesToDisc(string Ascendancy, string PositionAdjustAscendancy = "")
        {
            var NodeAncCenter = SkillNodes.Values.First(p => p.AscendancyStart && p.Ascendancy == Ascendancy).PositionInitial;
            NodeAncCenter = new Point(NodeAncCenter.X, NodeAncCenter.Y);
            Point NewCenterPos;
            if (PositionAdjustAscendancy == "")
            {
                if (!AscendancyCenter.ContainsKey(Ascendancy))
                    return;
                NewCenterPos = AscendancyCenter[Ascendancy];
            }
            else
            {
                if (!Ascendancy2Center.ContainsKey(PositionAdjustAscendancy))
                    return;
                NewCenterPos = Ascendancy2Center[PositionAdjustAscendancy];
            }
            foreach (var node in SkillNodes.Values.Where(p => p.Ascendancy == Ascendancy))
            {
                // Example: a start node initially at (100, 200) and a target at (400, 250) shift
                // every node of that ascendancy by (300, 50) from its initial position.
                node.GroupCenter.X = node.GroupCenterInitial.X + (NewCenterPos.X - NodeAncCenter.X);
                node.GroupCenter.Y = node.GroupCenterInitial.Y + (NewCenterPos.Y - NodeAncCenter.Y);
                node.Position.X = node.PositionInitial.X + (NewCenterPos.X - NodeAncCenter.X);
                node.Position.Y = node.PositionInitial.Y + (NewCenterPos.Y - NodeAncCenter.Y);
            }
        }

        /// <summary>
        /// Breadth-first search from a node across active non-mastery neighbours. It returns true
        /// once it reaches the primary class start, the secondary class start or any ascendancy
        /// start node. A node with no neighbours counts as connected; this covers the bandit and
        /// special nodes.
        /// </summary>
        public bool ConnectedToStart(SkillNode startnode)
        {
            if (startnode.Neighbor.Count == 0)
                return true;
            Queue<int> nodeQueue = new Queue<int>();
            List<int> visitedNodes = new List<int>();
            nodeQueue.Enqueue(startnode.ID);
            bool foundRoot = false;
            while (nodeQueue.Count > 0)
            {
                int currentNid = nodeQueue.Dequeue();
                var currentNode = SkillNodes[currentNid];
                visitedNodes.Add(currentNid);
                if (currentNode.StartID == ClassIndex || currentNode.StartID == ClassIndex2 || currentNode.AscendancyStart)
                {
                    foundRoot = true;
                    break;
                }
                foreach (var n in currentNode.Neighbor.Where(p => p.IsActive && !p.IsMastery))
                    if (!visitedNodes.Contains(n.ID))
                        nodeQueue.Enqueue(n.ID);
            }
            return foundRoot;
        }

        /// <summary>
        /// Re-checks every active jewelled node, and every active positive-ID node without a
        /// non-empty jewel, for a path to a root. In committed mode it deactivates unreachable
        /// nodes, clears masteries and frees multiple-choice pairs. In preview mode it only sets
        /// WillDeactivate. The sequence is evaluated lazily, so a node deactivated earlier in the
        /// pass is skipped, and later searches can no longer pass through it.
        /// </summary>
        public void UpdateActiveNodesStates(bool RealDeactivation = true)
        {
            foreach (var node in JewelManager.JeweledNodes.Where(p => p.IsActive).Union(SkillNodes.Values.Where(p => p.IsActive && p.ID > 0 && (p.ContainJewel == null || p.ContainJewel.Name == "Empty"))))
            {
                bool ConnectedToStartResult = ConnectedToStart(node);
                // Leap jewels in range can keep a node allocated without a path.
                List<SkillNode> AffectsLeap = JewelManager.GetAffectingJewelNodes(node, RealDeactivation).Where(p => p.ContainJewel.IsLeap).ToList();
                if (RealDeactivation)
                {
                    if (AffectsLeap.Count > 0)
                    {
                        // If the node is reachable again, the leap jewels are removed from its
                        // AffectedByJewelNodes. If it is not, they are recorded there, and the
                        // node keeps its active state.
                        if (ConnectedToStartResult)
                        {
                            // Important, leap jewel with eternal darkness may disconnect also a leap jewel to be able to use an area twice.
                            foreach (var node2 in AffectsLeap)
                                node.AffectedByJewelNodes.Remove(node2);
                        }
                        else
                        {
                            foreach (var node2 in AffectsLeap)
                            {
                                if (!node.AffectedByJewelNodes.Contains(node2))
                                    node.AffectedByJewelNodes.Add(node2);
                            }
                        }
                    }
                    else
                    {
                        node.IsActive = ConnectedToStartResult;

                        // A mastery that loses its path also loses its chosen effect and attribute
                        // text, so it contributes nothing to the totals.
                        if (node.IsMastery && !node.IsActive)
                        {
                            node.ActiveMasteryEffect = 0;
                            node.Attributes = new string[0];
                            node.UnmodifiedAttributes = new string[0];
                        }
                        // Deactivation of multiple choice node
                        if (!ConnectedToStartResult && (node.MultipleChoiseNode || node.MultipleChoiseOption))
                            HandleMultipleChoiceNode(node, false);
                    }
                }
                else
                {
                    // Nodes held by a leap jewel are never marked for deactivation in preview.
                    if (AffectsLeap.Count == 0)
                        node.WillDeactivate = !ConnectedToStartResult;
                }
            }
        }

        /// <summary>
        /// Class start nodes are ignored. The node is switched off and its leap-jewel links are
        /// dropped, and pruning runs in the requested mode. In preview mode the node is restored to
        /// active and marked WillDeactivate, so the graph can colour everything that would fall
        /// off. In committed mode it is marked WillActivate, multiple-choice partners are released
        /// and the totals are rebuilt.
        /// </summary>
        public void DeactivateNode(int id, bool RealDeactivation)
        {
            if (SkillNodes[id].StartID >= 0) // Start nodes currently cannot be deactivated, nor activated
                return;
            SkillNodes[id].IsActive = false;

            foreach (var node in SkillNodes[id].AffectedByJewelNodes.Where(p => p.ContainJewel.IsLeap).ToList())
                SkillNodes[id].AffectedByJewelNodes.Remove(node);

            UpdateActiveNodesStates(RealDeactivation); // Added parameter to allow to check status before deactivation, to colour nodes
            if (!RealDeactivation)
            {
                SkillNodes[id].IsActive = true;
                SkillNodes[id].WillDeactivate = true;
            }
            else
            {
                SkillNodes[id].WillActivate = true;
                if (SkillNodes[id].MultipleChoiseNode || SkillNodes[id].MultipleChoiseOption)
                    HandleMultipleChoiceNode(SkillNodes[id], false);
                BuildStatsTotals();
            }
            if (SkillNodes[id].IsMastery && !SkillNodes[id].IsActive)
            {
                SkillNodes[id].ActiveMasteryEffect = 0;
                SkillNodes[id].Attributes = new string[0];
                SkillNodes[id].UnmodifiedAttributes = new string[0];
            }
        }
        /// <summary>
        /// Breadth-first search outward from the target until it reaches an active node that
        /// JewelManager.IsFreeNode does not count as free. The search then walks back along
        /// strictly decreasing distances, activating each node, or in preview marking it
        /// WillActivate. Example: if an active node sits 3 hops away, the walk visits distances 2,
        /// 1 and 0, where 0 is the target itself.
        /// </summary>
        public void ActivateNode(int id, bool RealActivation)
        {
            if (SkillNodes[id].StartID >= 0) // Start nodes currently cannot be deactivated, nor activated
                return;
            // Activate the given node. Use BFS from the given node until it finds
            // an active node, activate one node at a time step by step from that active node until the given node
            // if the active node was part of an ascendancy, all the nodes along the way must be from the same ascendancy.

            // USE BFS to find if it is possible to reach a node using nodes from same ascendancy.
            Dictionary<int, int> Distance = new Dictionary<int, int>();
            Distance.Add(id, 0);
            Queue<int> nodeQueue = new Queue<int>();
            nodeQueue.Enqueue(id);
            SkillNode endNodeChosen = null;
            int CurrentDistance = 0;
            bool IsAscendancyNode = SkillNodes[id].IsAscendancy;

            while (nodeQueue.Count > 0)
            {
                int currentNid = nodeQueue.Dequeue(); ;
                var currentNode = SkillNodes[currentNid];
                // Neighbours found from this node are one hop further away; on a hit,
                // CurrentDistance is reset to the hit node's own distance so the walk back can
                // start there.
                CurrentDistance = Distance[currentNid] + 1;
                if (currentNode.IsActive && !JewelManager.IsFreeNode(currentNode))
                {
                    // Path found
                    endNodeChosen = currentNode;
                    CurrentDistance = Distance[currentNid];
                    break;
                }

                // A search may cross a node only if it is not a mastery and either matches the
                // target's ascendancy flag or is already active. It may not cross the start node
                // of a class other than the primary or the secondary, so paths never pass through
                // foreign start nodes.
                foreach (var n in currentNode.Neighbor.Where(p => !p.IsMastery).Where(p => p.IsAscendancy == IsAscendancyNode || p.IsActive))
                {
                    if (n.StartID == -1 || n.StartID == ClassIndex || n.StartID == ClassIndex2)
                        if (!Distance.ContainsKey(n.ID))
                        {
                            nodeQueue.Enqueue(n.ID);
                            Distance[n.ID] = CurrentDistance;
                        }
                }
            }
            // If no path is found and the target has non-mastery neighbours, nothing happens. A
            // target with no such neighbours falls through to the free-node check.
            if (endNodeChosen == null)
                if (SkillNodes[id].Neighbor.Where(p => !p.IsMastery).Count() > 0)
                    return;
            // A free node is toggled alone, without walking a path.
            if (JewelManager.IsFreeNode(SkillNodes[id]))
            {
                if (RealActivation)
                    SkillNodes[id].IsActive = true;
                else
                    SkillNodes[id].WillActivate = true;
            }
            else
                while (CurrentDistance > 0)
                {
                    CurrentDistance--;
                    // At each step the walk picks the first neighbour recorded one hop closer to
                    // the target, which ends at distance 0 on the target.
                    endNodeChosen = endNodeChosen.Neighbor.First(p => Distance.ContainsKey(p.ID) && Distance[p.ID] == CurrentDistance);
                    if (RealActivation)
                    {
                        if (endNodeChosen.MultipleChoiseNode || endNodeChosen.MultipleChoiseOption)
                            HandleMultipleChoiceNode(endNodeChosen, true);
                        else
                        {
                            // Caps: a primary-ascendancy node activates only while
                            // AscendancyPointsSpent is 7 or less, and a secondary one only while
                            // Ascendancy2PointsSpent is 7 or less, which allows 8 points each.
                            // Non-ascendancy nodes pass both checks. A node that fails is left
                            // inactive, but the walk goes on.
                            if (!endNodeChosen.IsAscendancy || endNodeChosen.IsAscendancy2 || AscendancyPointsSpent <= 7)
                                if (!endNodeChosen.IsAscendancy || !endNodeChosen.IsAscendancy2 || Ascendancy2PointsSpent <= 7)
                                {
                                    endNodeChosen.IsActive = true;
                                    // Allocating an Ascendant "Path of the ..." node also selects
                                    // the secondary class named by its last word.
                                    if (endNodeChosen.Ascendancy == "Ascendant" && endNodeChosen.Name.StartsWith("Path of the"))
                                    {
                                        ActivateSecondaryClass(endNodeChosen.Name);
                                    }
                                }
                        }

                    }
                    else
                        endNodeChosen.WillActivate = true;
                }
            // Only a committed activation prunes and rebuilds the totals; a preview just leaves
            // the WillActivate marks for the graph.
            if (RealActivation)
            {
                UpdateActiveNodesStates();
                BuildStatsTotals();
            }
        }

        /// <summary>
        /// Clears every preview mark, so that only the current tap's marks are shown.
        /// </summary>
        public void ResetWillState()
        {
            foreach (SkillNode node in SkillNodes.Values.Where(p => p.WillActivate))
                node.WillActivate = false;
            foreach (SkillNode node in SkillNodes.Values.Where(p => p.WillDeactivate))
                node.WillDeactivate = false;
        }

        /// <summary>
        /// Keeps a multiple-choice ring node and its options consistent. Activating the ring node
        /// also activates its first option neighbour. Activating an option also activates the ring
        /// node and switches off any other active option with a different name. Deactivating either
        /// side switches off the ring and the options, and deactivating an option then re-prunes
        /// the tree.
        /// </summary>
        public void HandleMultipleChoiceNode(SkillNode node, bool Activate)
        {
            if (Activate)
            {
                if (node.MultipleChoiseNode)
                {
                    SkillNode option = node.Neighbor.First(p => p.MultipleChoiseOption);
                    // The 8-point cap is checked against the ring node's own ascendancy, primary
                    // or secondary; the pair is left unchanged when the cap is reached.
                    if ((node.IsAscendancy && !node.IsAscendancy2 && AscendancyPointsSpent < 8) || (node.IsAscendancy && node.IsAscendancy2 && Ascendancy2PointsSpent < 8))
                    {
                        node.IsActive = true;
                        option.IsActive = true;
                    }
                }
                if (node.MultipleChoiseOption)
                {
                    SkillNode nodeInRing = node.Neighbor.First(p => p.MultipleChoiseNode);
                    IEnumerable<SkillNode> otherNodes = nodeInRing.Neighbor.Where(p => p.MultipleChoiseOption && p.IsActive && p.Name != node.Name);
                    // The limit is raised by the number of other options about to be switched off,
                    // since they free their points. Example: with 8 spent including one other
                    // option, the limit is 9, and 8 < 9 allows the swap.
                    if ((node.IsAscendancy && !node.IsAscendancy2 && AscendancyPointsSpent < 8 + otherNodes.Count())
                        || (node.IsAscendancy && node.IsAscendancy2 && Ascendancy2PointsSpent < 8 + otherNodes.Count()))
                    {
                        node.IsActive = true;
                        nodeInRing.IsActive = true;
                        foreach (SkillNode n in otherNodes)
                            n.IsActive = false;
                    }
                }
            }
            else
            {
                if (node.MultipleChoiseNode)
                {
                    IEnumerable<SkillNode> otherNodes = node.Neighbor.Where(p => p.MultipleChoiseOption && p.IsActive && p.Name != node.Name);
                    node.IsActive = false;
                    foreach (SkillNode n in otherNodes)
                        n.IsActive = false;
                }
                if (node.MultipleChoiseOption)
                {
                    SkillNode nodeInRing = node.Neighbor.First(p => p.MultipleChoiseNode);
                    node.IsActive = false;
                    nodeInRing.IsActive = false;
                    UpdateActiveNodesStates();
                }
            }
        }









        /// <summary>
        /// The text after the last space of the Path node name is looked up among the class names,
        /// whose order matches the class start indices. Example: "Path of the Witch" gives "Witch",
        /// which is index 3.
        /// </summary>
        public void ActivateSecondaryClass(string PathNode)
        {
            List<string> ListOfClassesNames = new List<string> { "Scion", "Marauder", "Ranger", "Witch", "Duelist", "Templar", "Shadow" };
            var className = PathNode.Substring(PathNode.LastIndexOf(" ")).Trim();
            ClassIndex2 = ListOfClassesNames.IndexOf(className);
        }


        /// <summary>
        /// Hit-tests a tap against a square box around each node, with half-side
        /// NodeTapRadius[Size], where sizes above 3 use index 3. Ascendancy start nodes and
        /// multiple-choice ring nodes are skipped. The first matching node that the graph view
        /// reports as clickable wins. A first tap previews the change; tapping the same node again
        /// commits it. Masteries are never activated by tapping.
        /// </summary>
        public void TapOnCoords(double X, double Y)
        {
            ResetWillState(); // Hide the WillActivate/WillDeactivate state from nodes            
            foreach (var node in SkillNodes.Values)
            {
                if (node.AscendancyStart)
                    continue;
                if (node.MultipleChoiseNode)
                    continue;
                int Size = node.Size > 3 ? 3 : node.Size;
                var hitbox = new Rectangle(node.Position.X - SkillNode.NodeTapRadius[Size], node.Position.Y - SkillNode.NodeTapRadius[Size],
                    SkillNode.NodeTapRadius[Size] * 2, SkillNode.NodeTapRadius[Size] * 2);
                if (hitbox.Contains(X, Y) && App.UI.GraphViewControl.IsNodeClickable(node))
                {
                    if (node == LastTappedNode)
                    {
                        if (node.IsActive)
                            DeactivateNode(node.ID, true);
                        else
                        {
                            if (!node.IsMastery)
                                ActivateNode(node.ID, true);
                        }
                    }
                    else
                    {
                        if (node.IsActive)
                            DeactivateNode(node.ID, false);
                        else
                        {
                            if (!node.IsMastery)
                                ActivateNode(node.ID, false);
                        }
                    }
                    LastTappedNode = node;
                    return;
                }
            }
            // A tap that hits no node clears LastTappedNode, so the next tap on any node previews
            // again.
            LastTappedNode = null;
        }

        /// <summary>
        /// Sets IsSearchedFor on every node with attributes, using a case-insensitive substring
        /// match on the name, the attribute lines and, for masteries, each mastery effect's stats.
        /// Text shorter than 3 characters clears all flags; null text returns without clearing any.
        /// </summary>
        public void SearchNodes(string text)
        {
            // To search nodes for specific text
            if (text == null)
                return;
            foreach (var node in SkillNodes.Values.Where(p => p.Attributes != null))
            {
                node.IsSearchedFor = false;
                if (text.Length >= 3)
                {
                    if (node.Name.ToLower().Contains(text.ToLower()))
                    {
                        node.IsSearchedFor = true;
                        continue;
                    }
                    foreach (string attr in node.Attributes)
                        if (attr.ToLower().Contains(text.ToLower()))
                            node.IsSearchedFor = true;
                    if (node.IsMastery)
                        foreach (var me in node.MasteryEffects)
                            foreach (var at in me.stats)
                                if (at.ToLower().Contains(text.ToLower()))
                                    node.IsSearchedFor = true;
                }
            }
        }
        /// <summary>
        /// Attributes containing these phrases are treated as having no value: ParseAttribute keeps
        /// the whole line as the category with the number 0.
        /// </summary>
        private static bool NoValueAttribute(string attribute)
        {
            // Work around to take into account bad formatted attributes with our current parser.
            var text = attribute.ToLower().Trim();
            if (text.Contains("every 14 seconds"))
                return true;
            if (text.Contains("enemies you hit with elemental damage"))
                return true;
            if (text.Contains("for 4 seconds when you summon"))
                return true;
            if (text.Contains("maximum life becomes 1"))
                return true;
            return false;
        }
        /// <summary>
        /// Splits an attribute line into a category (the text with its first number removed) and
        /// that number, parsed with en-US rules so '.' is the decimal mark. Example: "+2 Passive
        /// Point" gives ("+ Passive Point", 2). A line without a number keeps the full text with 0.
        /// LeavePlaceholder writes ^X^ where the number was, giving "+^X^ Passive Point".
        /// </summary>
        public static Tuple<string, double> ParseAttribute(string attribute, bool LeavePlaceholder = false)
        {
            // The optional "N second" parts keep a duration in the text around the main value.
            // Example: "Every 4 seconds, Regenerate 5% of Life" yields the number 5 and the
            // category "Every 4 seconds, Regenerate % of Life".
            string pattern = @"(\D*(?:\d* second)?\D*)(\d*\.?\d*)(\D*(?:\d* second)?\D*)";
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
            MatchCollection matchCollection = Regex.Matches(attribute, pattern);
            string category = attribute;
            double number = 0;
            if (matchCollection[0].Groups[2].Value != "" && !NoValueAttribute(attribute))
            {
                // Text from any later matches, which the pattern can produce because it may match
                // empty text, is appended after the first match's trailing text and then trimmed.
                string rest = matchCollection[0].Groups[3].Value + " ";
                for (int i = 1; i < matchCollection.Count; i++)
                    rest += matchCollection[i].Groups[0].Value.Trim() + " ";
                if (LeavePlaceholder)
                    category = attribute.Replace(matchCollection[0].Groups[2].Value, "^X^");
                else
                    category = matchCollection[0].Groups[1].Value + rest.TrimEnd();
                number = Convert.ToDouble(matchCollection[0].Groups[2].Value, culture);
            }
            return new Tuple<string, double>(category, number);
        }

        /// <summary>
        /// Rebuilds every derived stat. It sums the attributes of active nodes, sorts the sums into
        /// the category groups, and builds pseudo totals. It runs the life/mana/ES, totals and
        /// sustain calculators in that order, then calls itself once with CalculateEverything
        /// false. The second pass repeats the summing and grouping but skips the calculators, so
        /// recursion stops at one level. It returns early before a load completes or while
        /// SuppressBuildTotals is set.
        /// </summary>
        public void BuildStatsTotals(bool CalculateEverything = true)
        {
            if (!IsLoaded)
                return;
            if (SuppressBuildTotals)
                return;
            DateTime start = DateTime.Now;
            // Every aura's blood-magic flag follows whether a node named "Blood Magic" or
            // "Sanguimancy" is active.
            foreach (Aura aura in Auras.Auras)
                aura.IsBloodMagicEnabled = IsActive("Blood Magic") || IsActive("Sanguimancy");
            Dictionary<string, double> Totals = new Dictionary<string, double>();
            // Jewel effects are refreshed first, so the attribute text read below already includes
            // them.
            JewelManager.UpdateAllJeweledNodes();
            // Use ToList to avoid iterating modified list
            foreach (var node in SkillNodes.Values.Where(p => p.IsActive).ToList())
            {
                foreach (string attribute in node.Attributes)
                {
                    var (category, number) = ParseAttribute(attribute);
                    AddStatToTotals(Totals, category, number);
                }
            }
            // Clearing first empties the old instance for any holder of that reference; a fresh
            // SafeDictionary then takes the new sums.
            StatsTotal.Clear();
            StatsTotal = new SafeDictionary<string, double>(Totals);
            var comparer = new AtributeSumComparer();
            foreach (var key in AttributeCategories.Keys)
            {
                if (key == "Pseudo Totals")
                    continue;
                var chosenKeys = new List<string>();
                var attributeSumOf = new List<AttributeSum>();
                if (AttributeCategories[key].KeyWords != null)
                {
                    // Misc takes every key still left, because each earlier category removes the
                    // keys it claims from Totals. Misc was added last in the constructor.
                    if (key == "Misc")
                        chosenKeys = Totals.Keys.ToList();
                    else
                        chosenKeys = Totals.Keys.Where(p => AttributeCategories[key].KeyWords.Any(p.ToLower().Contains) && !AttributeCategories["Misc"].KeyWords.Any(p.ToLower().Contains))
                            .Select(p => p).ToList(); // List of Attributes that goes to this category
                    foreach (var chosen in chosenKeys)
                    {
                        attributeSumOf.Add(new AttributeSum(chosen, Totals[chosen], key));
                        Totals.Remove(chosen); // and the chosen ones are not available for the other categories
                    }
                }
                // ListData is reassigned only when the comparer finds added or removed sums, so an
                // unchanged group keeps its existing list instance.
                var removeSum = AttributeGroups[key].ListData.Except(attributeSumOf, comparer).ToList();
                var addSum = attributeSumOf.Except(AttributeGroups[key].ListData, comparer).ToList();
                if (removeSum.Count != 0 || addSum.Count != 0)
                {
                    AttributeGroups[key].ListData = attributeSumOf;
                }
            }
            // calculate before the pseudo
            if (CalculateEverything)
                LifeManaESStats.BuildAttributeTotals();
            var pseudoSumOf = new List<AttributeSum>();
            var pseudo = new PseudoSummary(PseudoSettings.Settings, StatsTotal);
            Pseudos = pseudo.Pseudos;
            // Only positive pseudo values are listed in the Pseudo Totals group; Pseudos keeps
            // every value.
            foreach (var pse in pseudo.Pseudos)
            {
                if (pse.Value > 0)
                {
                    pseudoSumOf.Add(new AttributeSum(pse.Key, pse.Value, "Pseudo"));
                }
            }
            var removePSum = AttributeGroups["Pseudo Totals"].ListData.Except(pseudoSumOf, comparer).ToList();
            var addPSum = pseudoSumOf.Except(AttributeGroups["Pseudo Totals"].ListData, comparer).ToList();

            if (removePSum.Count != 0 || addPSum.Count != 0)
            {
                AttributeGroups["Pseudo Totals"].ListData = pseudoSumOf;
            }
            // calculate after the pseudo
            if (CalculateEverything)
                LifeManaESStats.BuildTotals(0);
            // calculate the sustains reservations after right total of life and mana is known (after the pseudo)
            if (CalculateEverything)
                MainSkillSustain.CalculateSustain(false);
            if (CalculateEverything)
                BuildStatsTotals(false);
            App.UI.RefreshPointsSpent();
            DateTime enddate = DateTime.Now;
            double elapsed = enddate.Subtract(start).TotalMilliseconds;
            System.Console.WriteLine("Build Stats Run " + buildStatsRuns++ + " (" + elapsed + " ms)");
        }
        /// <summary>
        /// Returns Word followed by the word after its first occurrence in Line. Example: Line "%
        /// increased Armour and Energy Shield" with Word "Energy" gives "Energy Shield". When Word
        /// ends the line, no following word exists to read.
        /// </summary>
        public string GetWordwithNextWord(string Line, string Word)
        {
            int idx = Line.IndexOf(Word) + Word.Length + 1;
            int idx2 = Line.IndexOf(" ", idx);
            if (idx2 == -1)
                idx2 = Line.Length;
            string word = Line.Substring(idx, idx2 - idx);
            return Word + " " + word;
        }
        /// <summary>
        /// Returns the word before the first occurrence of Word, followed by Word. Example: in
        /// "while Dual Wielding", Word "Wielding" starts at 11, so idx is 9, the last space before
        /// it is at 5, and the slice from 6 of length 4 is "Dual", giving "Dual Wielding".
        /// </summary>
        public string GetWordwithPrevWord(string Line, string Word)
        {
            int idx = Line.IndexOf(Word) - 2;
            int idx1 = 0;
            if (idx > 1)
                idx1 = Line.Substring(0, idx).LastIndexOf(" ");
            string word = Line.Substring(idx1 + 1, idx - idx1);
            return word + " " + Word;
        }
        /// <summary>
        /// Adds one parsed attribute to the running totals. Lists joined by "and" or "or" are
        /// expanded into one key per item, each getting the full number. Example: 6 with "%
        /// increased Attack, Cast and Movement Speed" adds 6 to each of "% increased Attack Speed",
        /// "% increased Cast Speed" and "% increased Movement Speed". Blank keys are skipped.
        /// </summary>
        void AddStatToTotals(Dictionary<string, double> Totals, string Text, double Number)
        {
            string pattern = @"(?<before>\w+) and (?<after>\w+)"; // The regex to be match (\w = Upper or lower, 0-9)
            string pattern2 = @"(?<beforecomma>\w+), (?<before>\w+) and (?<after>\w+)"; // The regex to be match
            string pattern3 = @"(?<before>\w+) or (?<after>\w+)"; // The regex to be match (\w = Upper or lower, 0-9)
            string pattern4 = @"(?<beforecomma>\w+), (?<before>\w+) or (?<after>\w+)"; // The regex to be match
            // Number removal leaves a double space in this phrase, which is collapsed so the line
            // matches the other "additional" keys.
            Text = Text.Replace("up to  additional", "additional"); // Buckle down needs special handling, this does not solve it
            MatchCollection m = Regex.Matches(Text, pattern);
            MatchCollection m2 = Regex.Matches(Text, pattern2);
            MatchCollection m3 = Regex.Matches(Text, pattern3);
            MatchCollection m4 = Regex.Matches(Text, pattern4);
            // Lines that match one of these checks skip the list expansion and are summed as a
            // single key.
            bool hack = false;
            if (Text == "% increased Evasion Rating and Armour")
                hack = true;
            if (Text.Contains("Every 14 seconds"))
                hack = true;
            if (Text.Contains("place Mines or throw Traps"))
                hack = true;
            // Comma lists take precedence: the three-item "and" form, then the three-item "or"
            // form, then the two-item "and" and "or" forms. Only the first match of the chosen
            // form is expanded.
            if (m2.Count > 0 && !hack)
            {
                string beforecomma = m2[0].Groups["beforecomma"].ToString(); // First element in merge
                string before = m2[0].Groups["before"].ToString(); // First element in merge
                string after = m2[0].Groups["after"].ToString(); // Second element in merge
                // When an item ends on one of these words, the following word is taken with it.
                // Example: "% increased Armour and Energy Shield" splits into "% increased Armour"
                // and "% increased Energy Shield", not a dangling "Energy".
                if (after == "Energy" || after == "your" || after == "nearby")
                    after = GetWordwithNextWord(Text, after);
                string nextentireline = Text.Replace(beforecomma + ", " + before + " and " + after, beforecomma);
                string afterentireline = Text.Replace(beforecomma + ", " + before + " and " + after, before);
                string space_entireline = Text.Replace(beforecomma + ", " + before + " and " + after, after);
                if (Totals.ContainsKey(nextentireline)) // Parallel attributes
                    Totals[nextentireline] += Number;
                else if (nextentireline.Trim().Length > 0)
                    Totals.Add(nextentireline, Number);
                if (Totals.ContainsKey(afterentireline)) // Parallel attributes
                    Totals[afterentireline] += Number;
                else if (afterentireline.Trim().Length > 0)
                    Totals.Add(afterentireline, Number);
                if (Totals.ContainsKey(space_entireline)) // Parallel attributes
                    Totals[space_entireline] += Number;
                else if (space_entireline.Trim().Length > 0)
                    Totals.Add(space_entireline, Number);
            }
            else if (m4.Count > 0 && !hack)
            {
                string beforecomma = m4[0].Groups["beforecomma"].ToString(); // First element in merge
                string before = m4[0].Groups["before"].ToString(); // First element in merge
                string after = m4[0].Groups["after"].ToString(); // Second element in merge
                if (after == "Energy" || after == "your" || after == "nearby")
                    after = GetWordwithNextWord(Text, after);
                string nextentireline = Text.Replace(beforecomma + ", " + before + " or " + after, beforecomma);
                string afterentireline = Text.Replace(beforecomma + ", " + before + " or " + after, before);
                string space_entireline = Text.Replace(beforecomma + ", " + before + " or " + after, after);
                if (Totals.ContainsKey(nextentireline)) // Parallel attributes
                    Totals[nextentireline] += Number;
                else if (nextentireline.Trim().Length > 0)
                    Totals.Add(nextentireline, Number);
                if (Totals.ContainsKey(afterentireline)) // Parallel attributes
                    Totals[afterentireline] += Number;
                else if (afterentireline.Trim().Length > 0)
                    Totals.Add(afterentireline, Number);
                if (Totals.ContainsKey(space_entireline)) // Parallel attributes
                    Totals[space_entireline] += Number;
                else if (space_entireline.Trim().Length > 0)
                    Totals.Add(space_entireline, Number);
            }
            else if (m.Count > 0 && !hack)
            {
                string before = m[0].Groups["before"].ToString(); // First element in merge
                string after = m[0].Groups["after"].ToString(); // Second element in merge
                if (after == "Energy" || after == "your" || after == "nearby")
                    after = GetWordwithNextWord(Text, after);
                string nextentireline = Text.Replace(before + " and " + after, before);
                string afterentireline = Text.Replace(before + " and " + after, after);
                if (Totals.ContainsKey(nextentireline)) // Parallel attributes
                    Totals[nextentireline] += Number;
                else if (nextentireline.Trim().Length > 0)
                    Totals.Add(nextentireline, Number);
                if (Totals.ContainsKey(afterentireline)) // Parallel attributes
                    Totals[afterentireline] += Number;
                else if (afterentireline.Trim().Length > 0)
                    Totals.Add(afterentireline, Number);
            }
            else if (m3.Count > 0 && !hack)
            {
                string before = m3[0].Groups["before"].ToString(); // First element in merge
                // Example: "while Dual Wielding or holding a Shield" matches "Wielding or
                // holding". The prefix extends "Wielding" to "Dual Wielding", and two next-word
                // steps extend "holding" to "holding a Shield". The line then splits into "while
                // Dual Wielding" and "while holding a Shield".
                if (before == "Wielding")
                    before = GetWordwithPrevWord(Text, before);
                string after = m3[0].Groups["after"].ToString(); // Second element in merge
                if (after == "Energy" || after == "your" || after == "nearby")
                    after = GetWordwithNextWord(Text, after);
                if (after == "holding")
                    after = GetWordwithNextWord(Text, GetWordwithNextWord(Text, after));
                string nextentireline = Text.Replace(before + " or " + after, before);
                string afterentireline = Text.Replace(before + " or " + after, after);
                if (Totals.ContainsKey(nextentireline)) // Parallel attributes
                    Totals[nextentireline] += Number;
                else if (nextentireline.Trim().Length > 0)
                    Totals.Add(nextentireline, Number);
                if (Totals.ContainsKey(afterentireline)) // Parallel attributes
                    Totals[afterentireline] += Number;
                else if (afterentireline.Trim().Length > 0)
                    Totals.Add(afterentireline, Number);
            }
            else
            {
                if (Totals.ContainsKey(Text))
                    Totals[Text] += Number;
                else
                {
                    if (Text.Trim().Length > 0)
                        Totals.Add(Text, Number);
                }
            }
        }
        /// <summary>
        /// Load the tree build defined by the given URL
        /// </summary>
        public void LoadFromURL(string url)
        {
            try
            {
                var base64 = url.Substring(url.LastIndexOf('/') + 1);
                if (base64.Contains("?"))
                    base64 = base64.Remove(base64.IndexOf("?")); // sometimes there is a trailing "?bu=1"
                ClassIndex2 = 8; // no class
                AscendancyIndex = -1;
                // Turns the URL-safe alphabet back into standard base64 and unescapes a
                // percent-encoded '=' before decoding.
                byte[] bytes = Convert.FromBase64String(base64.Replace("_", "/").Replace("-", "+").Replace("%3D", "="));
                var version = BitConverter.ToInt32(new byte[] { bytes[3], bytes[2], bytes[1], bytes[1] }, 0);
                byte classId = bytes[4];
                long Ascendancy = 0;
                if (version > 0)
                {
                    Ascendancy = bytes[5];
                }
                if (version > 3)
                {
                    byte state = bytes[6];
                }
                // An out-of-range class leaves the current tree as it is; the reset below happens
                // only after this check.
                if (classId < 0 || classId > 6)
                    return;
                // Set all nodes to inactive
                foreach (var n in SkillNodes.Values)
                {
                    n.IsActive = false;
                    n.WillActivate = false;
                    n.WillDeactivate = false;
                }
                // The ascendancy byte counts from 1 within the class's row of AscendancyNames; 0
                // means none.
                if (version > 3 && Ascendancy > 0)
                    {
                    SkillNodes.Values.First(p => p.AscendancyStart && p.Ascendancy == AscendancyNames[classId][Ascendancy - 1]).IsActive = true;
                    AscendancyIndex = (int)Ascendancy;
                    }
                ClassIndex = classId;
                StartNodes[ClassIndex].IsActive = true;
                SkillNodes[StartNodes[ClassIndex].NodeID].IsActive = true;
                int offset = 6;
                if (version > 3)
                    offset = 7;
                // Each node ID is two big-endian bytes; IDs that do not exist in SkillNodes are
                // ignored.
                for (int i = offset; i < bytes.Length; i += 2)
                {
                    // Get two bytes and reverse since we store it in big endian and BitConverter expects little endian
                    int id = BitConverter.ToUInt16(new byte[] { bytes[i + 1], bytes[i] }, 0);
                    if (SkillNodes.Keys.Contains(id))
                        SkillNodes[id].IsActive = true;
                }
                SkillNodes[StartNodes[ClassIndex].NodeID].IsActive = true; // Seems like POE does not include start node when saving

                // The UI is told the class and the active ascendancy start. An active Ascendant
                // Path node then selects the secondary class, and the totals are rebuilt once at
                // the end.
                SkillNode AscStart = SkillNodes.Values.FirstOrDefault(p => p.AscendancyStart && p.IsActive);
                SkillNode Path = SkillNodes.Values.FirstOrDefault(p => p.Name.StartsWith("Path of the")
                                        && p.IsActive && p.Ascendancy == "Ascendant");
                App.UI.SetSelectedChar(ClassIndex, AscStart == null ? null : AscStart.Ascendancy);
                StartNodes[ClassIndex].IsActive = true;     // a bug in setselectedchar we will set this second time
                SkillNodes[StartNodes[ClassIndex].NodeID].IsActive = true;
                if (!string.IsNullOrEmpty(AscendancyClass))
                    App.skilltree.SkillNodes.Values.First(p => p.Ascendancy == AscendancyClass && p.AscendancyStart).IsActive = true;
                if (Path != null)
                    ActivateSecondaryClass(Path.Name);
                BuildStatsTotals();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Serialize all currently active nodes to a URL
        /// </summary>
        public string SaveToURL()
        {
            // Writes a version 4 tree URL: 4 as a big-endian int, the class, the ascendancy number
            // within the class row plus one, a zero byte, and then each active node ID as two
            // big-endian bytes. Ascendancy start nodes are left out, because byte 5 restores them.
            // The result uses the URL-safe base64 alphabet.
            List<SkillNode> active = SkillNodes.Values.Where(p => p.IsActive && !p.AscendancyStart).ToList();
            List<string> Ascs = new List<string>();
            Ascs.AddRange(AscendancyNames[ClassIndex]);
            byte[] bytes = new byte[(active.Count * 2) + 7];
            // BitConverter uses the platform byte order; on the usual little-endian platforms 4
            // gives {4,0,0,0}, which is written reversed as 00 00 00 04.
            byte[] intBytes = BitConverter.GetBytes(4);
            bytes[0] = intBytes[3];
            bytes[1] = intBytes[2];
            bytes[2] = intBytes[1];
            bytes[3] = intBytes[0];
            bytes[4] = (byte)ClassIndex;
            // IndexOf returns -1 for a name not in the class row, including the empty string, so
            // the +1 stores 0.
            bytes[5] = (byte)(AscendancyClass == null ? 0 : Ascs.IndexOf(AscendancyClass) + 1);
            bytes[6] = 0;
            int index = 7;
            foreach (var node in active)
            {
                // Non-mastery Size 4 nodes other than start nodes are not written.
                if (node.Size == 4 && node.StartID == -1 && !node.IsMastery)
                    continue;
                byte[] temp = BitConverter.GetBytes((short)node.ID);
                bytes[index++] = temp[1];
                bytes[index++] = temp[0];
            }
            return TreeAddress + Convert.ToBase64String(bytes).Replace("/", "_").Replace("+", "-");
        }
        /// <summary>
        /// With no URL, clears every node and mastery choice but keeps the chosen ascendancy start
        /// and the class start. Otherwise a pastebin link, or text with no '/', is first resolved
        /// to a tree URL, which is then loaded. Both paths then clear jewels, bandits, auras,
        /// life/mana settings, pseudo settings and sustain before rebuilding the totals and
        /// recentring.
        /// </summary>
        public async void ResetTree(string URL = "")
        {
            App.UI.GraphViewControl.Ascendancy2PanelOpen = false;
            if (URL == "")
            {
                ClassIndex2 = 8; // no class
                foreach (var n in SkillNodes.Values)
                {
                    n.IsActive = false;
                    if (n.IsMastery)
                    {
                        n.ActiveMasteryEffect = 0;
                        n.Attributes = new string[0];
                        n.UnmodifiedAttributes = new string[0];
                    }
                }
                SkillNode StartChar = SkillNodes.Values.FirstOrDefault(p => p.AscendancyStart && p.Ascendancy == AscendancyClass);
                if (StartChar != null)
                    StartChar.IsActive = true;
                SkillNodes[StartNodes[ClassIndex].NodeID].IsActive = true;
            }
            else
            {
                if (URL.ToLower().Contains("pastebin") || !URL.Contains("/"))
                    URL = await ImportFromPOBPastebin(URL);

                LoadFromURL(URL);
            }
            JewelManager.ClearAllJewels();
            App.UI.GraphViewControl.Redraw();
            BanditRewards = "000";
            Auras.Reset();
            LifeManaESStats.Init(null);
            PseudoSettings.Settings = new PseudoSettings();
            MainSkillSustain.Init(new SustainState());
            BuildStatsTotals();
            App.UI.GraphViewControl.MoveToChar(ClassIndex);
            App.UISwitch.CurrentBuildName = AscendancyClass + " build";
        }

        /// <summary>
        /// Resolves a Path of Building export to a tree URL. A value containing '/' is fetched as a
        /// raw paste from the base in POEMATE_PASTEBIN_URL, or the pastebin raw endpoint, plus the
        /// last path segment. Any other value is treated as the export itself. The base64 text is
        /// inflated by writing it through the zlib stream, and the first tree link before a newline
        /// is returned under the official tree address. On any failure the input comes back
        /// unchanged.
        /// </summary>
        public async Task<string> ImportFromPOBPastebin(string URL)
        {
            string temp = "";
            if (URL.Contains("/"))
            {
                string pobEncodedUrl = (Environment.GetEnvironmentVariable("POEMATE_PASTEBIN_URL") ?? "https://pastebin.com/raw/") + URL.Split('/').Last();
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage response = await client.GetAsync(pobEncodedUrl))
                    temp = await response.Content.ReadAsStringAsync();
            }
            else
                temp = URL;
            try
            {
                byte[] vs = Convert.FromBase64String(temp.Replace("_", "/").Replace("-", "+"));
                using (var streamInput = new MemoryStream())
                {
                    // Writing compressed bytes into this stream leaves the inflated text in
                    // streamInput, which is rewound before reading.
                    zlib.ZOutputStream stream = new zlib.ZOutputStream(streamInput);
                    stream.Write(vs, 0, vs.Length);
                    stream.finish();
                    streamInput.Seek(0, SeekOrigin.Begin);
                    StreamReader reader = new StreamReader(streamInput);
                    string buffer = reader.ReadToEnd();
                    System.Text.RegularExpressions.Match match = new Regex(@"(?<=www\.pathofexile\.com\/passive-skill-tree\/).*?(?=\n)").Match(buffer);
                    if (match.Success)
                    {
                        return "https://www.pathofexile.com/passive-skill-tree/" + match.Value;
                    }
                }
            }
            catch { }
            return URL;
        }
        /// <summary>
        /// True when any active node has exactly this name; used for keystone checks such as blood
        /// magic.
        /// </summary>
        public bool IsActive(string NodeName)
        {
            if (SkillNodes.Values.Count(p => p.IsActive && p.Name == NodeName) > 0)
                return true;
            return false;
        }
        /// <summary>
        /// Counts BuildStatsTotals runs for the timing line written to the console.
        /// </summary>
        static int buildStatsRuns = 1;
        public void InitAscendancy2(string Ascendancy2)
        {
            App.UI.SetAscendancy2(Ascendancy2);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised by the property setters above; several setters also announce dependent properties
        /// such as CharLevel.
        /// </summary>
        void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
