/*
 * Runs one update pass for a locally installed program. After a delay it loads the local
 * UpdateList.xml, has AppUpdater fetch the server's list into a per-application temp folder, and
 * compares the two. When CheckForUpdate returns a positive count, each listed relative path is
 * downloaded into the temp folder, the entry-point and SynAndDBTransfer processes are killed, and
 * the temp tree is copied over the current directory and then deleted. fromLoad sets
 * updaterXmlFiles, updateUrl and tempUpdatePath, and DownUpdateFile reads them, so it must run
 * after them. Once the lists are compared, SynAndDBTransfer.exe is started on every outcome.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using AuToUpdate;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.Xml;
using System.IO;

namespace AuToUpdate
{
    public class MainUpdate
    {
        //升级补丁Url地址
        string updateUrl = string.Empty;
        //临时文件升级路径
        string tempUpdatePath = string.Empty;
        /// <summary>
        /// Holds the parsed local UpdateList.xml; DownUpdateFile reads EntryPoint from it, so
        /// fromLoad must have loaded it first.
        /// </summary>
        XmlFiles updaterXmlFiles = null;
        //判断是否存在更新 为0则无更新，大于0则存在新的
        int availableUpdate = 0;
        /// <summary>
        /// Set to true in DownUpdateFile when a running entry-point process is killed.
        /// </summary>
        bool isRun = false;
        /// <summary>
        /// Compared case-insensitively with each process name plus ".exe".
        /// </summary>
        string mainAppExe = "";//系统执行主程序
        //对比传入的List
        List<string> AutoUpdateFiles = new List<string>();

        public MainUpdate()
	    {
	    }
        public void fromLoad()
        {
            // Blocks the calling thread for 8 seconds before any file or network access.
            Thread.Sleep(8000);
            string filePath = Application.StartupPath + "\\UpdateList.xml";
            string serverXmlPath = string.Empty;
            try
            {
                updaterXmlFiles = new XmlFiles(filePath);
            }
            catch
            {
                // If the local list cannot be loaded, exits without logging and without starting
                // SynAndDBTransfer.
                return;
                //频繁操作导致文件占用.异常退出
            }
            updateUrl = updaterXmlFiles.GetNodeValue("//Url");
            AppUpdater appUpdater = new AppUpdater();
            appUpdater.UpdaterUrl = "http://" + updateUrl + "/UpdateList.xml";
            try
            {
                // For example, Temp "C:\T" and applicationId "App" give "C:\T\_App_y_x_m_\",
                // ending in a backslash so relative paths can be appended directly.
                tempUpdatePath = Environment.GetEnvironmentVariable("Temp") + "\\_" + updaterXmlFiles.FindNode("//Application").Attributes["applicationId"].Value + "_y_x_m_\\";
                appUpdater.DownAutoUpdateFile(tempUpdatePath);
            }
            catch
            {
                return;
            }
            Hashtable updateFileList = new Hashtable();
            serverXmlPath = tempUpdatePath + "\\UpdateList.xml";
            // When no server list was downloaded, nothing more happens and SynAndDBTransfer is not
            // started.
            if (!File.Exists(serverXmlPath))
            {
            }
            else
            {
                // The loop below reads updateFileList by integer keys 0 to Count-1 and takes
                // element 0 of each string array as the file's relative path.
                availableUpdate = appUpdater.CheckForUpdate(serverXmlPath, filePath, out updateFileList);
                if (availableUpdate > 0)
                {
                    for (int i = 0; i < updateFileList.Count; i++)
                    {
                        string[] file = (string[])updateFileList[i];
                        AutoUpdateFiles.Add(file[0]);
                    }
                    try
                    {
                        // Files are downloaded first; SynAndDBTransfer is killed only just before
                        // the copy, so its files are not in use when overwritten.
                        DownUpdateFile();
                        Process[] AllProcesses = Process.GetProcesses();
                        foreach (Process process in AllProcesses)
                        {
                            if (process.ProcessName == "SynAndDBTransfer")
                            {
                                process.Kill();
                            }
                        }
                        // Copies the whole temp tree, the downloaded UpdateList.xml included, over
                        // the current working directory, overwriting existing files.
                        CopyFile(tempUpdatePath, Directory.GetCurrentDirectory());
                        Directory.Delete(tempUpdatePath,true);
                    }
                    catch(Exception ex)
                    {
                        // Any exception from downloading, killing, copying or deleting ends here;
                        // the update is abandoned and the temp folder may remain.
                        LogMessageToFile("传输程序升级失败");
                        //启动
                        try
                        {
                            Process process = new Process();
                            process.StartInfo.FileName = Path.Combine(Application.StartupPath, "SynAndDBTransfer.exe");
                            process.Start();
                        }
                        catch (Exception exc)
                        {
                            LogMessageToFile("重启数据传输失败");
                        }
                        return;
                    }
                    try
                    {
                        Process process = new Process();
                        process.StartInfo.FileName = Path.Combine(Application.StartupPath, "SynAndDBTransfer.exe");
                        process.Start();
                    }
                    catch (Exception e)
                    {

                        LogMessageToFile("重启数据传输失败");
                    }


                }
                else
                {
                    try
                    {
                        Process process = new Process();
                        process.StartInfo.FileName = Path.Combine(Application.StartupPath, "SynAndDBTransfer.exe");
                        process.Start();
                    }
                    catch (Exception e)
                    {

                        LogMessageToFile("重启数据传输失败");
                    }
                }

            }
        }
        #region AuToUpdate
        /// <summary>
        /// Appends one line to AuTolog.txt in the current directory, e.g. msg "X" gives "&lt;quoted
        /// time&gt;","AutoX"; finally closes the writer even if writing throws.
        /// </summary>
        public void LogMessageToFile(string msg)
        {
            StreamWriter sw = File.AppendText("AuTolog.txt");
            try
            {
                string logLine = System.String.Format("{0:G},{1}", "\"" + System.DateTime.Now + "\"", "\"" + "Auto" + msg + "\"");
                sw.WriteLine(logLine);
            }
            finally
            {
                sw.Close();
            }
        }

        /// <summary>
        /// 下载后更新文件
        /// </summary>
        private void DownUpdateFile()
        {
            // Stored in the shared mainAppExe field before the process scan that matches against
            // it.
            mainAppExe = updaterXmlFiles.GetNodeValue("//EntryPoint");
            //添加判断主文件是否在运行
            Process[] AllProcesses = Process.GetProcesses();
            foreach (Process process in AllProcesses)
            {
                // ProcessName has no extension, so ".exe" is appended; process "Main" matches
                // EntryPoint "main.exe".
                if (process.ProcessName.ToLower() + ".exe" == mainAppExe.ToLower())
                {
                    for (int i = 0; i < process.Threads.Count; i++)
                    {
                        process.Threads[i].Dispose();
                    }
                    process.Kill();
                    isRun = true;
                }
            }

            for (int i = 0; i < AutoUpdateFiles.Count; i++)
            {
                string writeXmlPath = AutoUpdateFiles[i];
                // When IsInsideFolder returns false, the path is logged and skipped without any
                // request.
                if (!AppUpdater.IsInsideFolder(tempUpdatePath, tempUpdatePath + writeXmlPath))
                {
                    LogMessageToFile("更新文件路径无效：" + writeXmlPath);
                    continue;
                }
                string netPath = "http://" + updateUrl + "/" + AutoUpdateFiles[i];
                long mFileLength = 0;

                WebRequest mNet = WebRequest.Create(netPath);
                // GetResponse is outside the try, so an error here goes straight to fromLoad's
                // catch and the remaining files are not fetched.
                WebResponse mRes = mNet.GetResponse();
                mFileLength = mRes.ContentLength;
                try
                {
                    Stream mResponseStream = mRes.GetResponseStream();
                    // The buffer is sized from ContentLength; once mLeft reaches 0, Read is asked
                    // for 0 bytes and returns 0, which breaks the loop, as does the stream ending
                    // early.
                    byte[] mBuffer = new byte[mFileLength]; //新建字节数组
                    int mLeft = mBuffer.Length;
                    int mTotalCur = 0;

                    while (mFileLength > 0)
                    {
                        // Pumps the Windows message queue between reads.
                        Application.DoEvents();
                        int x = mResponseStream.Read(mBuffer, mTotalCur, mLeft);
                        if (x == 0) break;
                        mTotalCur += x;
                        mLeft -= x;
                    }
                    //创建文件存放目录
                    string mWriteTempPath = tempUpdatePath + writeXmlPath;
                    // Creates every parent folder of the target file before it is opened.
                    CreateDirtory(mWriteTempPath);

                    FileStream mFileStream = new
                    FileStream(mWriteTempPath, FileMode.Create, FileAccess.Write);
                    mFileStream.Write(mBuffer, 0, mBuffer.Length);
                    mResponseStream.Close();
                    mFileStream.Close();
               
                }
                catch (WebException ex)
                {
                    // Only WebException is logged here; other exceptions propagate to fromLoad
                    // after finally closes the response.
                    LogMessageToFile("更新文件下载失败！" + ex.Message + "错误");
                }
                finally
                {
                    mRes.Close();
                }
            }
        }

        /// <summary>
        /// Copies this level's files, then recurses into each subfolder under its last path
        /// segment; "C:\T\_A\bin\x.dll" copied to "D:\App" becomes "D:\App\bin\x.dll".
        /// </summary>
        public void CopyFile(string sourcePath, string objPath)
        {
            //如果目标文件夹路径不存在则创建
            if (!Directory.Exists(objPath))
            {
                Directory.CreateDirectory(objPath);
            }

            //获取源目录下的文件
            string[] fileList = Directory.GetFiles(sourcePath);
            //遍历所有源文件并进行复制
            for (int i = 0; i < fileList.Length; i++)
            {
                //几级路径下的文件
                string[] fileStr = fileList[i].Split(new char[]{'\\'});
                File.Copy(fileList[i], objPath + "\\" + fileStr[fileStr.Length - 1], true);
            }

            //获取复制的文件目录
            string[] copyPath = Directory.GetDirectories(sourcePath);
            //查询最内层文件
            for (int i = 0; i < copyPath.Length; i++)
            {
                //几级路径下的文件
                string[] pathStr = copyPath[i].Split(new char[] { '\\' });
                //添加路径在下一层查询下载
                CopyFile(copyPath[i], objPath + "\\" + pathStr[pathStr.Length - 1]);
            }

        }

        /// <summary>
        /// When no file exists at path, builds each backslash prefix except the last segment,
        /// trimming segments; "C:\T\bin\x.dll" creates "C:\", "C:\T\" and "C:\T\bin\".
        /// </summary>
        private void CreateDirtory(string path)
        {
            if (!File.Exists(path))
            {
                string[] Dirarray = path.Split(new char[] { '\\' });
                string NewDir = string.Empty;
                for (int i = 0; i < Dirarray.Length - 1; i++)
                {
                    NewDir = NewDir + Dirarray[i].Trim() + "\\";
                    if (!Directory.Exists(NewDir)) Directory.CreateDirectory(NewDir);
                }
            }
        }

        #endregion
    }

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {

            // fromLoad runs synchronously on this STA thread, and the process ends when it
            // returns.
            MainUpdate mainUpdate = new MainUpdate();

            mainUpdate.fromLoad();
        }
    }
}
