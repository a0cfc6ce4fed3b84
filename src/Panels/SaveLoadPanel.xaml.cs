/*
 * Keeps a list of saved builds in sync with the files in a "Builds" folder under the personal
 * folder, and lets the user save, open and rename builds. The list entries come from the file
 * names alone: the build id is the text before the first underscore, and the display name runs
 * from there to the first dot. Saving and renaming both rebuild the static BuildsInfoSource
 * collection and bind it to the list again. The Edit button's text is the only edit-mode flag, so
 * selection, the templates and renaming all depend on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace POEMate
{
	public partial class SaveLoadPanel : ContentView
	{
		/// <summary>
		/// Static, so each SaveLoadPanel instance shares one list. It is replaced rather than
		/// mutated after each save, reload or edit, so anything holding the old reference stops
		/// seeing changes.
		/// </summary>
		public static ObservableCollection<BuildInfo> BuildsInfoSource;

		static string BuildsFolder;
        /// <summary>
        /// Matches any one of the characters * " / : &lt; &gt; ? \ | + , . ; = [ ].
        /// SaveBuildClicked strips these from the current build name before comparing it to list
        /// names, because a name parsed in LoadBuildsInfo can never contain a dot.
        /// </summary>
        static System.Text.RegularExpressions.Regex pattern = new System.Text.RegularExpressions.Regex("[\\*\"\\/\\:\\<\\>\\?\\\\\\|\\+\\,\\.\\;\\=\\[\\]]");


		public SaveLoadPanel()
		{
			InitializeComponent();

            BuildsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Builds");
            // Does nothing if the folder already exists, so the Directory.GetFiles call in
            // LoadBuildsInfo always has a folder to read.
            Directory.CreateDirectory(BuildsFolder);

            BuildsInfoSource = LoadBuildsInfo();
            BuildsList.ItemsSource = BuildsInfoSource;
		}

        // remove from list
        public void Remove(BuildInfo Item)
        {
            BuildsInfoSource.Remove(Item);
            BuildsList.ItemsSource = BuildsInfoSource;
        }

		public void ReloadBuilds()
		{
			BuildsInfoSource = LoadBuildsInfo();
			BuildsList.ItemsSource = BuildsInfoSource;
		}

		public ObservableCollection<BuildInfo> LoadBuildsInfo()
		{
            ObservableCollection<BuildInfo> builds = new ObservableCollection<BuildInfo>();

            // Expects names like "3_My_Build.json", with an id, an underscore, then the name and
            // an extension. Underscores become spaces, so s1 is 2 and l1 is 10 - 2 = 8, which
            // gives ImageId "3", Image "Char3.png" and Name "My Build".
            foreach (string file in Directory.GetFiles(BuildsFolder))
			{
                string filename = Path.GetFileName(file);
                var x = filename.Replace("_", " ");
                BuildInfo bi = new BuildInfo();
                var s1 = x.IndexOf(" ") + 1;
                var l1 = x.IndexOf(".") - s1;
                bi.ImageId = x.Substring(0, s1-1);
                bi.Image = $"Char{bi.ImageId }.png";
                bi.Name = x.Substring(s1, l1);
                // The file's last write time serves as the build date used for newest-first
                // sorting.
                bi.Date = File.GetLastWriteTime(file);
                builds.Add(bi);
			}

			return builds;
		}


		private void SaveBuildClicked(object sender, EventArgs e)
		{
			// Drops any entry with the same name as the build about to be saved, so overwriting a
			// save leaves one entry instead of two.
			BuildInfo itemToRemove = BuildsInfoSource.FirstOrDefault(p => p.Name == pattern.Replace(App.UISwitch.CurrentBuildName, ""));
			BuildsInfoSource.Remove(itemToRemove);
			BuildsInfoSource.Add(Build.Current.Save());
			// Newest first, then by name. The sorted copy replaces the collection, so the list
			// must be bound to it again.
			BuildsInfoSource = new ObservableCollection<BuildInfo>(BuildsInfoSource.OrderByDescending(p => p.Date).ThenBy(p => p.Name));
			BuildsList.ItemsSource = BuildsInfoSource;
			App.UI.ShowHideBuildFrame(false);
		}


		private void BuildList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Setting SelectedItem to null on the last line raises this event again, and this
			// return ignores that event. Clearing the selection also lets the same row be tapped
			// again.
			if (e.SelectedItem == null) return;
			// While the panel is in edit mode, tapping a row is for renaming and does not open the
			// build.
			if (this.EditButton.Text == "Done") return;

			Build build = null;

			BuildInfo bi = (BuildInfo)e.SelectedItem;

			string saveFile = Path.Combine(BuildsFolder, bi.FileName);

			if (!File.Exists(saveFile))
				return;

			string contents = File.ReadAllText(saveFile);

			// Json.NET rebuilds the Build from the file. Load then makes it the active build
			// before the graph is redrawn.
			build = JsonConvert.DeserializeObject<Build>(contents);

			build.Load();

            App.UI.GraphViewControl.Redraw();
          	App.UI.ShowHideBuildFrame(false);
			this.BuildsList.SelectedItem = null;
		}

        public void EditModeStart()
        {
            this.EditButton.Text = "Done";
            this.BuildsList.ItemTemplate = (DataTemplate)this.Resources["EditTemplate"];

            foreach (var bi in BuildsInfoSource)
            {
                // Stores each file name as it is before editing. EditModeEnd compares it with
                // FileName to find entries whose names the edit template changed.
                bi.OldFileName = bi.FileName;
            }
        }

        public void EditModeEnd()
        {
            this.EditButton.Text = "Edit";
            this.BuildsList.ItemTemplate = (DataTemplate)this.Resources["SaveTemplate"];

            foreach (var bi in BuildsInfoSource)
            {
                if (bi.OldFileName != null && bi.OldFileName != bi.FileName)
                {
                    string oldSaveFile = Path.Combine(BuildsFolder, bi.OldFileName);
                    string newSaveFile = Path.Combine(BuildsFolder, bi.FileName);
                    // When the new name is taken, the old name is restored from the old file name.
                    // "3_My_Build.json" becomes "3 My Build", and skipping the id and separator (1
                    // + 1 characters) leaves "My Build".
                    if (File.Exists(newSaveFile)) // the name is another build's: keep the old one
                        bi.Name = Path.GetFileNameWithoutExtension(bi.OldFileName).Replace("_", " ").Substring(bi.ImageId.Length + 1);
                    else
                        File.Move(oldSaveFile, newSaveFile);
                    // Resets the snapshot so the same rename is not done again on a later pass.
                    bi.OldFileName = bi.FileName;
                }
            }

			BuildsInfoSource = new ObservableCollection<BuildInfo>(BuildsInfoSource.OrderByDescending(p => p.Date).ThenBy(p => p.Name));
			BuildsList.ItemsSource = BuildsInfoSource;
		}


		private void EditModeClicked(object sender, EventArgs e)
        {
			// The button text doubles as the mode flag: "Edit" means normal mode and "Done" means
			// edit mode.
			if (this.EditButton.Text == "Edit")
			{
                EditModeStart();
            }
            else
            {
                EditModeEnd();
			}
		}
	}
}
