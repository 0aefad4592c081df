/*
 * Lists the files directly inside one directory as text entries, each giving a file's name, file
 * version and byte size, and packs six files into each entry so that no single string grows long.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using System.Text;

namespace InstallerEvents
{
    public class InstallerDirWalker
    {
        private string _path = string.Empty;
        public InstallerDirWalker(string path)
        {
            _path = path;

        }

        /// <summary>
        /// Entries are cut after every sixth file. With 13 files the result holds three strings:
        /// the first starts with "[total:13 max:6]" and lists 6 files, the second starts with
        /// "[this:2]" and lists 6, and the third starts with "[this:3]" and lists 1. A missing
        /// directory or a caught exception is reported as text in the last entry and is not thrown.
        /// </summary>
        public List<string> Walk()
        {
            StringBuilder sbMain = new StringBuilder(2048);
            List<string> infos = new List<string>();
            try
            {
                if (!string.IsNullOrEmpty(_path) && Directory.Exists(_path))
                {
                    IEnumerable<string> files = Directory.EnumerateFiles(_path, "*.*", SearchOption.TopDirectoryOnly);
                    int filesPerEntry = 6;
                    int count = 0;
                    sbMain.AppendFormat("[total:{0} max:{1}]", files.Count(), filesPerEntry);
                    foreach (string file in files)
                    {
                        FileVersionInfo vi = FileVersionInfo.GetVersionInfo(file);
                        FileInfo fi = new FileInfo(file);
                        sbMain.Append(fi.Name);
                        sbMain.Append("," + vi.FileVersion);
                        sbMain.Append("," + fi.Length);
                        sbMain.Append(";");
                        if (++count >= filesPerEntry)
                        {
                            infos.Add(sbMain.ToString());
                            sbMain.Clear();
                            sbMain.Append("[this:" + (infos.Count + 1) + "]");
                           count = 0;
                        }
                       
                    }
               }
                else
                {
                    sbMain.Append(_path + " not exits.");
                }
             }
            catch (UnauthorizedAccessException ue)
            {
                sbMain.Append("Exception:" + ue.Message);
            }
            catch (Exception ex)
            {
                sbMain.Append("Exception:" + ex.ToString());
            }
            finally
            {
                string s = sbMain.ToString();
                // With exactly 12 files, the loop leaves only the "[this:3]" header in the
                // builder, so this comparison drops that empty chunk; exception text appended
                // after a header is still kept.
                if (!string.IsNullOrWhiteSpace(s) && s != "[this:" + (infos.Count + 1) + "]")
                {
                    infos.Add(s);
                }
                   
            }
            return infos;
        }
    }
}
