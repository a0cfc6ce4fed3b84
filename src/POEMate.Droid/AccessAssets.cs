/*
 * Reads an asset as text. When the online assets are marked newer and a downloaded copy exists
 * under MyDocuments/SkillTreeAssets, that file is read; otherwise the packaged Android asset of
 * the same name is read. The reader disposes the stream.
 */
using System;
using System.IO;
using POEMate.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(AccessAssets))]

namespace POEMate.Droid
{
    public class AccessAssets : IAccessAssets
    {
        public string ReadAsText(string AssetName)
        {
            var downloaded = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/SkillTreeAssets", AssetName);
            Stream stream;
            if (SkillTreeAssetsVersion.IsOnlineAssetsNewer && File.Exists(downloaded))
            {
                stream = File.OpenRead(downloaded);
            }
            else
            {
                stream = (MainActivity.Current ?? Xamarin.Forms.Forms.Context).Assets.Open(AssetName);
            }
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
