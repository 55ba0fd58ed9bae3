/*
 * Collects the airplane and helicopter liveries of an installed FSX or FSX:SE by walking each
 * SimObjects path the simulator reports, parsing every aircraft.cfg or sim.cfg found and keeping
 * each [fltsim] section whose texture folder exists. Scan rebuilds liveryData and, when a tree
 * view was passed to the constructor, fills it grouped by category folder and aircraft folder.
 * AddLiveriesToTreeList can later redraw that tree with a filter. The simulator is detected once
 * in the constructor; with none found, Scan yields an empty list.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace BellaRia
{
    /// <summary>
    /// Scanner for SimObjects directory path from registry
    /// </summary>
    public class SimObjectFinder
    {
        /// <summary>
        /// Null until Scan runs; each Scan replaces it rather than appending.
        /// </summary>
        public List<Livery> liveryData;
        /// <summary>
        /// Both controls are optional; with the parameterless constructor they stay null and
        /// scanning runs without UI updates.
        /// </summary>
        private TreeView treeView1;
        private ProgressBar progressBar1;
        private Definitions profile = Definitions.Instance;
        
        private Simulator mySim;

        /// <summary>
        /// Organise simulator file paths
        /// </summary>
        public SimObjectFinder()
        {
            treeView1 = null;
            progressBar1 = null;
            ActivateSim();
        }

        /// <summary>
        /// AddLiveriesToTreeList needs the tree view passed here.
        /// </summary>
        public SimObjectFinder(TreeView treeView, ProgressBar progressBar)
        {
            treeView1 = treeView;
            progressBar1 = progressBar;
            ActivateSim();
        }


        /// <summary>
        /// Add liveries of aircraft pathes recursively to 'liveryData' list
        /// </summary>
        private void ScanDirsRecursive(DirectoryInfo startPath)
        {
            // A folder holding aircraft.cfg, or else sim.cfg, is an aircraft folder: paths then
            // holds only that folder and its file is parsed once. Any other folder lists its
            // subfolders, and because file still points into that parent folder, each subfolder is
            // recursed into instead. A folder that cannot be listed ends this branch quietly.
            string[] paths = null;
            string file = startPath.FullName + System.IO.Path.DirectorySeparatorChar + "aircraft.cfg";
            if (!File.Exists(file))
                file = startPath.FullName + System.IO.Path.DirectorySeparatorChar + "sim.cfg";
            if (File.Exists(file))
            {                    
                paths = new string[] { startPath.FullName };
            }
            else
                try
                {
                    paths = Directory.GetDirectories(startPath.FullName);
                }
                catch { return; }

            int count = paths.Length;
            int current = 0;

            if (progressBar1 != null) progressBar1.Step = 1;
            foreach (string p in paths)
            {
                DirectoryInfo dir = new DirectoryInfo(p);
                // Progress is per level and nested calls overwrite it: with 4 subfolders the bar
                // shows 25, 50, 75 and 100, interleaved with each subfolder's own percentages.
                if (progressBar1 != null) progressBar1.Value = (100 * ++current) / count;
                if (File.Exists(file))
                {
                    try
                    {
                        if (Definitions.logSimo) profile.logIt("aicraft config found: <" + file + ">");
                        // Encoding.Default is used unless the file starts with a byte order mark.
                        using (StreamReader reader = new StreamReader(file, Encoding.Default, true))
                        {
                            string line;
                            // preprocessing lines
                            List<string> lines = new List<string>();
                            while ((line = reader.ReadLine()) != null)
                            {
                                lines.Add(line);
                            }

                            // Parser state: livery is the [fltsim...] section being collected, cat
                            // the category value found after [General], textureDirs the liveries
                            // that passed the texture check.
                            Livery livery = null;
                            string cat = null;
                            bool needCat = false;

                            List<Livery> textureDirs = new List<Livery>();

                            foreach (string l in lines)
                            {
                                if (l.Trim().Length != 0)
                                {
                                    // Any header closes the open livery. It is kept only if it
                                    // named a texture whose folder exists: texture=Blue requires
                                    // the folder texture.Blue in the aircraft folder, an empty
                                    // texture= requires plain texture. hasPanel records whether
                                    // panel.cfg exists in panel, or in panel.<panelName> when a
                                    // panel key was read.
                                    if (livery != null && l.StartsWith("["))
                                    {
                                        // Security Checks
                                        if (livery.textureName != null)
                                        {
                                            string texpath = "texture";
                                            if (livery.textureName.Length > 0)
                                            {
                                                texpath = texpath + "." + livery.textureName;
                                            }
                                            try
                                            {
                                                texpath = Path.Combine(livery.aircraftdir.FullName, texpath);
                                                if (Directory.Exists(texpath))
                                                {
                                                    livery.hasPanel = File.Exists(livery.aircraftdir.FullName + System.IO.Path.DirectorySeparatorChar + "panel" + (livery.panelName != null ? "." + livery.panelName : "") + System.IO.Path.DirectorySeparatorChar + "panel.cfg");
                                                    textureDirs.Add(livery);
                                                }
                                            }
                                            catch
                                            {
                                                profile.logIt("Path error with texture <" + texpath + ">");
                                            }
                                        }
                                        livery = null;
                                    }
                                    // Tested after the close above, so consecutive [fltsim.0] and
                                    // [fltsim.1] headers close one livery and open the next.
                                    if (l.ToLower().StartsWith("[fltsim"))
                                    {
                                        livery = new Livery(dir);
                                    }
                                    if (l.ToLower().StartsWith("[general]"))
                                    {
                                        needCat = true;
                                    }
                                    // Only the first key starting with category after [General] is
                                    // taken; its value is everything after the first "=".
                                    if (needCat && l.ToLower().StartsWith("category"))
                                    {
                                        needCat = false;
                                        cat = l.Substring(l.IndexOf("=") + 1).Trim();
                                    }
                                    // Non-comment lines of an open section are kept trimmed in
                                    // acdata; keys match by case-insensitive prefix on the trimmed
                                    // line, and quotes are stripped from texture, panel, thumbnail
                                    // and variation values.
                                    if (livery != null && !l.StartsWith("//"))
                                    {
                                        livery.acdata.Add(l.Trim());
                                        if (l.ToLower().Trim().StartsWith("title"))
                                            livery.title = l.Substring(l.IndexOf("=") + 1).Trim();
                                        if (l.ToLower().Trim().StartsWith("texture"))
                                            livery.textureName = l.Substring(l.IndexOf("=") + 1).Replace("\"", "").Trim();
                                        if (l.ToLower().Trim().StartsWith("panel"))
                                            livery.panelName = l.Substring(l.IndexOf("=") + 1).Replace("\"", "").Trim();
                                        if (l.ToLower().Trim().StartsWith("ui_thumbnailfile"))
                                            livery.thumbnailName = l.Substring(l.IndexOf("=") + 1).Replace("\"", "").Trim();
                                        if (l.ToLower().Trim().StartsWith("ui_variation"))
                                            livery.uiVariation = l.Substring(l.IndexOf("=") + 1).Replace("\"", "").Trim();
                                        // Keys beginning with atc_id_ are excluded, so only atc_id
                                        // itself sets atcid.
                                        if (l.ToLower().Trim().StartsWith("atc_id") && !l.ToLower().Trim().StartsWith("atc_id_")) 
                                            livery.atcid = l.Substring(l.IndexOf("=") + 1).Trim();
                                    }
                                }
                            }
                            // The file can end inside a [fltsim] section; that last livery gets
                            // the same texture check here.
                            if (livery != null)
                            {
                                // Security Checks
                                if (livery.textureName != null)
                                {
                                    string texpath = "texture";
                                    if (livery.textureName.Length > 0)
                                        texpath = texpath + "." + livery.textureName;
                                    try
                                    {
                                        texpath = Path.Combine(livery.aircraftdir.FullName, texpath);
                                        if (Directory.Exists(texpath))
                                        {
                                            livery.hasPanel = File.Exists(livery.aircraftdir.FullName + System.IO.Path.DirectorySeparatorChar + "panel" + (livery.panelName != null ? "." + livery.panelName : "") + System.IO.Path.DirectorySeparatorChar + "panel.cfg");
                                            textureDirs.Add(livery);
                                        }
                                    }
                                    catch
                                    {
                                        profile.logIt("Path error with texture <" + texpath + ">");
                                    }
                                }
                                livery = null;
                            }

                            // Logging and filtering non-relevant entries
                            foreach (Livery li in textureDirs)
                            {
                                string result = "  " + li.title;
                                // Only liveries of category airplane or helicopter, in any case,
                                // reach liveryData; others are only logged. Without a category key
                                // cat is null, the comparison throws and the catch below logs the
                                // file, so none of its liveries are added.
                                if (cat.ToLower().Equals("airplane") || cat.ToLower().Equals("helicopter"))
                                {
                                    liveryData.Add(li);
                                    result += " added";
                                }
                                else
                                {
                                    result += " irrelevant";
                                }
                                if (Definitions.logSimo) profile.logIt(result);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any read or parse error skips only this file; scanning goes on with the
                        // next folder.
                        Definitions.Instance.logIt("Error in aircraft configuration: " + file);
                    }
                }
                else // if aircraft.cfg or sim.cfg not in aircraft directory scan recursively
                    ScanDirsRecursive(dir);
            }
        }

        /// <summary>
        /// Builds liveryData from all SimObjects paths of the simulator and sorts it; empty if no
        /// simulator was found.
        /// </summary>
        public void Scan()
        {
            List<string> pathes = new List<string>();
            // Without a detected simulator pathes stays empty, so liveryData ends up as an empty
            // list.
            if (mySim != null) mySim.GetSimObjectsPaths(pathes);
            if (Definitions.logSimo) foreach (string path in pathes) profile.logIt("Path to scan: <" + path + ">");
            liveryData = new List<Livery>();
            foreach (string path in pathes)
                ScanDirsRecursive(new DirectoryInfo(path));
            // Sorted by Livery's own ordering before the tree is built, so tree nodes are created
            // in that order.
            liveryData.Sort();
            if (treeView1 != null)
            {
                // The tree is built with a null filter; only the first top-level node is expanded.
                AddLiveriesToTreeList(null);
                if (treeView1.Nodes.Count > 0) treeView1.Nodes[0].Expand();
            }
        }

        /// <summary>
        /// Shows the scanned liveries that match the filter in the tree view.
        /// </summary>
        public void AddLiveriesToTreeList(string filter)
        {
            // Clears and rebuilds the whole tree on each call, from liveryData as left by Scan.
            // Two levels of grouping: a top node per categoryDir text, under it a node per
            // aircraft folder name, and a leaf "title | uiVariation"; a livery without
            // ui_variation gives a leaf ending in " | ".
            treeView1.Nodes.Clear();
            foreach (Livery l in this.liveryData)
            {
                if (l.ApplyFilter(filter))
                {
                    // search for existing category branch
                    bool added = false;
                    // Linear search of the existing category nodes by exact, case-sensitive text.
                    foreach (TreeNode n1 in treeView1.Nodes)
                    {
                        if (n1.Text.Equals(l.categoryDir))
                        {
                            added = true;
                            // search for existing air craft branch
                            bool added2 = false;
                            foreach (TreeNode n2 in n1.Nodes)
                                if (n2.Text.Equals(l.aircraftdir.Name))
                                {
                                    n2.Nodes.Add(new TreeNode(l.title + " | " + l.uiVariation));
                                    added2 = true;
                                }
                            if (!added2)
                            {
                                TreeNode n2 = new TreeNode(l.aircraftdir.Name);
                                n2.Nodes.Add(new TreeNode(l.title + " | " + l.uiVariation));
                                n1.Nodes.Add(n2);
                            }
                        }
                    }
                    // No category node matched, so a new category node holding one aircraft node
                    // and this leaf is appended.
                    if (!added)
                    {
                        TreeNode n1 = new TreeNode(l.aircraftdir.Name);
                        n1.Nodes.Add(new TreeNode(l.title + " | " + l.uiVariation));
                        TreeNode par = new TreeNode(l.categoryDir);
                        par.Nodes.Add(n1);
                        treeView1.Nodes.Add(par);
                    }
                }
            }
        }

        /// <summary>
        /// Same detection as SceneryFinder.ActivateSim without setting data folders: FSX:SE is
        /// preferred when FSX_SE.cfg exists, otherwise FSX; mySim is set only for an install
        /// directory that exists.
        /// </summary>
        private void ActivateSim()
        {
            string microsoftAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft");
            string simAppDataDir = Path.Combine(microsoftAppData, "FSX-SE");
            string simCfgFile = Path.Combine(simAppDataDir, "FSX_SE.cfg");
            if (File.Exists(simCfgFile))
            {
                // The 32-bit registry view is opened explicitly, so on 64-bit Windows the key is
                // read under WOW6432Node.
                RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey simKey = baseKey.OpenSubKey(@"SOFTWARE\DovetailGames\FSX");
                object PathToFSXDir = null;
                if (simKey != null)
                {
                    PathToFSXDir = simKey.GetValue("install_path");
                    simKey.Close();
                }
                baseKey.Close();

                // If FSX_SE.cfg exists but this lookup fails, FSX is not tried and mySim stays
                // null.
                if (PathToFSXDir != null && Directory.Exists(PathToFSXDir.ToString()))
                {
                    mySim = new Simulator(SIMULATOR.FSX_SE, PathToFSXDir.ToString(), simCfgFile);
                    return;
                }
            }
            else
            {
                simAppDataDir = Path.Combine(microsoftAppData, "FSX");
                simCfgFile = Path.Combine(simAppDataDir, "FSX.cfg");
                if (File.Exists(simCfgFile))
                {
                    RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    RegistryKey simKey = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Microsoft Games\Flight Simulator\10.0");
                    object PathToFSXDir = null;
                    if (simKey != null)
                    {
                        PathToFSXDir = simKey.GetValue("SetupPath");
                        simKey.Close();
                    }
                    baseKey.Close();

                    if (PathToFSXDir != null && Directory.Exists(PathToFSXDir.ToString()))
                        mySim = new Simulator(SIMULATOR.FSX, PathToFSXDir.ToString(), simCfgFile);
                }
            }
        }
    }
}
