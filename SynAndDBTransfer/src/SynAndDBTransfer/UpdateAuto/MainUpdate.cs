/*
 * Updates the program's files from a web server. fromLoad reads the server address from the local
 * UpdateAuto.xml, and AppUpdater downloads the server's UpdateAuto.xml into a temp folder and
 * compares it with the local one. The changed files are then fetched into that folder by
 * DownUpdateFile, and CopyFile copies the folder over the current directory. If the local
 * UpdateAuto.xml cannot be loaded, the server address comes from UpdateList.xml and only
 * AuToUpdate.exe is fetched. updateUrl, tempUpdatePath and AutoUpdateFiles carry state between
 * these steps, so they must be set before DownUpdateFile runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;


using System.Windows.Forms;
using System.IO;
using System.Net;
using System.Collections;
using System.Security.Cryptography;
using AuToUpdate;
using SynAndDBTransfer.Common;

namespace SynAndDBTransfer.UpdateAuto
{
    public class MainUpdate
    {
       
        string updateUrl = string.Empty;
        string tempUpdatePath = string.Empty;
        XmlFiles updaterXmlFiles = null;
        /// <summary>
        /// Holds the count returned by CheckForUpdate; a value above zero means files need
        /// updating.
        /// </summary>
        int availableUpdate = 0;

        bool isRun = false;
        string mainAppExe = "";
        /// <summary>
        /// Holds the relative names to fetch, filled before each DownUpdateFile call.
        /// </summary>
        List<string> AutoUpdateFiles = new List<string>();
        CommonMethods commonMethod = new CommonMethods();

        public void fromLoad()
        {
            string updaterXmlPath = Application.StartupPath + "\\UpdateAuto.xml";
            string serverXmlPath = string.Empty;
           
            AppUpdater appu = new AppUpdater();


            try
            {
                // A missing or unreadable local UpdateAuto.xml makes this throw, which selects the
                // fallback path below.
                updaterXmlFiles = new XmlFiles(updaterXmlPath);
            }
            catch
            {
                try
                {
                    tempUpdatePath = Environment.GetEnvironmentVariable("Temp") + "\\_GalriVia_y_x_m_\\";
                    updaterXmlFiles = new XmlFiles(Application.StartupPath + "\\UpdateList.xml");
                    updateUrl = updaterXmlFiles.GetNodeValue("//Url");
                    appu.UpdaterUrl = "http://" + updateUrl + "/UpdateAuto.xml";
                    appu.DownAutoUpdateFile(tempUpdatePath);
                    AutoUpdateFiles.Add("AuToUpdate.exe");
                    DownUpdateFile();
                    // Files are copied into the current directory, which may differ from
                    // Application.StartupPath.
                    CopyFile(tempUpdatePath, Directory.GetCurrentDirectory());
                }
                catch (Exception ex)
                {

                }
                // The fallback always returns here without comparing versions, and its errors are
                // swallowed.
                return;
            }
            updateUrl = updaterXmlFiles.GetNodeValue("//Url");
            appu.UpdaterUrl = "http://" + updateUrl + "/UpdateAuto.xml";
            try
            {
                // The temp folder name includes the applicationId attribute. A missing node
                // throws, and the update stops without a message.
                tempUpdatePath = Environment.GetEnvironmentVariable("Temp") + "\\_" + updaterXmlFiles.FindNode("//Application").Attributes["applicationId"].Value + "_y_x_m_\\";
                appu.DownAutoUpdateFile(tempUpdatePath);
            }
            catch
            {
                return;
            }
            Hashtable updateFile = new Hashtable();
            serverXmlPath = tempUpdatePath + "UpdateAuto.xml";
            if (!File.Exists(serverXmlPath))
                return;
            availableUpdate = appu.CheckForUpdate(serverXmlPath, updaterXmlPath, out updateFile);

            if (availableUpdate > 0)
            {
                // Entries are read by integer keys 0 to Count−1, and element 0 of each array is
                // the file's relative name.
                for (int i = 0; i < updateFile.Count; i++)
                {
                    string[] fileName = (string[])updateFile[i];
                    AutoUpdateFiles.Add(fileName[0]);
                }
                try
                {
                    DownUpdateFile();
                    // Running AuToUpdate processes are ended before copying, so that their files
                    // can be overwritten.
                    Process[] ps = Process.GetProcesses();
                    foreach (Process p in ps)
                    {
                        if (p.ProcessName == "AuToUpdate")
                        {
                            p.Kill();
                        }
                    }
                    CopyFile(tempUpdatePath, Directory.GetCurrentDirectory());
                    // The temp folder is removed only after a successful copy; on failure it
                    // remains and the error goes to Autolog.txt.
                    Directory.Delete(tempUpdatePath, true);
                }
                catch (Exception ex)
                {
                    commonMethod.AutoLogMessageToFile("AuToUpdate:" + ex.Message);
                }
            }
        }

        #region 下载文件
        /// <summary>
        /// 下载文件
        /// </summary>
        private void DownUpdateFile()
        {
            for (int i = 0; i < AutoUpdateFiles.Count; i++)
            {
                //获取文件名称
                string fileStrName = AutoUpdateFiles[i];
                // A name from the server list must stay inside the temp update folder.
                if (!AppUpdater.IsInsideFolder(tempUpdatePath, tempUpdatePath + fileStrName))
                {
                    commonMethod.AutoLogMessageToFile("更新文件路径无效：" + fileStrName);
                    continue;
                }
                //获得欲下载文件的完整URL及文件名
                string url = "http://" + updateUrl + "/" + AutoUpdateFiles[i];
                // GetResponse runs outside the try below, so a request failure leaves this method
                // and reaches fromLoad.
                long length = 0;//初始长度
                //创建一个HTTP请求
                WebRequest req = WebRequest.Create(url);
                //获取HTTP响应
                WebResponse res = req.GetResponse();
                //获取HTTP响应中的数据长度，也就是文件的长度
                length = res.ContentLength;
                try
                {
                    Stream resStream = res.GetResponseStream();
                    byte[] nbytes = new byte[length];
                    int nLengthWrote = nbytes.Length;
                    int nLengthReaded = 0;
                    // length never changes, so the loop ends only through the break. Example: for
                    // 10000 bytes, reads of 4096, 4096 and 1808 fill the buffer, and the next
                    // Read, asked for 0 bytes, returns 0.
                    while (length > 0)
                    {
                        // Lets the window keep processing messages during the download.
                        Application.DoEvents();
                        int nReadSize = resStream.Read(nbytes, nLengthReaded, nLengthWrote);
                        if (nReadSize == 0)
                        {
                            break;
                        }
                        nLengthReaded = nLengthReaded + nReadSize;
                        nLengthWrote = nLengthWrote - nReadSize;
                    }
                    
                    
                    string path = tempUpdatePath + fileStrName;
                    // Creates any missing parent folders for names with subfolders.
                    CreateDirtory(path);
                    FileStream outStream = new FileStream(path, FileMode.Create, FileAccess.Write);
                    outStream.Write(nbytes, 0, nbytes.Length);
                    resStream.Close();
                    outStream.Close();
                }
                catch (WebException ex)
                {
                    // Only a WebException is shown here; any other exception leaves the method.
                    MessageBox.Show("更新文件下载失败！" + ex.Message, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    res.Close();
                }
            }

        } 
        #endregion

        #region 驳贝文件

        /// <summary>
        /// 覆盖文件夹中的文件
        /// </summary>
        /// <param name="sourcePath">缓冲文件目录</param>
        /// <param name="objPath">存储的文件夹</param>
        public void CopyFile(string sourcePath, string objPath)
        {
            string[] sourFilePath;

            if (!Directory.Exists(objPath))
            {
                Directory.CreateDirectory(objPath);
            }
            // Files are copied with overwrite first, then each subfolder is copied recursively
            // into the matching target folder.
            sourFilePath = Directory.GetFiles(sourcePath);
            for (int i = 0; i < sourFilePath.Length; i++)
            {
                // The file or folder name is taken as the last segment after '\'.
                string[] fileFullPath = sourFilePath[i].Split('\\');
                System.IO.File.Copy(sourFilePath[i], objPath + '\\' + fileFullPath[fileFullPath.Length - 1], true);
            }

            string[] CirclePath = Directory.GetDirectories(sourcePath);// 子文件夹目录
            for (int i = 0; i < CirclePath.Length; i++)
            {
                string[] fileFullPath = CirclePath[i].Split('\\');// 缓冲文件下的子文件夹
                CopyFile(CirclePath[i], objPath + '\\' + fileFullPath[fileFullPath.Length - 1]);
            }
        }

        private void CreateDirtory(string path)
        {
            // Creates every folder prefix except the last segment. For C:\T\a\b.dll it checks C:\,
            // C:\T\ and C:\T\a\ in turn.
            if (!File.Exists(path))
            {
                string[] pathArray = path.Split('\\');
                string folderPath = string.Empty;
                for (int i = 0; i < pathArray.Length - 1; i++)
                {
                    folderPath = folderPath + pathArray[i].Trim() + "\\";
                    if (!Directory.Exists(folderPath))
                        Directory.CreateDirectory(folderPath);
                }
            }
        }
        #endregion

    }
}
