/*
 * Builds one layered scenery library for an installed FSX or FSX:SE by merging three sources: the
 * scenery.cfg sections, the packages and discovery paths of the two add-ons.cfg files, and the
 * scenery components declared in each package's add-on.xml. The constructor locates the simulator
 * and its data folders once. ReadSceneryCfgs then refills the public lists sections and
 * configfiles from scratch on every call, reading each file in the encoding GetEncoding detects.
 * After merging, sections is ordered with the highest layer first. A failure anywhere except
 * inside one add-on.xml ends the read with an IOException naming the file being read.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Ude;


namespace BellaRia
{
    /// <summary>
    /// Accumulator for scenery content of MSF simulators
    /// FS2004: scenery.cfg
    /// FSX, FSX:SE: add-ons.cfg, scenery.cfg
    /// Microsoft Flight Add-on-Maneger with add-on.xml
    /// </summary>
    public class SceneryFinder
    {
        /// <summary>
        /// Folders holding the configuration files, set by ActivateSim: ProgramDataFolder lies
        /// under the all-users application data and holds scenery.cfg and one add-ons.cfg;
        /// AppDataRoamingFolder lies under the current user's roaming profile and holds the other
        /// add-ons.cfg.
        /// </summary>
        private string ProgramDataFolder;
        private string AppDataRoamingFolder;
        /// <summary>
        /// Null when no existing install directory was found in the registry; the data folders
        /// above can still be set in that case.
        /// </summary>
        private Simulator mySim;
        /// <summary>
        /// Filled by ReadSceneryCfgs from scenery.cfg sections and add-on.xml scenery components,
        /// ordered by layer descending.
        /// </summary>
        public List<SceneryElement> sections = new List<SceneryElement>();
        /// <summary>
        /// After a read, the per-user add-ons.cfg is at position 0 and the all-users add-ons.cfg at
        /// position 1; scenery.cfg itself is not kept here.
        /// </summary>
        public List<AddOnConfig> configfiles = new List<AddOnConfig>();
        /// <summary>
        /// Highest layer seen so far, -1 before any read; add-on.xml components without a layer are
        /// numbered upward from it.
        /// </summary>
        public int maxLayer = -1;

        /// <summary>
        /// Detection happens only here; ReadSceneryCfgs reuses the folders found by it.
        /// </summary>
        public SceneryFinder()
        {
            ActivateSim();
        }

        /// <summary>
        /// Null when ActivateSim found no installed simulator.
        /// </summary>
        public string PathToSimulator { get { return mySim != null ? mySim.SimDirectory : null; } }

        /// <summary>
        /// read all entries for scenery.cfg configuration file
        /// from add-ons.cfg 
        /// and Microsoft.Flight.Simulator.Add-on.Manager add-on.xml configuration files.
        /// RELATIVE paths in add-ons.cfg means relative to ContentRoot, add-ons in directory
        /// Specify absolute pats if working with other directory structure!
        /// </summary>
        public void ReadSceneryCfgs()
        {
            // Tracks the file currently being read, so the final catch can name it in its message.
            string filename = "";
            try
            {
                // Reset first so a repeated call does not append to the previous result; on
                // failure the lists keep whatever was read before the exception.
                sections.Clear();
                configfiles.Clear();
                maxLayer = -1;

                // scenery.cfg is opened without an existence check; if it is missing the exception
                // skips all add-on files too and goes to the caller.
                filename = Path.Combine(ProgramDataFolder, "scenery.cfg");
                // The detected encoding is only a default: the reader below is created with byte
                // order mark detection on, so a BOM in the file takes precedence.
                AddOnConfig config = new AddOnConfig(filename, GetEncoding(filename));
                using (StreamReader reader = new StreamReader(config.filename, config.fileEncoding, true))
                {
                    string line;
                    // Read-ahead loop: line always holds the next unprocessed line. A section
                    // reader that stops on the following header leaves that header in line and
                    // clears readNode, so the outer loop handles it without reading past it.
                    line = reader.ReadLine(); // initial call
                    while (line != null)
                    {
                        bool readNode = true;

                        if (line != null && line.Trim().StartsWith("["))
                        {
                            // The header line itself, e.g. "[Area.005]", becomes the element's
                            // Package; each following line goes to AddLine until it reports the
                            // next header.
                            SceneryElement element = new SceneryElement(PARENT.SCENERYCFG, line);
                            while ((line = reader.ReadLine()) != null)
                            {
                                if (!element.AddLine(line))
                                {
                                    // A section without a Title key is listed by its Local path
                                    // instead.
                                    if (element.Title == null)
                                        element.Title = element.Local;
                                    sections.Add(element);
                                    readNode = false;
                                    break;
                                }
                            }
                            // The file ended inside this section, so AddLine never returned false
                            // for it and the last element is stored here.
                            if (line == null)
                            {
                                if (element.Title == null)
                                    element.Title = element.Local;
                                sections.Add(element);
                            }

                        }

                        if (readNode) line = reader.ReadLine();
                    }
                }

                // Layers
                foreach (SceneryElement s in sections)
                    if (s.Layer > maxLayer) maxLayer = s.Layer;

                // load add-ons.cfg scenery entries
                filename = Path.Combine(AppDataRoamingFolder, "add-ons.cfg");
                // Per-user add-ons.cfg. Even when the file is missing, an empty config is added to
                // configfiles, so the positions there stay fixed.
                config = new AddOnConfig(filename, GetEncoding(filename));
                List<string> packages = new List<string>();
                if (File.Exists(filename))
                {
                    using (StreamReader reader = new StreamReader(config.filename, config.fileEncoding, true))
                    {
                        string line;
                        line = reader.ReadLine(); // initial call
                        while (line != null)
                        {
                            bool readNode = true;
                            // In this file every header, whatever its name, starts a package read.
                            if (line != null && line.Trim().StartsWith("["))
                            {
                                AddonPackage package = new AddonPackage("");

                                while ((line = reader.ReadLine()) != null)
                                {
                                    if (!package.AddLine(line))
                                    {
                                        // The package name is the last folder of its Path, e.g.
                                        // "D:\Addons\Ria" gives "Ria".
                                        DirectoryInfo di = new DirectoryInfo(package.Path);
                                        package.name = di.Name;
                                        packages.Add(package.Path.ToUpper());

                                        config.packages.Add(package);
                                        readNode = false;
                                        break;
                                    }
                                }
                                if (line == null)
                                {
                                    DirectoryInfo di = new DirectoryInfo(package.Path);
                                    package.name = di.Name;
                                    packages.Add(package.Path.ToUpper());
                                    config.packages.Add(package);
                                }
                            }
                            if (readNode) line = reader.ReadLine();
                        }
                    }
                }
                // Sonderlösung für doppelte Einträge mit "CanadianROVer"
                List<string> checker = new List<string>();
                // Packages whose Path equals an earlier one, compared case-sensitively, are
                // collected first and removed after the loop, because a list cannot change while
                // it is enumerated; the first occurrence stays.
                List<AddonPackage> dels = new List<AddonPackage>();
                foreach (AddonPackage ap in config.packages)
                {
                    if (checker.Contains(ap.Path)) dels.Add(ap);
                    else checker.Add(ap.Path);
                }
                // remove duplicates
                foreach (AddonPackage ap in dels) config.packages.Remove(ap);
                dels.Clear();

                // checker is not cleared, so further below a package in the all-users file is also
                // dropped when its Path already appeared in the per-user file.
                configfiles.Add(config);


                // load add-ons.cfg scenery entries
                filename = Path.Combine(ProgramDataFolder, "add-ons.cfg");
                // All-users add-ons.cfg: here only [Package...] and [DiscoveryPath...] headers
                // start a section, matched without case; lines of any other section are skipped
                // line by line by the outer loop.
                config = new AddOnConfig(filename, GetEncoding(filename));
                if (File.Exists(filename))
                {
                    using (StreamReader reader = new StreamReader(config.filename, config.fileEncoding, true))
                    {
                        string line;
                        line = reader.ReadLine(); // initial call
                        while (line != null)
                        {
                            bool readNode = true;
                            if (line != null && line.Trim().ToLower().StartsWith("[Package".ToLower()))
                            {
                                AddonPackage package = new AddonPackage("");

                                while ((line = reader.ReadLine()) != null)
                                {
                                    if (!package.AddLine(line))
                                    {
                                        // With a Title the package is named by it, otherwise by
                                        // the last folder of its Path.
                                        if (package.Title == null)
                                        {
                                            DirectoryInfo di = new DirectoryInfo(package.Path);
                                            package.name = di.Name;
                                            packages.Add(package.Path.ToUpper());
                                        }
                                        else
                                        {
                                            package.name = package.Title;
                                        }

                                        config.packages.Add(package);
                                        readNode = false;
                                        break;
                                    }
                                }
                                if (line == null)
                                {
                                    if (package.Title == null)
                                    {
                                        DirectoryInfo di = new DirectoryInfo(package.Path);
                                        package.name = di.Name;
                                    }
                                    else
                                    {
                                        package.name = package.Title;
                                    }
                                    packages.Add(package.Path.ToUpper());
                                    config.packages.Add(package);
                                }
                            }
                            // Tested on the same line after the package block, so a DiscoveryPath
                            // header on which a package read stopped is handled in this pass.
                            if (line != null && line.Trim().ToLower().StartsWith("[DiscoveryPath".ToLower()))
                            {
                                DiscoveryPath discoveryPath = new DiscoveryPath();
                                while ((line = reader.ReadLine()) != null)
                                {
                                    if (!discoveryPath.AddLine(line))
                                    {
                                        config.discoveryPaths.Add(discoveryPath);
                                        readNode = false;
                                        break;
                                    }
                                }
                                if (line == null)
                                {
                                    config.discoveryPaths.Add(discoveryPath);
                                }
                            }                            
                            if (readNode) line = reader.ReadLine();
                        }
                    }
                }
                // Sonderlösung für doppelte Einträge mit "CanadianROVer"
                foreach (AddonPackage ap in config.packages)
                {
                    if (checker.Contains(ap.Path)) dels.Add(ap);
                    else checker.Add(ap.Path);
                }
                // remove duplicates
                foreach (AddonPackage ap in dels) config.packages.Remove(ap);

                configfiles.Add(config);

                // Scan for add-on.xml in included packages
                int configindex = 0;
                // configindex counts the add-ons.cfg files, 0 for the per-user one and 1 for the
                // all-users one, and is stored on each of their components.
                foreach (AddOnConfig c in configfiles)
                {
                    foreach (AddonPackage package in c.packages)
                    {
                        filename = Path.Combine(package.Path, "add-on.xml");
                        // Each package is scanned for add-on.xml; a bad or unreadable file is
                        // logged and skipped, possibly after some of its components were already
                        // added.
                        if (File.Exists(filename))
                        {
                            try
                            {
                                // <?xml version="1.0" encoding="utf-8"?>
                                XmlSerializer xmlSerializer = new XmlSerializer(typeof(AddOnXml));

                                // The plain StreamReader decodes as UTF-8 unless a byte order mark
                                // says otherwise, so the encoding named in the XML declaration is
                                // not consulted.
                                using (StreamReader xmlReader = new System.IO.StreamReader(filename))
                                {
                                    package.addonXml = (AddOnXml)xmlSerializer.Deserialize(xmlReader);
                                    package.addonXml.package = package;
                                    package.addonXml.path = filename;

                                    // A file without components deserializes to a null list; an
                                    // empty list lets the loop below run without a check.
                                    if (package.addonXml.components == null) package.addonXml.components = new List<AddonComponent>();
                                    // Indexes start at 1 within each package and count every
                                    // component, not only scenery ones, so a package's scenery
                                    // components can have gaps such as 1 and 3.
                                    int compIndex = 1;
                                    foreach (AddonComponent ac in package.addonXml.components)
                                    {
                                        ac.package = package; // trigger link path
                                        ac.index = compIndex++;
                                        ac.configIndex = configindex;
                                        ac.active = true;
                                        // Only components of category scenery, in any case, become
                                        // SceneryElements; every component is still linked,
                                        // indexed and activated above.
                                        if (ac.Category.ToLower().Equals("scenery"))
                                        {

                                            SceneryElement element = new SceneryElement(PARENT.ADDONXML, package.addonXml.addonName);
                                            if (ac.Name != null) element.Title = ac.Name; else element.Title = ac.Path;
                                            element.packageRef = package;
                                            element.componentRef = ac;
                                            ac.eleRef = element; // when eleRef != null Trafficer not scanning aircraft use Local scenery path
                                            element.Local = ac.Path;
                                            // A component without a Layer is placed above
                                            // everything so far: with maxLayer 120 the first such
                                            // component gets 121 and the next 122. A non-numeric
                                            // Layer makes int.Parse throw, and the catch below
                                            // skips the rest of that file.
                                            if (ac.Layer == null)
                                            {
                                                element.Layer = maxLayer + 1;
                                                maxLayer++;
                                            }
                                            else { element.Layer = int.Parse(ac.Layer); }
                                            element.Active = true;
                                            // Active is forced on, while Required is taken from
                                            // the package.
                                            element.Required = package.Required;
                                            sections.Add(element);
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Definitions.Instance.logIt("Skipped " + filename + ": " + e.Message);
                            }
                        }
                    }
                    configindex++;
                }
                // CompareTo orders by Layer ascending; at equal layers add-on.xml entries sort by
                // package index and then component index, and an add-on.xml entry sorts before a
                // scenery.cfg one. List.Sort is not stable, so scenery.cfg entries sharing a layer
                // keep no guaranteed order.
                sections.Sort(); // sorting by layer impl in SceneryElement
                // Reversing puts the highest layer first; at equal layers scenery.cfg entries now
                // precede add-on.xml entries.
                sections.Reverse(); // sorting descending
            }
            catch (Exception e)
            {
                // the caller must not take a partly read library for the whole one
                throw new IOException("Reading " + filename + " failed: " + e.Message, e);
            }
        }


        /// <summary>
        /// Detect text encoding of a configuration file
        /// </summary>
        public Encoding GetEncoding(string filename)
        {
            // A missing file gets the system default encoding; the reads above also test for
            // existence before opening.
            if (!File.Exists(filename)) return Encoding.Default;
            using (var file = File.OpenRead(filename))
            {
                var cdet = new CharsetDetector();
                // Ude reads the stream to guess a charset; Charset stays null when it cannot
                // decide.
                cdet.Feed(file);
                cdet.DataEnd();
                if (cdet.Charset != null)
                {
                    switch (cdet.Charset)
                    {
                        // Plain ASCII is read as UTF-8, which decodes ASCII bytes the same way.
                        case "ASCII":
                            return Encoding.UTF8;
                        case "UTF-8":
                            return Encoding.UTF8;
                        case "UTF-16LE":
                            return Encoding.Unicode;
                        case "UTF-16BE":
                            return Encoding.BigEndianUnicode;
                        // Both UTF-32 byte orders map to Encoding.UTF32; a byte order mark in the
                        // file is still honored by the readers.
                        case "UTF-32LE":
                        case "UTF-32BE":
                            return Encoding.UTF32;

                    }
                }
                // Any other detected charset, and an undecided one, falls back to
                // Encoding.Default.
                return Encoding.Default;
            }
        }
        /// <summary>
        /// Prefers FSX:SE, recognized by FSX_SE.cfg in the roaming Microsoft\FSX-SE folder, and
        /// otherwise turns to FSX. It sets the data folders for the chosen variant and creates
        /// mySim only when the registry names an install directory that exists.
        /// </summary>
        private void ActivateSim()
        {
            string microsoftAppData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft");
            string simAppDataDir = Path.Combine(microsoftAppData, "FSX-SE");
            string simCfgFile = Path.Combine(simAppDataDir, "FSX_SE.cfg");
            if (File.Exists(simCfgFile))
            {
                AppDataRoamingFolder = simAppDataDir;
                ProgramDataFolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Microsoft"), "FSX-SE");

                // The 32-bit registry view is opened explicitly, so on 64-bit Windows the key is
                // read under WOW6432Node whatever the process bitness.
                RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                RegistryKey simKey = baseKey.OpenSubKey(@"SOFTWARE\DovetailGames\FSX");
                object PathToFSXDir = null;
                if (simKey != null)
                {
                    PathToFSXDir = simKey.GetValue("install_path");
                    simKey.Close();
                }
                baseKey.Close();

                // If FSX_SE.cfg exists but this lookup fails, the method ends without trying FSX
                // and mySim stays null.
                if (PathToFSXDir != null && Directory.Exists(PathToFSXDir.ToString()))
                {
                    mySim = new Simulator(SIMULATOR.FSX_SE, PathToFSXDir.ToString(), simCfgFile);
                    return;
                }
            }
            else
            {
                simAppDataDir = Path.Combine(microsoftAppData, "FSX");
                // The FSX folders are set even when FSX.cfg is missing, so ProgramDataFolder is
                // never left null and ReadSceneryCfgs can still build its paths.
                AppDataRoamingFolder = simAppDataDir;
                ProgramDataFolder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Microsoft"), "FSX");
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
