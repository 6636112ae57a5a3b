/*
 * Keeps games, team groups, app state, key-value lists and settings as text files in a
 * ClassesAndGames folder under the personal folder, and registers with the Xamarin.Forms
 * DependencyService. Each kind of data has its own extension or fixed file name. Loaders return an
 * empty string, an empty list or null when a file is missing. EnsureInitialised must run before
 * the listing methods, because it creates the folder that Directory.GetFiles needs. When it first
 * creates the folder, it copies the language's getting-started game and class there from embedded
 * resources.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Provider;
using Environment = System.Environment;
using Xamarin.Forms;

[assembly: Dependency(typeof(ValbeVel.Droid.Storage))]

namespace ValbeVel.Droid
{
    class Storage : iStorage
    {
        /// <summary>
        /// The ASCII unit and record separator characters divide a key from its value, and one
        /// record from the next, in the list and settings files.
        /// </summary>
        private const string UNIT_SEPARATOR = "\u001f";
        private const string RECORD_SEPARATOR = "\u001e";

        /// <summary>
        /// Returns game names without path or extension, in whatever order the file system lists
        /// them.
        /// </summary>
        public List<string> GetGamesList()
        {
            List<string> GameList = new List<string>();

            var GameFiles = System.IO.Directory.GetFiles(GetDocPath(), "*.ValbeVelGame");
            foreach (string GameFileAndPath in GameFiles)
            {
                string GameFile = System.IO.Path.GetFileNameWithoutExtension(GameFileAndPath);
                GameList.Add(GameFile);
            }
            return GameList;
        }

        /// <summary>
        /// The game name becomes the file name, so it must be valid as one.
        /// </summary>
        public void SaveGame(string gameName, string serializedGame)
        {
            var GameFile = GetGameFileAndPath(gameName);

            //Overwrite last save
            if (File.Exists(GameFile))
                File.Delete(GameFile);

            File.WriteAllText(GameFile, serializedGame);
        }

        /// <summary>
        /// A missing file gives an empty string rather than an exception; read errors are rethrown,
        /// wrapped with the game name.
        /// </summary>
        public string LoadGame(string gameName)
        {
            var GameFile = GetGameFileAndPath(gameName);
            if (File.Exists(GameFile))
            {
                try
                {
                    return File.ReadAllText(GameFile);
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("Failed loading '" + gameName + "' : " + ex.Message, ex);
                }
            }
            else
            {
                return "";
            }
        }

        public void DeleteGame(string gameName)
        {
            var GameFile = GetGameFileAndPath(gameName);
            if (File.Exists(GameFile))
                File.Delete(GameFile);
        }

        private string GetGameFileAndPath(string GameName)
        {
            var docsFolder = GetDocPath();
            return System.IO.Path.Combine(docsFolder, GameName + ".ValbeVelGame");
        }

        /// <summary>
        /// Team groups are stored with the .ValbeVelClass extension, separate from games.
        /// </summary>
        public List<string> GetTeamGroupsList()
        {
            List<string> GroupList = new List<string>();

            var GroupFiles = System.IO.Directory.GetFiles(GetDocPath(), "*.ValbeVelClass");
            foreach (string GroupFileAndPath in GroupFiles)
            {
                string GroupFile = System.IO.Path.GetFileNameWithoutExtension(GroupFileAndPath);
                GroupList.Add(GroupFile);
            }
            return GroupList;
        }

        public void SaveTeamGroup(string teamGroupName, string SerializedTeamGroup)
        {
            var GroupFile = GetGroupFileAndPath(teamGroupName);

            if (File.Exists(GroupFile))
                File.Delete(GroupFile);

            File.WriteAllText(GroupFile, SerializedTeamGroup);
        }

        public void DeleteTeamGroup(string teamGroupName)
        {
            var GroupFile = GetGroupFileAndPath(teamGroupName);
            if (File.Exists(GroupFile))
                File.Delete(GroupFile);
        }

        /// <summary>
        /// Behaves like LoadGame: a missing file gives an empty string, and read errors are wrapped
        /// with the group name.
        /// </summary>
        public string LoadTeamGroup(string teamGroupName)
        {
            var GroupFile = GetGroupFileAndPath(teamGroupName);
            if (File.Exists(GroupFile))
            {
                try
                {
                    return File.ReadAllText(GroupFile);
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("Failed loading '" + teamGroupName + "' : " + ex.Message, ex);
                }
            }
            else
            {
                return "";
            }
        }

        private string GetGroupFileAndPath(string teamGroupName)
        {
            var docsFolder = GetDocPath();
            return System.IO.Path.Combine(docsFolder, teamGroupName + ".ValbeVelClass");
        }

        /// <summary>
        /// aState serializes itself; this method only writes the text to a fixed file name.
        /// </summary>
        public void SaveState(aState State)
        {
            var StateFile = System.IO.Path.Combine(GetDocPath(), "state.ValbeVelState");

            //Overwrite last save
            if (File.Exists(StateFile))
                File.Delete(StateFile);

            File.WriteAllText(StateFile, State.Serialize());
        }

        /// <summary>
        /// A missing state file gives an empty string; read errors are rethrown, wrapped.
        /// </summary>
        public string LoadState()
        {
            var StateFile = System.IO.Path.Combine(GetDocPath(), "state.ValbeVelState");
            if (File.Exists(StateFile))
            {
                try
                {
                    return File.ReadAllText(StateFile);
                }
                catch (System.Exception ex)
                {
                    throw new System.Exception("Failed loading state : " + ex.Message, ex);
                }
            }
            else
                return "";
        }

        /// <summary>
        /// Any failure while deleting is swallowed.
        /// </summary>
        public void DeleteState()
        {
            try {
                var StateFile = System.IO.Path.Combine(GetDocPath(), "state.ValbeVelState");
                if (File.Exists(StateFile))
                    File.Delete(StateFile);
            }
            catch
            {
                //Ignore - just means it wasnt there.
            }
        }

        /// <summary>
        /// Each entry is written as key, unit separator, value, record separator. For example,
        /// {5:"a", 7:"b"} is written as 5 US a RS 7 US b RS, with a record separator after the last
        /// entry as well.
        /// </summary>
        public void SaveList(string ListName, Dictionary<long, string> List)
        {
            var ListFile = System.IO.Path.Combine(GetDocPath(), ListName + ".List");
            var sb = new System.Text.StringBuilder();
            foreach (var SimpleRecord in List)
                sb.Append(SimpleRecord.Key).Append(UNIT_SEPARATOR).Append(SimpleRecord.Value).Append(RECORD_SEPARATOR);

            //Overwrite last save
            File.WriteAllText(ListFile, sb.ToString());
        }

        public Dictionary<long, string> LoadList(string ListName)
        {
            var ListFile = System.IO.Path.Combine(GetDocPath(), ListName + ".List");
            if (File.Exists(ListFile))
            {
                try
                {
                    var DictList = new Dictionary<long, string>();
                    // The trailing record separator leaves a final empty piece, which the length
                    // check below skips.
                    foreach (string SimpleRecord in File.ReadAllText(ListFile).Split(RECORD_SEPARATOR.ToCharArray()))
                    {
                        string[] RecordValue = SimpleRecord.Split(UNIT_SEPARATOR.ToCharArray());
                        // A piece is dropped if it does not split into exactly two parts, such as
                        // a value containing a unit separator, or if its key is empty.
                        if (RecordValue.Length == 2 && RecordValue[0].Length > 0)
                            DictList.Add(Int64.Parse(RecordValue[0]), RecordValue[1]);
                    }
                    return DictList;
                }
                catch (System.Exception ex)
                {
                    // A key that is not a number, or a key that appears twice, makes the whole
                    // load fail and return null.
                    System.Diagnostics.Debugger.Log(0, "Exchange", ex.ToString());
                    return null;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Settings are joined with record separators. An empty list writes an empty file, which
        /// loads back as a list holding one empty string.
        /// </summary>
        public void SaveSettings(List<string> Settings)
        {
            File.WriteAllText(GetSettingsFile(), string.Join(RECORD_SEPARATOR, Settings));
        }

        /// <summary>
        /// A missing or unreadable file gives an empty list.
        /// </summary>
        public List<string> LoadSettings()
        {
            if (File.Exists(GetSettingsFile()))
            {
                try
                {
                    return new List<string>(File.ReadAllText(GetSettingsFile()).Split(RECORD_SEPARATOR.ToCharArray()));
                }
                catch
                {
                    return new List<string>();
                }
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Reports whether any saved game file was created before the cutoff date. This check only
        /// applies until one year after that date; from then on the method always returns false.
        /// </summary>
        public bool HasVersion1Games()
        {
            var v2CutOffDate = new DateTime(2017, 12, 1);

            //If Subscription not been established yet and more than a year since release, just ignore!
            if(DateTime.Now > v2CutOffDate.AddYears(1))
                return false;

            var d = System.IO.Directory.GetFiles(GetDocPath(), "*.ValbeVelGame");
            foreach (string GameFileAndPath in d)
            {
                FileInfo f = new FileInfo(GameFileAndPath);

                //Check if file was created before v2 rollout
                if (f.CreationTime < v2CutOffDate)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Every file lives in this folder, which EnsureInitialised creates.
        /// </summary>
        private string GetDocPath()
        {
            //Define File Path and name
            var docsFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ClassesAndGames");
            return docsFolder;
        }

        private string GetSettingsFile()
        {
            var SettingsFolder = GetDocPath();
            return System.IO.Path.Combine(SettingsFolder, "settings1");
        }
        /// <summary>
        /// Samples are copied only when the folder is first created, so deleted samples are not
        /// restored. For LanguageID "en", the resources read are
        /// ValbeVel.Resources.GettingStarted_en.ValbeVelGame and
        /// ValbeVel.Resources.GettingStarted_en.ValbeVelClass.
        /// </summary>
        public void EnsureInitialised(string LanguageID)
        {
            var SettingsFolder = GetDocPath();
            if (!System.IO.Directory.Exists(SettingsFolder))
            {
                System.IO.Directory.CreateDirectory(SettingsFolder);
                DeployGettingStartedResource("GettingStarted_" + LanguageID + ".ValbeVelGame");
                DeployGettingStartedResource("GettingStarted_" + LanguageID + ".ValbeVelClass");
            }
        }

        /// <summary>
        /// Copies an embedded resource into the folder, named by its &lt;name&gt; element plus the
        /// resource's extension. A missing resource or name means nothing is written, and any error
        /// is only logged.
        /// </summary>
        private void DeployGettingStartedResource(string ResourceName)
        {
            try
            {
                var Resource = typeof(StartPage).Assembly.GetManifestResourceStream("ValbeVel.Resources." + ResourceName);
                if (Resource == null) return;
                var SettingsFolder = GetDocPath();
                string Name = GetName(ResourceName);
                if (!string.IsNullOrEmpty(Name))
                {
                    string FileName = System.IO.Path.Combine(SettingsFolder, Name + System.IO.Path.GetExtension(ResourceName));
                    using (StreamReader sr = new StreamReader(Resource))
                    {
                        using (StreamWriter sw = new StreamWriter(FileName))
                        {
                            // Copying line by line ends every line, including the last, with the
                            // writer's newline.
                            while (!sr.EndOfStream)
                            {
                                sw.WriteLine(sr.ReadLine());
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Debugger.Log(0, "Samples", "Failed deploying sample '" + ResourceName + ": " + ex.ToString());
            }
        }

        /// <summary>
        /// Opens the resource again and returns the text between &lt;name&gt; and &lt;/name&gt; on
        /// the first line that holds both in that order; "&lt;name&gt;Demo&lt;/name&gt;" gives
        /// "Demo". With no such line it returns an empty string.
        /// </summary>
        private string GetName(string ResourceName)
        {
            string Name = "";
            using (StreamReader sr = new StreamReader(typeof(StartPage).Assembly.GetManifestResourceStream("ValbeVel.Resources." + ResourceName)))
            {
                while (!sr.EndOfStream)
                {
                    string Line = sr.ReadLine();
                    int StartPos = Line.IndexOf("<name>");
                    if (StartPos >= 0)
                    {
                        StartPos += "<name>".Length;
                        int EndPos = Line.IndexOf("</name>");
                        if (EndPos > StartPos)
                        {
                            Name = Line.Substring(StartPos, EndPos - StartPos);
                            break;
                        }
                    }
                }
            }
            return Name;
        }
    }
}
