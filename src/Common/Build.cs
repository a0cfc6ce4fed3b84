/*
 * Stores skill-tree builds as one JSON file per build in a Builds folder under the user's
 * documents directory. Build.Current captures the live tree state (URL, bandits, jewels,
 * masteries, auras, sustain), Save writes it to a file named from ImageId and a cleaned Name, and
 * Load pushes a stored build back into the tree, recomputing totals once at the end.
 * BuildV1.ConvertAndSave moves builds from a single legacy Builds.json array into per-build files
 * and then deletes that file. BuildInfo describes one saved file and gives the list its delete
 * command.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace POEMate
{
    public class BuildV1 : BuildBase
    {
        public static void ConvertAndSave()
        {
            // The folder must exist before the loop, because Save writes into it without creating
            // it.
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Builds"));

            string savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Builds.json");

            if (!File.Exists(savePath))
                return;

            string input = File.ReadAllText(savePath);

            // A file holding only the JSON literal null has no builds, and returning here leaves
            // it on disk.
            if (input == "null")
                return;

            System.Collections.ObjectModel.ObservableCollection<BuildV1> builds1 = JsonConvert.DeserializeObject<System.Collections.ObjectModel.ObservableCollection<BuildV1>>(input);
            if (builds1 == null)
                return;

            foreach (BuildV1 build in builds1)
            {
                Build newBuild = new Build();
                newBuild.POEURL = build.POEURL;
                newBuild.BanditRewards = build.BanditRewards;
                newBuild.Name = build.Name;
                newBuild.Image = build.Image;
                newBuild.ClassID = build.ClassID;
                // ImageId is the first run of digits in the old image name, so "Char31.png" gives
                // "31"; with no digits it is an empty string.
                newBuild.ImageId = Regex.Match(build.Image, @"\d+").Value;
                // Any exception from these copies, including the AuraReservationState constructor,
                // is swallowed, and the build is still saved with whatever fields were set before
                // the throw.
                try
                {
                    newBuild.Manastats = build.Manastats;
                    newBuild.PseudoSettings = build.PseudoSettings;
                    newBuild.JeweledNodes = build.JeweledNodes;
                    newBuild.ReservationState = new AuraReservationState(build.Reservation);
                }
                catch
                {
                    // okay
                }
                newBuild.Save();
            }

            // The legacy file is deleted only after every build is saved, so a throw from Save
            // leaves it in place.
            File.Delete(savePath);
            App.UI.ReloadBuilds();
        }

        /// <summary>
        /// Only the legacy format has this property; it is turned into ReservationState during
        /// conversion.
        /// </summary>
        public AuraReservation Reservation { get; set; }
    }

    public class BuildBase
    {
        [JsonIgnore]
        public static string CurrentBuildName { get; set; }

        /// <summary>
        /// Newtonsoft calls this constructor and then sets only the properties present in the JSON,
        /// so a stored build without BanditRewards keeps "000".
        /// </summary>
        public BuildBase()
        {
            BanditRewards = "000";
        }

        public string Name { get; set; }
        /// <summary>
        /// Date and ClassID are not written to the JSON file.
        /// </summary>
        [JsonIgnore]
        public DateTime Date { get; set; }
        public string Image { get; set; }
        public string POEURL { get; set; }
        public string BanditRewards { get; set; }
        [JsonIgnore]
        public int ClassID { get; set; }
        public LifeManaES Manastats { get; set; }
        public PseudoSettings PseudoSettings { get; set; }
        public Dictionary<int, string> JeweledNodes { get; set; }
        /// <summary>
        /// Maps a mastery node ID to the effect chosen on it.
        /// </summary>
        public Dictionary<int, int> ActiveMasteryEffects { get; set; }
    }

    public class Build : BuildBase
    {
        [JsonIgnore]
        private static Regex pattern = new Regex(@"[\*\""\/\:\<\>\?\\\|\+\,\.\;\=\[\]]");

        [JsonIgnore]
        public string ImageId;
        public Dictionary<int, string> JewelSubNames { get; set; }
        public string Ascendancy2Class { get; set; }

        public AuraReservationState ReservationState
        {
            get;
            set;
        }

        public SustainState SustainSt { get; set; }

        public static Build Current
        {
            get
            {
                Build build = new Build();
                // Class and ascendancy indexes are joined as digits: class 3 with ascendancy 1
                // gives "31", and with no ascendancy (-1) just "3".
                build.ImageId = App.skilltree.ClassIndex.ToString();
                if (App.skilltree.AscendancyIndex != -1)
                {
                    build.ImageId += App.skilltree.AscendancyIndex.ToString();
                }
                build.Image = $"Char{build.ImageId}.png";

                build.ClassID = App.skilltree.ClassIndex;
                build.Name = App.UISwitch.CurrentBuildName;
                build.Date = DateTime.Now;
                build.POEURL = App.skilltree.SaveToURL();
                build.BanditRewards = App.skilltree.BanditRewards;
                build.Ascendancy2Class = App.skilltree.Ascendancy2Class;

                build.Manastats = new LifeManaES(App.skilltree.LifeManaESStats);
                build.ReservationState = new AuraReservationState(App.skilltree.Auras);
                build.PseudoSettings = new PseudoSettings(App.skilltree.PseudoSettings.Settings);
                build.JeweledNodes = JewelManager.JeweledNodes.Select(p => new { p.ID, p.ContainJewel.Name }).ToDictionary(p => p.ID, p => p.Name);
                // Sub names are stored only for jewels that have one.
                build.JewelSubNames = JewelManager.JeweledNodes.Where(p => p.ContainJewel.HasSubName).Select(p => new { p.ID, p.ContainJewel.SubName }).ToDictionary(p => p.ID, p => p.SubName);

                // Only active masteries with an effect chosen (greater than zero) are kept.
                build.ActiveMasteryEffects = App.skilltree.SkillNodes.Values
                    .Where(p => p.IsMastery && p.IsActive && p.ActiveMasteryEffect > 0)
                    .ToDictionary(p => p.ID, p => p.ActiveMasteryEffect);


                build.SustainSt = Sustain.Current;
                return build;
            }
        }

        public void Load()
        {
            // Totals stay off while the many steps below change the tree, and are computed once at
            // the end.
            App.skilltree.SuppressBuildTotals = true;

            App.skilltree.ResetTree("");

            App.skilltree.LoadFromURL(POEURL);
            App.skilltree.InitAscendancy2(Ascendancy2Class);

            //correction for pre-existing builds, or builds shared
            //from other GUI's that do not store bandit rewards
            App.skilltree.BanditRewards = "000";

            // This overwrites the "000" just set; stored builds without the field still carry
            // "000" from the constructor.
            App.skilltree.BanditRewards = BanditRewards;
            if (Manastats != null)
                App.skilltree.LifeManaESStats.Init(Manastats);
            // A missing state is replaced with a fresh default so nothing from the previous build
            // remains.
            if (ReservationState != null)
                App.skilltree.Auras.Init(ReservationState);
            else
                App.skilltree.Auras.Init(new AuraReservationState());

            if (PseudoSettings != null) 
                App.skilltree.PseudoSettings.Settings = new PseudoSettings(PseudoSettings);

            // Jewels from the previous build are removed before this build's jewels are placed.
            JewelManager.ClearAllJewels();
            if (JeweledNodes != null)
            {
                foreach (int nodeId in JeweledNodes.Keys)
                {
                    JewelManager.PutJewelIn(App.skilltree.SkillNodes[nodeId], JeweledNodes[nodeId]);
                }
            }
            // Runs after the jewels are placed, because it sets SubName on the jewel that
            // PutJewelIn put in the node.
            if (JewelSubNames != null)
            {
                foreach (int nodeId in JewelSubNames.Keys)
                {
                    App.skilltree.SkillNodes[nodeId].ContainJewel.SubName = JewelSubNames[nodeId];
                }
            }

            if (ActiveMasteryEffects != null)
            {
                foreach (int nodeId in ActiveMasteryEffects.Keys)
                {
                    // An effect is applied only to nodes made active by the URL load; an effect ID
                    // not found in MasteryEffects leaves the node's attributes unchanged.
                    if (App.skilltree.SkillNodes[nodeId].IsActive)
                    {
                        App.skilltree.SkillNodes[nodeId].ActiveMasteryEffect = ActiveMasteryEffects[nodeId];
                        var effect = App.skilltree.SkillNodes[nodeId].MasteryEffects.FirstOrDefault(p => p.effect == ActiveMasteryEffects[nodeId]);
                        if (effect != null)
                        {
                            App.skilltree.SkillNodes[nodeId].Attributes = effect.stats;
                            App.skilltree.SkillNodes[nodeId].UnmodifiedAttributes = effect.stats;
                        }
                    }
                }
            }

            if (SustainSt != null)
                App.skilltree.MainSkillSustain.Init(SustainSt);
            else
                App.skilltree.MainSkillSustain.Init(new SustainState());

            POEMate.App.UISwitch.CurrentBuildName = Name;
            App.skilltree.SuppressBuildTotals = false;
            // Totals are turned back on and recomputed once for the fully loaded build.
            App.skilltree.BuildStatsTotals(true);
        }

        public BuildInfo Save()
        {
            string savePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Builds");

            BuildInfo info = new BuildInfo();

            // Only the name used for the file is cleaned; the serialized Build keeps the raw Name.
            info.Name = pattern.Replace(Name, "");
            info.ImageId = ImageId;
            info.Image = $"Char{ImageId}.png";
            // Only the day is kept, with the time set to midnight.
            info.Date = DateTime.Now.Date;

            // WriteAllText replaces any existing file, so two builds with the same ImageId and
            // cleaned name share one file.
            File.WriteAllText(Path.Combine(savePath, info.FileName), JsonConvert.SerializeObject(this));
            return info;
        }
    }

    public class BuildInfo
    {
        private Xamarin.Forms.Command _clickCommand;
        public System.Windows.Input.ICommand DeleteCommand
        {
            get
            {
                // The command is created on first access and cached for later bindings.
                return _clickCommand ?? (
                    _clickCommand = new Xamarin.Forms.Command(async () =>
                    {
                        var action = await POEMate.App.UI.DisplayAlert("Delete", $"Delete {Name}?", "Delete", "Cancel");

                        if (action)
                        {
                            File.Delete(System.IO.Path.Combine(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Builds"), FileName));
                            // The list item is removed on the main thread, since the delete runs
                            // after an awaited dialog.
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                App.UI.RemoveBuildItem(this);
                            });
                        }
                    }));
            }
        }

        public string Name { get; set; }
        public string ImageId { get; set; }
        public string Image { get; set; }
        public DateTime Date { get; set; }

        public string OldFileName;
        public string FileName
        {
            get
            {
                // Spaces, including the separator, become underscores: ImageId "31" and Name "My
                // Build" give "31_My_Build.json".
                return $"{ImageId} {Name}.json".Replace(@" ", "_");
            }
        }
    }
}
