using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace BellaRia.ConfigFiles
{
    /**
    * Processing the panel.cfg
    */
    public class PanelCfg
    {
        // the directory where the panel.cfg resides
        public DirectoryInfo panelDir;
        private List<CfgSection> otherSections = new List<CfgSection>();
        public WindowTitlesSection twoDPanels;

        public PanelCfg (FileInfo panelcfg)
        {
            this.panelDir = panelcfg.Directory;
        }

        /** Read panel.cfg data. */
        public StreamReader ReadData(StreamReader panelReader)
        {
            // The reader can be replaced by an alias target below, so the caller must use and
            // close the returned reader, not the one it passed in.
            StreamReader reader = panelReader;
            // read the first line of the file
            string line = reader.ReadLine();
            while (line != null)
            {
                bool readNextLine = true;   // do not move to next line, if line has been revoked
                // a 3d panel section
                if (line != null && line.Trim().StartsWith("[")
                    && !line.ToLower().Contains("Window Titles".ToLower())  // not a 2D window section, but normal section titel
                    && !line.Trim().ToLower().StartsWith("[window"))     // not a 2D Window section, but Windowsection
                {
                    CfgSection section = new CfgSection(line);
                    while ((line = reader.ReadLine()) != null)
                    {
                        // an alias? => panel.cfg located in another folder
                        if (line != null && line.Trim().ToLower().StartsWith("alias"))
                        {
                            string[] linesplit = line.Split('=');
                            if (linesplit.Length > 1)
                            {
                                //determine the first part of the alias
                                DirectoryInfo aliasDir = new DirectoryInfo(Path.Combine(panelDir.Parent.Parent.FullName, linesplit[1]));
                                if (aliasDir.Exists)
                                {
                                    FileInfo cfgFile = new FileInfo(Path.Combine(aliasDir.FullName, "panel.cfg"));
                                    if (cfgFile.Exists)
                                    {
                                        // close file
                                        reader.Close();
                                        // reassing panel directory
                                        panelDir = aliasDir;
                                        // read new file
                                        reader = new StreamReader(cfgFile.FullName, Encoding.Default);
                                        readNextLine = true;
                                        // The partly read section is dropped here; its lines were
                                        // from the file that has just been closed.
                                        break;  // end loop over lines of the section
                                    }
                                }
                            }
                        }

                        // try to save line in a section
                        if (!section.AddLine(line))
                        {
                            // end of section detected
                            otherSections.Add(section);
                            // The line that ended the section is the next header, so it must be
                            // examined again instead of being skipped.
                            readNextLine = false;
                            break;
                        }
                    }
                    if (line == null)
                    {
                        // EOF also end of section
                        otherSections.Add(section);
                    }
                }
                // 2D panels found (no longer in use?)
                if (line != null && line.ToLower().Contains("Window Titles".ToLower()))
                {
                    twoDPanels = new WindowTitlesSection(line);
                    while ((line = reader.ReadLine()) != null)
                    {
                        // save 2D panel data
                        if (!twoDPanels.AddLine(line))
                        {
                            readNextLine = false;
                            break;
                        }
                    }
                }
                //2D panel Section
                if (line != null && line.Trim().ToLower().StartsWith("[window"))
                {
                    //get the windowNumber
                    int sectionNum = int.Parse(line.Trim().Substring(7, 2));
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Window sections are matched by number against entries listed under
                        // [Window Titles], so that section must come first; an unlisted number
                        // ends the section.
                        if (!twoDPanels.AddLineToSection(sectionNum, line))
                        {
                            readNextLine = false;
                            break;
                        }
                    }
                }
                // Only reads ahead when no loop left a pending header in line.
                if (readNextLine)
                {
                    line = reader.ReadLine();
                }
            }
            return reader;
        }

        /** Write panel Cfg. */
        public void WriteData(StreamWriter writer)
        {
            writer.WriteLine("// Panel configuration written by BellaRia");
            writer.WriteLine("// original file has been renamed to <panel.cfg_orig>");
            writer.WriteLine();
            // Window Titles and all window sections are written before the other sections,
            // whatever their order in the source file; a panel without them has 3D sections only.
            if (twoDPanels != null)
            {
                twoDPanels.WriteData(writer);
            }
            foreach (CfgSection section in otherSections)
            {
                section.WriteData(writer);
            }
        }

        /** Get highest Number of 2D Windows. */
        private int GetMaxWindowNum()
        {
            int iMax = 0;
            foreach (WindowSection win in twoDPanels.windows)
            {
                if (win.windowNum > iMax)
                {
                    iMax = win.windowNum;
                }
            }
            return iMax;
        }

        /** Determine whether gauge is installed */
        private bool IsGaugeInstalled()
        {
            foreach (WindowSection win in twoDPanels.windows)
            {
                // The gauge window is recognized by its title alone.
                if (win.name.Equals("Melbetra TaxiGuide"))
                {
                    return true;
                }
            }
            return false;
        }

        public void AddGauges()
        {
            //don't overwrite an existing gauge
            if (IsGaugeInstalled())
            {
                return;
            }

            // The new window takes the next free number, e.g. with Window00 to Window04 present it
            // becomes Window05.
            WindowSection section = new WindowSection(new String[] { "Window" + Definitions.make2Digits(GetMaxWindowNum() + 1), "Melbetra TaxiGuide" });
            section.AddLine("size_mm=230,255");
            section.AddLine("position=6");
            section.AddLine("VISIBLE=1");
            section.AddLine("Background_color=0,0,0");
            section.AddLine("ident=Melbetra TaxiGuide");
            section.AddLine("window_size= 0.14, 0.25");
            section.AddLine("type=special");
            section.AddLine("");
            // The empty line stays in the body; WindowSection.WriteData adds its own blank line
            // before the first gauge line.
            section.AddLine("gauge00=LLTX_TaxiGuide32!LLTX_TaxiGuide,0,0");

            twoDPanels.windows.Add(section);
        }

        public void RemoveGauges()
        {
            // leave if no gauge installes
            if (!IsGaugeInstalled())
            {
                return;
            }

            WindowSection toRemove = null;
            bool found = false;
            // Every window from the removed one onward is decremented, so later windows close the
            // gap: Window03 removed makes Window04 into Window03.
            foreach (WindowSection win in twoDPanels.windows)
            {
                if (win.name.Equals("Melbetra TaxiGuide"))
                {
                    found = true;
                    toRemove = win;
                }
                if (found)
                {
                    // The removed window itself is decremented too, which has no effect once it
                    // leaves the list.
                    win.windowNum--;
                }
            }
            if (toRemove != null)
            {
                twoDPanels.windows.Remove(toRemove);
            }

        }

        /**
         * Move window further down in windows list
         */
        public bool MoveWindowDown(int windowNum)
        {
            // List position and window number are swapped together so both orders stay consistent
            // when written out.
            for (int i = 0; i < twoDPanels.windows.Count; i++)
            {
                // window found?
                WindowSection win = twoDPanels.windows[i];
                if (win.windowNum == windowNum)
                {
                    // is there a window after the target positition?
                    if (i < twoDPanels.windows.Count - 1)
                    {
                        // exchange window numbers
                        win.windowNum = twoDPanels.windows[i + 1].windowNum;
                        twoDPanels.windows[i + 1].windowNum = windowNum;
                        // exchange positions in list
                        WindowSection temp = twoDPanels.windows[i];
                        twoDPanels.windows[i] = twoDPanels.windows[i + 1];
                        twoDPanels.windows[i + 1] = temp;
                        return true;
                    }
                    else
                    {
                        // cannot move further
                        return false;
                    }
                }
            }
            // window not found
            return false;
        }

        /**
         * Move window further up in windows list
         */
        public bool MoveWindowUp(int windowNum)
        {
            for (int i = 0; i < twoDPanels.windows.Count; i++)
            {
                // window found?
                WindowSection win = twoDPanels.windows[i];
                if (win.windowNum == windowNum)
                {
                    // is there a window before the target positition?
                    if (i > 0)
                    {
                        // exchange window numbers
                        win.windowNum = twoDPanels.windows[i - 1].windowNum;
                        twoDPanels.windows[i - 1].windowNum = windowNum;
                        // exchange positions in list
                        WindowSection temp = twoDPanels.windows[i];
                        twoDPanels.windows[i] = twoDPanels.windows[i - 1];
                        twoDPanels.windows[i - 1] = temp;
                        return true;
                    }
                    else
                    {
                        // cannot move further
                        return false;
                    }
                }
            }
            // window not found
            return false;
        }

        public static void CopyStream(Stream input, Stream output)
        {
            byte[] buffer = new byte[8 * 1024];
            int len;
            // Copies in 8 KB chunks until Read returns 0, so streams of any length work.
            while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, len);
            }
        }
    }

    public class WindowSection : CfgSection
    {
        public int windowNum;
        public string name;

        public WindowSection(string[] winCfg)
                : base(null)
        {
            // Key is "WindowNN"; the two characters after "Window" give the number, so "Window07"
            // yields 7.
            this.windowNum = int.Parse(winCfg[0].Trim().Substring(6, 2));
            this.name = winCfg[1];
        }

        public String WindowTitle
        {
            // Always writes a two-digit number, matching the format parsed by ReadData.
            get
            {return "[Window" + Definitions.make2Digits(windowNum) + "]"; }
        }

        public void WriteData(StreamWriter writer)
        {
            writer.WriteLine(WindowTitle);

            // write the body: copy paste all lines, insert empty line before the first gauge
            // for beauty reasons
            bool emptyLineAdded = false;
            foreach (String line in body)
            {
                // Only the first line containing "gauge" (case-insensitive) gets a preceding blank
                // line.
                if (!emptyLineAdded && line.ToLower().Contains("gauge"))
                {
                    emptyLineAdded = true;
                    writer.WriteLine();
                }

                writer.WriteLine(line);
            }

            writer.WriteLine();
        }
    }

    public class WindowTitlesSection : CfgSection
    {
        public List<WindowSection> windows = new List<WindowSection>();

        /**
        * @param line {@link String} line to resolve
        */
        public WindowTitlesSection(String line)
            : base(null)
        {
            title = "[Window Titles]";
        }

        public new bool AddLine(String line)
        {
            // detect transition to new section
            if (line == null
                    || (line.Trim().StartsWith("//") == false && line.Contains("[")))
            {
                return false;
            }

            // add line to body
            if (line.Trim().Length > 0
                    && line.Trim().StartsWith("//") == false)
            {
                String[] linesplit = line.Split('=');
                // "WindowNN=Title" lines become WindowSection entries; other non-empty,
                // non-comment lines are discarded, and only blank and comment lines are kept in
                // the body.
                if (linesplit.Length > 1 && linesplit[0].ToLower().Trim().StartsWith("window"))
                {
                    WindowSection win = new WindowSection(linesplit);
                    windows.Add(win);
                }
            }
            else
            {
                body.Add(line);
            }
            return true;
        }

        public bool AddLineToSection(int sectionNum, String line)
        {
            foreach (WindowSection section in windows)
            {
                if (section.windowNum == sectionNum)
                {
                    return section.AddLine(line);
                }
            }
            return false;
        }

        public void WriteData(StreamWriter writer)
        {
            writer.WriteLine(title);
            // Titles are regenerated from the windows list, so renumbering by add, remove or move
            // is reflected here.
            foreach (WindowSection win in windows)
            {
                writer.WriteLine("Window" + Definitions.make2Digits(win.windowNum) + "=" + win.name);
            }
            foreach (String line in body)
            {
                writer.WriteLine(line);
            }
            foreach (WindowSection win in windows)
            {
                win.WriteData(writer);
            }
        }
    }
}
