/*
 * Checks a remote JSON descriptor of the skill-tree asset pack against the locally saved one and,
 * on request, downloads and unpacks the pack. The constructor loads the saved numeric version and
 * starts DownloadAssetsVersion on a BackgroundWorker. That method fills OnlineAssetVersion and
 * sets the update flags on App.UISwitch. UpdateAssetsVersion later runs UpdateAssetsVersionWork on
 * a new worker, which writes OnlineAssetVersion to disk, so the check must have finished first.
 * SkillTreeAssetsVersion holds the shared static Downloaded number.
 */
using System.Net;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using Xamarin;
using Xamarin.Forms;

namespace POEMate
{
	public class AssetsUpdater
	{
		BackgroundWorker downloader;
		/// <summary>
		/// Set by DownloadAssetsVersion on the worker thread and read by UpdateAssetsVersionWork;
		/// null until the first check completes.
		/// </summary>
		SkillTreeAssetsVersion OnlineAssetVersion;
		string assetdatapath;
		public AssetsUpdater()
		{
			// Saved descriptor of the installed assets; when it is missing, Downloaded keeps its
			// static default.
			assetdatapath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "AssetsVersion.json");
			if (System.IO.File.Exists(assetdatapath))
				SkillTreeAssetsVersion.Downloaded = JsonConvert.DeserializeObject<SkillTreeAssetsVersion>(System.IO.File.ReadAllText(assetdatapath)).VersionNumeric;
			downloader = new BackgroundWorker();
			downloader.DoWork += DownloadAssetsVersion;
			downloader.RunWorkerAsync();
		}
		public void DownloadAssetsVersion(object sender, DoWorkEventArgs e)		
		{
			WebClient w = new WebClient();
			// The base address comes from the POEMATE_ASSETS_URL environment variable when it is
			// set, otherwise from a built-in default.
			string json = w.DownloadString((System.Environment.GetEnvironmentVariable("POEMATE_ASSETS_URL") ?? "https://assets.example/") + "POEMateAssets.json");
			OnlineAssetVersion = JsonConvert.DeserializeObject<SkillTreeAssetsVersion>(json);
			// Starts from the constructor defaults, so with no saved file the local version counts
			// as the built-in one.
			SkillTreeAssetsVersion Downloaded = new SkillTreeAssetsVersion();
			string appdatapath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			assetdatapath = System.IO.Path.Combine(appdatapath, "AssetsVersion.json");
			if (System.IO.File.Exists(assetdatapath))
			{
				Downloaded = JsonConvert.DeserializeObject<SkillTreeAssetsVersion>(System.IO.File.ReadAllText(assetdatapath));
				SkillTreeAssetsVersion.Downloaded = Downloaded.VersionNumeric;
			}
			// Plain string inequality: any difference, including an older online version, marks an
			// update as available.
			if (Downloaded.Version != OnlineAssetVersion.Version)
			{
				App.UISwitch.AssetsUpdateAvailable = true;
			}
			App.UISwitch.CurrentSkillTreeVersion = Downloaded.Version;
			App.UISwitch.NewSkillTreeVersion = OnlineAssetVersion.Version;
		}
		public void UpdateAssetsVersion()
		{
			downloader?.Dispose();
			downloader = new BackgroundWorker();
			downloader.DoWork += UpdateAssetsVersionWork;
			downloader.RunWorkerAsync();
		}
		public void UpdateAssetsVersionWork(object sender, DoWorkEventArgs e)
		{
			string appdatapath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
			var datapath = System.IO.Path.Combine(appdatapath,"POEMateAssets.zip");
			var foldername = appdatapath + "/SkillTreeAssets";
			WebClient w = new WebClient();
			// The archive is downloaded to a temporary file in the documents folder, which is
			// deleted after extraction.
			w.DownloadFile((System.Environment.GetEnvironmentVariable("POEMATE_ASSETS_URL") ?? "https://assets.example/") + "POEMateAssets.zip", datapath);

			if(!System.IO.Directory.Exists(foldername))
				System.IO.Directory.CreateDirectory(foldername);

			// The trailing separator makes the prefix test below match only paths inside the
			// folder, not a sibling such as SkillTreeAssetsX.
			string basepath = System.IO.Path.GetFullPath(foldername);
			if (!basepath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
				basepath += System.IO.Path.DirectorySeparatorChar;

			var z = System.IO.Compression.ZipStorer.Open(datapath, System.IO.FileAccess.Read);
			z.ReadCentralDir();
			foreach (var f in z.ReadCentralDir())
			{
				string path = System.IO.Path.GetFullPath(System.IO.Path.Combine(foldername, f.FilenameInZip));
				// Entries whose resolved path leaves the extraction folder, for example names
				// containing '..', are skipped.
				if (!path.StartsWith(basepath, StringComparison.Ordinal))
					continue;
				z.ExtractFile(f, path);
			}
			z.Close();
			System.IO.File.Delete(datapath);
			// The new version is recorded only after extraction, so an exception earlier in this
			// method leaves the old descriptor in place.
			System.IO.File.WriteAllText(assetdatapath, JsonConvert.SerializeObject(OnlineAssetVersion));
			SkillTreeAssetsVersion.Downloaded = OnlineAssetVersion.VersionNumeric;
			App.Reload();
			App.UISwitch.AssetsUpdateAvailable = false;
		}
		
	}
	public class SkillTreeAssetsVersion
	{
		/// <summary>
		/// Internal is the version bundled with the app; Downloaded starts equal to it and is
		/// replaced from the saved or newly installed descriptor.
		/// </summary>
		public static readonly int Internal = 2100;
		public static int Downloaded = 2100;
		public static bool IsOnlineAssetsNewer
		{
			get
			{
				// For example, Downloaded 2200 against Internal 2100 gives true, and equal values
				// give false.
				return (Downloaded > Internal);
			}
		}
		public SkillTreeAssetsVersion()
		{
			Version = "2.1.0 (Icon Fix)";
			VersionNumeric = 2100;
		}
		public string Version { get; set; }
		public string Description { get; set; }
		public int VersionNumeric { get; set; }
	}
}
