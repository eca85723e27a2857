/*
 * Downloads the server's update manifest from UpdaterUrl into a folder, then compares its Files
 * entries with the local manifest's entries to list the files that are new or carry a higher
 * version. CheckForUpdate reads both manifests through XmlFiles, using the children of the first
 * Files element in each. IsInsideFolder checks that a path built from a manifest name stays inside
 * the download folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Xml;

namespace AuToUpdate
{
    /// <summary>
    /// 下载服务器上的升级清单，并与本地清单比较
    /// </summary>
    public class AppUpdater
    {
        /// <summary>
        /// 服务器上升级清单的地址
        /// </summary>
        public string UpdaterUrl { get; set; }

        /// <summary>
        /// 把UpdaterUrl下载到downpath目录，文件名不变
        /// </summary>
        public void DownAutoUpdateFile(string downpath)
        {
            if (!Directory.Exists(downpath))
            {
                Directory.CreateDirectory(downpath);
            }
            string fileName = Path.GetFileName(new Uri(UpdaterUrl).AbsolutePath);
            using (WebClient client = new WebClient())
            {
                // downpath is joined by plain concatenation, so it must already end with a
                // directory separator.
                client.DownloadFile(UpdaterUrl, downpath + fileName);
            }
        }

        /// <summary>
        /// 比较服务器清单和本地清单的Files，返回新增或版本更高的文件数；
        /// updateFileList以0..n-1为键，值为{文件名, 版本}
        /// </summary>
        public int CheckForUpdate(string serverXmlFile, string localXmlFile, out Hashtable updateFileList)
        {
            updateFileList = new Hashtable();
            XmlNodeList newNodeList = new XmlFiles(serverXmlFile).GetNodeList("//Files");
            XmlNodeList oldNodeList = new XmlFiles(localXmlFile).GetNodeList("//Files");
            int k = 0;
            foreach (XmlNode newNode in newNodeList)
            {
                if (newNode.Attributes == null || newNode.Attributes["Name"] == null)
                {
                    continue;
                }
                string name = newNode.Attributes["Name"].Value;
                string newVer = newNode.Attributes["Ver"].Value;
                string oldVer = null;
                foreach (XmlNode oldNode in oldNodeList)
                {
                    // Names compare case-insensitively, and the loop does not stop at a match, so
                    // the last local entry with that name supplies oldVer.
                    if (oldNode.Attributes != null && oldNode.Attributes["Name"] != null && string.Equals(oldNode.Attributes["Name"].Value, name, StringComparison.OrdinalIgnoreCase))
                    {
                        oldVer = oldNode.Attributes["Ver"].Value;
                    }
                }
                // Versions compare field by field as numbers, so server 1.10 against local 1.9
                // counts as newer, which a string comparison would not. A file absent from the
                // local manifest always counts.
                if (oldVer == null || new Version(newVer) > new Version(oldVer))
                {
                    updateFileList.Add(k, new string[] { name, newVer });
                    k++;
                }
            }
            return k;
        }

        /// <summary>
        /// path在basePath目录之内（清单中的文件名不得指向下载目录以外）
        /// </summary>
        public static bool IsInsideFolder(string basePath, string path)
        {
            string baseFull = Path.GetFullPath(basePath);
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                // The trailing separator stops a sibling such as C:\app2\x from passing as inside
                // C:\app.
                baseFull += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(path);
            return full.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }
    }
}
