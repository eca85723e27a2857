/*
 * Copies a branch's local SQL Server data to the cloud service through the shared Transport and
 * keeps that copy current from a tray form. On load it waits for the local database and, when
 * settings or branch verification are missing, asks for them first. It then starts either a
 * month-long first upload on a background thread (FirstTransfer) or a catch-up of the base tables
 * on the UI thread (TimingTimeTransferData). Both raise FirstTransEvent, and its handler
 * PollingData starts the polling and heartbeat threads. Each poll hashes the queried rows with
 * Encryptionds and compares hashes and ids with per-table history text files through
 * ComparedataAndGetData, so only added, changed or removed rows are sent. History files and the
 * per-table marks in TransferBusiness.ini are rewritten only after an upload is confirmed, so a
 * failed table is found again on the next pass.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using com.lannezo.thrift;
using SynAndDBTransfer.Common;
using SynAndDBTransfer.UpdateAuto;
using Thrift;

namespace SynAndDBTransfer.UI
{
    public partial class FrmTransferMain : Form
    {
        /// <summary>
        /// Result of the last synDData call for the table in hand. It is reset to 0 before each
        /// upload and read by EveryUploadReturnedOne, where 1 counts as success.
        /// </summary>
        int returndelete = 0;
        #region 初始化参数
        /// <summary>
        /// Set only by btnExit_Click. While it is false, FrmTransferMain_FormClosing hides a
        /// visible window to the tray instead of letting it close.
        /// </summary>
        bool IsrealClose = false;//用来判断窗口是否关闭
        /// <summary>
        /// 连接传输服务器必需的参数
        /// </summary>
        Header header = new Header();
        /// <summary>
        /// Helper that runs the local queries, row hashing, ini writes, text writes and logging
        /// used throughout this form.
        /// </summary>
        CommonMethods commonMethod = new CommonMethods();
        /// <summary>
        /// Cloud connection shared by the load code, FirstTransfer, TimingTimeTransferData and the
        /// polling pass. Each of them opens and closes it, and isTransferopen tracks whether it was
        /// opened; heartTransfer creates its own instance instead.
        /// </summary>
        Transport transport = new Transport();
        /// <summary>
        /// 连接本地字符串
        /// </summary>
        string Connectionstr = "";
        /// <summary>
        /// 获取项目路径
        /// </summary>
        string URL = Application.StartupPath;
        /// <summary>
        /// 查询字符串
        /// </summary>
        string qs = "";
        /// <summary>
        /// 第一次运行时，获取服务器时间
        /// </summary>
        string serverTime = "";
        /// <summary>
        /// 零时载体
        /// </summary>
        DataSet dsYes = new DataSet();
        /// <summary>
        /// 零时载体
        /// </summary>
        DataSet dsTod = new DataSet();
        /// <summary>
        /// 零时载体
        /// </summary>
        DataSet ds = new DataSet();
        /// <summary>
        /// 返回结果集
        /// </summary>
        ResultSet result = new ResultSet();
        /// <summary>
        ///  上传同步的包
        /// </summary>
        SynData synData = new SynData();
        //標示运行状态
        bool isStop = true;
        bool isheartTransferstop = true;
        //标示传输库的连接状态
        bool isTransferopen = false;
        /// <summary>
        /// 更新主界面进度条
        /// </summary>
        private delegate void funHandle(string nValue, bool istransferok);
        /// <summary>
        /// Set on the UI thread by ShowProgressBar to the progress form's SetProgressValue.
        /// FirstTransfer calls it through Invoke when the first upload ends.
        /// </summary>
        funHandle myHandle = null;
        /// <summary>
        /// 进度条
        /// </summary>
        FrmProgressBar progressForm = new FrmProgressBar();
        //历史意向单
        List<string> listOldYes = new List<string>();
        //历史Id
        List<string> listOldIdYes = new List<string>();
        /// <summary>
        /// 字典存储历史dic.key是加密数据，value是id，先检索id,如果没有添加
        /// </summary>
        Dictionary<string, string> dictionaryOldYes = new Dictionary<string, string>();

        //历史当日订单
        List<string> listOldTod = new List<string>();
        //历史Id
        List<string> ListOldIdTod = new List<string>();
        /// <summary>
        /// 字典存储历史dic.key是加密数据，value是id，先检索id,如果没有添加
        /// </summary>
        Dictionary<string, string> dictionaryOldTod = new Dictionary<string, string>();

        /// <summary>
        /// Hashes and ids of yesterday's rows for the table being polled, filled by Encryptionds
        /// and compared with listOldYes and listOldIdYes, the Yes history.
        /// </summary>
        List<string> listYes = new List<string>();
        List<string> listIdYes = new List<string>();
        /// <summary>
        ///新产生的dic。key是加密后的data，value是ID。
        /// </summary>
        Dictionary<string, string> dictionaryYes = new Dictionary<string, string>();

        /// <summary>
        /// Hashes and ids of today's rows for the table being polled, compared with listOldTod and
        /// ListOldIdTod, the Tod history.
        /// </summary>
        List<string> listTod = new List<string>();
        List<string> ListIdTod = new List<string>();
        /// <summary>
        ///新产生的dic。key是加密后的data，value是ID。
        /// </summary>
        Dictionary<string, string> dictionaryTod = new Dictionary<string, string>();

        /// <summary>
        /// Working set for tables compared as a whole (base tables and meal_diningtable_status):
        /// current hashes, ids and the hash-to-id map.
        /// </summary>
        List<string> list = new List<string>();
        List<string> listId = new List<string>();
        Dictionary<string, string> dictionary = new Dictionary<string, string>();

        /// <summary>
        /// History of such a table as read back from its text file by ReadTxt; dictionaryOld also
        /// receives the comparison result that is written back after a confirmed upload.
        /// </summary>
        List<string> listOld = new List<string>();
        List<string> listIdOld = new List<string>();
        Dictionary<string, string> dictionaryOld = new Dictionary<string, string>();

        /// <summary>
        /// Ids of new or changed rows and of deleted rows, filled by ComparedataAndGetData for the
        /// table in hand. Cleared when the next table starts, or after a successful upload.
        /// </summary>
        List<string> listIdNew = new List<string>();
        List<string> listIdDelete = new List<string>();

        Dictionary<string, string> dictionaryNew = new Dictionary<string, string>();
        Dictionary<string, string> dictionaryDelete = new Dictionary<string, string>();

        /// <summary>
        /// Cloud organisation and branch ids, read from the local database through
        /// GetVerifitionCode (CloudOrgId, CloudBranchId). Every query and every upload header uses
        /// them.
        /// </summary>
        string orgid = "";
        string branchid = "";
        /// <summary>
        /// Scratch values shared with Encryptionds: the concatenated text of one row, its PrimayId
        /// and the GetMD5_16 hash of that text.
        /// </summary>
        string data = "";
        string Id = "";
        string md5Data = "";

        /// <summary>
        /// Scratch value for one formatted column, used by ComparedataAndGetData and
        /// TransferHistoryBidData.
        /// </summary>
        string colValue = string.Empty;
        /// <summary>
        /// End of the query window for meal_diningtable_status, taken from GetNowBusinessHour on
        /// each poll.
        /// </summary>
        string bizHour = "";
        /// <summary>
        /// 标识意向转移日期
        /// </summary>
        string TransferDate = "";

        /// <summary>
        /// Business dates the server returns for this branch on each poll; each one is passed to
        /// transferDatebydate. When the call fails, the list keeps the values from the previous
        /// poll.
        /// </summary>
        List<string> businessDateList = new List<string>(); //今日业务日对应的分店集合
        /// <summary>
        /// Lower-cased column names of the queued rows. ComparedataAndGetData fills it once per
        /// column and assigns it to synData.Keys.
        /// </summary>
        List<string> keyList = new List<string>();
        /// <summary>
        /// Queued rows, one list of column values each, in keyList order. It becomes synData.Values
        /// and is cleared when a table starts or after a confirmed upload.
        /// </summary>
        List<List<string>> valueList = new List<List<string>>();
        List<string> valueListRow = new List<string>();
        //首次转移的线程
        Thread FirstMain = null;
        /// <summary>
        /// Tables whose first upload failed: they are not marked done, so a restart sends them again.
        /// </summary>
        List<string> failedTables = new List<string>();
        //心跳线程
        Thread heartThread = null;
        /// <summary>
        /// Time of the last heartbeat, in "yyyy-MM-dd HH:mm:ss" format. heartTransfer parses it;
        /// until a heartbeat goes through it is the earliest time, so one is due at once.
        /// </summary>
        string heartTime = DateTime.MinValue.ToString("yyyy-MM-dd HH:mm:ss");
        /// <summary>
        /// 轮询启用
        /// </summary>  
        Thread pollingThread = null;
        /// <summary>
        /// Result of the last synCuData call; like returndelete, 1 counts as success.
        /// </summary>
        int returnnew = 0;
        private delegate void FirstTransferHandler();
        /// <summary>
        /// Raised once the first upload or the catch-up upload has finished. Load subscribes
        /// PollingData to it, and that handler starts the polling and heartbeat threads.
        /// </summary>
        private event FirstTransferHandler FirstTransEvent;
        #endregion

        int dscount = 0;

        /// <summary>
        /// Set to true just before each check of it, so the event is raised on every path that
        /// reaches those checks.
        /// </summary>
        bool _isSuccess = false; // 是否转移完成
        /// <summary>
        /// 构造函数
        /// </summary>
        public FrmTransferMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗体加载事件，主要用来判断是否首次启用，如果首次启用是调用首次转移，否则是调用轮询数据方法。
        /// PollingData是定时器中包含的方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrmTransferMain_Load(object sender, EventArgs e)
        {
            // Mono raises Load again when the handle is recreated (ShowInTaskbar in
            // notifyIcon1_MouseDoubleClick); the start must run once, as on .NET.
            this.Load -= new System.EventHandler(this.FrmTransferMain_Load);
            //开机后先启用升级程序应用   
            commonMethod.SetSetupWindowOpenRun(URL + "\\AuToUpdate.exe", "AuToUpdate", "");
            // Shows the version string from GetProgramVarsion in the label near the top right of
            // the form.
            lbVersion.Text = commonMethod.GetProgramVarsion;
            #region 连接串和端口等参数判断，不完备情况下弹出数据设置窗口，设置完毕后判断经销商连接是否成功。
            // isSet starts as true, so the early return below only happens when the settings
            // dialog sets it to false.
            FrmSetting setFrm = new FrmSetting();
            setFrm.isSet = true;

            // With no connection string or no IP address, the settings dialog is shown, and this
            // call starts no transfer whatever the dialog returns.
            if ((CommonMethods.ConnectionStr == "") || (CommonMethods.ConnectionStr == null) || (CommonMethods.IPAddress == null))
            {
           
                setFrm.ShowDialog();
                // An OK result asks the application to exit; the code still goes on to the isSet
                // check below.
                if (setFrm.DialogResult == System.Windows.Forms.DialogResult.OK)
                {
                    Application.Exit();
                }
                // If the dialog cleared isSet, the form stays loaded but idle; otherwise it is
                // disposed.
                if (setFrm.isSet == false)
                {
                    return;
                }

                this.Dispose();
                return;
            }
            #endregion
            // Copies the configured connection string once; every later local query in this form
            // uses this copy.
            Connectionstr = CommonMethods.ConnectionStr;
            using (SqlConnection sqlcon = new SqlConnection(Connectionstr))
            {
                int connect = 0;
                int ct = 0;
                // The load handler waits here until the local database can be opened. Only the
                // first failure is logged, and only then is the log uploaded, under the name orgid
                // + branchid + "log.txt".
                while (connect == 0)
                {
                    try
                    {
                        sqlcon.Open();
                        connect = 1;
                    }
                    catch (Exception ex)
                    {
                        connect = 0;
                        if (ct == 0)
                        {
                            commonMethod.LogMessageToFile(ex.Message);
                            commonMethod.TransfertxtAuto(header, Application.StartupPath + "\\log.txt", orgid + branchid + "log.txt");
                        }
                        ct = 1;
                        // The retry runs once a second with no limit, so Load does not return
                        // while the local database cannot be opened.
                        Thread.Sleep(1000);
                    }
                    finally
                    {
                        // The connection is closed again right away, because this loop only tests
                        // that the database opens.
                        sqlcon.Close();
                    }
                }
            }
            // Subscribed before either start path, so that the first upload and the catch-up
            // upload can both start polling when they end.
            FirstTransEvent += PollingData;
            #region 判断是否首次启用 该版本以orgid,branchid判断是否首次启用
            // No CloudBranchId row means the branch was never verified, so the verification dialog
            // runs before anything is sent.
            if (commonMethod.GetVerifitionCode("CloudBranchId", Connectionstr).Tables[0].Rows.Count < 1)
            {
                VerifyBranchFirst();
            }
            else
            {
                try
                {
                    // Reads the first row of each lookup. If this throws, the heartbeat is skipped
                    // but the uploads below still start.
                    orgid = commonMethod.GetVerifitionCode("CloudOrgId", Connectionstr).Tables[0].Rows[0][0].ToString();
                    branchid = commonMethod.GetVerifitionCode("CloudBranchId", Connectionstr).Tables[0].Rows[0][0].ToString();
                    if (isTransferopen == false)
                    {
                        transport.Open();
                        isTransferopen = true;
                    }
                    //发送心跳
                    heartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // heartTime was set just before this call, so heartTransfer waits its five
                    // minutes even when this heartbeat fails.
                    transport.heartBeat(branchid, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    transport.Close();
                }
                catch (Exception ex)
                {

                }
                #region
                // FirstTransfer sets TransportDate only after every table went up. While it is
                // null, the month-long upload runs on a background thread; otherwise the base
                // tables are caught up here on the UI thread, and polling starts afterwards.
                if (CommonMethods.TransportDate == null)
                {
                    FirstMain = new Thread(new ThreadStart(FirstTransfer));
                    FirstMain.IsBackground = true;
                    FirstMain.Start();
                }
                else
                {
                    TimingTimeTransferData();
                    _isSuccess = true;
                    if (_isSuccess)
                    {
                        if (FirstTransEvent != null)
                            FirstTransEvent();
                    }

                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Handles a branch with no stored cloud id. After a successful verification dialog it
        /// takes the same start path as Load; without verification it starts nothing.
        /// </summary>
        private void VerifyBranchFirst()
        {
            FrmVerification ver = new FrmVerification();
            ver.ShowDialog();
            if (ver.isVerify == true)//如果验证完实体成功
            {

                try
                {
                    #region 第一次启用初始化参数
                    // Same choice as in Load: the first upload on a background thread, or the
                    // catch-up upload followed by polling.
                    if (CommonMethods.TransportDate == null)
                    {
                        orgid = commonMethod.GetVerifitionCode("CloudOrgId", Connectionstr).Tables[0].Rows[0][0].ToString();
                        branchid = commonMethod.GetVerifitionCode("CloudBranchId", Connectionstr).Tables[0].Rows[0][0].ToString();
                        //发送心跳
                        try
                        {
                            if (isTransferopen == false)
                            {
                                transport.Open();
                                isTransferopen = true;
                            }
                            heartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            transport.heartBeat(branchid, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            transport.Close();
                        }
                        catch (Exception ex)
                        {

                        }

                        FirstMain = new Thread(new ThreadStart(FirstTransfer));
                        FirstMain.IsBackground = true;
                        FirstMain.Start();
                    }
                    else
                    {
                        TimingTimeTransferData();

                        _isSuccess = true;
                        if (_isSuccess)
                        {
                            if (FirstTransEvent != null)
                                FirstTransEvent();
                        }
                    }

                    #endregion
                }
                catch (Exception ex)
                {

                }
            }
            else
            {
                // Without verification the form is asked to close, and FrmTransferMain_FormClosing
                // still decides whether it only hides.
                Close();
            }
        }

        /// <summary>
        /// Handler of FirstTransEvent. It runs on whichever thread raised the event, starts
        /// SynMethod and heartTransfer as background threads, and shows any start error in a
        /// message box.
        /// </summary>
        private void PollingData()
        {
            try
            {
                pollingThread = new Thread(new ThreadStart(SynMethod));//多线程开始轮询转移数据
                pollingThread.IsBackground = true;
                /**********20150305 解决本地传输loginfo输入过多的情况********/
                if (isStop)
                {
                    pollingThread.Start();
                }
                /********end*********/

                //开启传输链接状态线程
                heartThread = new Thread(new ThreadStart(heartTransfer));
                heartThread.IsBackground = true;
                heartThread.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Body of the polling thread. It runs one full pass over the business tables, then pauses
        /// 10 seconds, so passes start at least the pass time plus 10 s apart, for as long as the
        /// process runs.
        /// </summary>
        private void SynMethod()
        {
            while (true)
            {
                RealTimeTransferDate();
                System.Threading.Thread.Sleep(10000);
            }

        }
        /// <summary>
        /// 首次读取整个表上传，之后每次上传修改数据，把主键放入dictionary，并加密文本数据作为key保存
        /// </summary>
        private void FirstTransfer()
        {
            DataSet dsFirst = new DataSet();//原始数据-更新
            // Holds the rows of one table for the day being uploaded.
            DataSet dsFirstCount = new DataSet();//原始数据
            try
            {
                // The shared transport is opened here only to read the server's time. It is closed
                // again before the uploads, which reopen it in TransferDataFirstALI.
                transport.Open();
                isTransferopen = true;
                serverTime = transport.CloudServertime();
            }
            catch (Exception ex)
            {
                // If the server cannot be reached or its time fetched, the local date is used in
                // its place.
                serverTime = DateTime.Now.Date.ToString("yyyy-MM-dd");
            }

            transport.Close();
            isTransferopen = false;
            // Every upload header of this pass carries the branch id read in Load or
            // VerifyBranchFirst.
            header.Branchid = branchid;
            #region 得到服务器时间
            // Cuts the server time down to its yyyy-MM-dd date. The windows for yesterday and
            // today and the ini marks written below use this date.
            serverTime = Convert.ToDateTime(serverTime).ToString("yyyy-MM-dd");
            #endregion

            MethodInvoker mi = new MethodInvoker(ShowProgressBar);
            // The progress dialog starts asynchronously on the UI thread. ShowProgressBar also
            // sets myHandle, which this method invokes at its end.
            base.BeginInvoke(mi);
            #region
            DateTime dt = DateTime.Now;
            // Worked example: on the 17th, AddDays(1 - 17) steps back 16 days to the 1st of the
            // month and keeps the time of day, which the yyyy-MM-dd strings below drop.
            DateTime FirstDayofMonth = dt.AddDays(1 - dt.Day);
            int year = dt.Date.Year;
            int month = dt.Date.Month;
            int day = DateTime.DaysInMonth(year, month);
            // With 30 days in the month, last is the 1st plus 29 days, the 30th. The loop below
            // visits every day from the 1st to last.
            DateTime last = FirstDayofMonth.AddDays(day - 1);

            for (int i = 0; i < day; i++)
            {
                string date = FirstDayofMonth.AddDays(i).ToString("yyyy-MM-dd");
                foreach (var item in CloudMap.QueryStr.Keys)//暂时去掉一个表
                {
                    // meal_diningtable_status is left out of the first upload; only the polling
                    // pass sends it.
                    if (item == "meal_diningtable_status")
                    {
                        continue;
                    }
                    // crm_clubcards is queried over all time, so it is sent only once, on the
                    // first day of the month.
                    if (item == "crm_clubcards" && i > 0)
                    {
                        continue;
                    }
                    // A table that already has a TransportDate in TransferBusiness.ini was
                    // finished by an earlier run, so it is skipped on every day.
                    string transferDateStr = commonMethod.businessTransferDate(item);
                    if (transferDateStr != null)
                        continue;
                    header.Business = item;

                    qs = CloudMap.QueryStr[item];//获取查询的SQL
                    string[] itemArr = { CloudMap.ItemEx[item].TableName };
                    try
                    {
                        if (item == "crm_clubcards")
                        {
                            dsFirstCount = commonMethod.GetDataSetData(Connectionstr, item, itemArr, qs, orgid, branchid, "1970-01-01 00:00:00", "2100-01-01 00:00:00", "Business");
                        }
                        else
                        {
                            // Other tables are queried for one calendar day at a time, from the
                            // date to the next day, both as yyyy-MM-dd strings.
                            dsFirstCount = commonMethod.GetDataSetData(Connectionstr, item, itemArr, qs, orgid, branchid, date, Convert.ToDateTime(date).AddDays(1).ToString("yyyy-MM-dd"), "Business");
                        }
                        // Yesterday's and today's rows, by server date, are fetched only on
                        // today's date. TransferDataFirstALI reads them only for that date, so on
                        // other days whatever these fields still hold is ignored.
                        if (date == DateTime.Now.ToString("yyyy-MM-dd"))
                        {
                            // With server date D, yesterday runs from D-1 00:00:00 to D-1
                            // 23:59:59, and today runs from D to the far-future bound.
                            dsYes = commonMethod.GetDataSetData(Connectionstr, item, itemArr, qs, orgid, branchid, Convert.ToDateTime(serverTime).AddDays(-1).ToString("yyyy-MM-dd"), Convert.ToDateTime(serverTime).AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss"), "Business");
                            dsTod = commonMethod.GetDataSetData(Connectionstr, item, itemArr, qs, orgid, branchid, serverTime, "2100-01-01 00:00:00", "Business");
                        }
                        #region 上传意向订单当日数据
                        try
                        {
                            // A day with no rows sends nothing and writes no history. So when a
                            // table has no rows today, its Yes and Tod history files are not
                            // written in this run.
                            if (dsFirstCount.Tables[0].Rows.Count > 0)
                            {
                                TransferDataFirstALI(last, date, dsFirstCount, dsYes, dsTod, item, "Business");
                            }
                        }
                        catch (Exception ex)
                        {
                            // TransferDataFirstALI catches its own errors. This catch mostly sees
                            // a DataSet that came back with no table, and it keeps that table from
                            // being marked done.
                            failedTables.Add(item);
                        }
                        finally
                        {

                        }
                        #endregion
                    }
                    catch (Exception ex)
                    {
                        // A failed query is only logged. The table is not added to failedTables,
                        // so the mark below can still be written for it.
                        commonMethod.LogMessageToFile(item + ":" + ex.Message);
                    }
                    // Marks a table done after its last day of the month, or after its single
                    // club-card pass, unless one of its days failed.
                    if (((date == last.ToString("yyyy-MM-dd")) || (item == "crm_clubcards")) && !failedTables.Contains(item))//表全部转移完，或首次启用最后一天
                    {
                        commonMethod.WriteIni(URL + "\\TransferBusiness.ini", item + "TransportDate", "Value", serverTime);
                    }
                }

            }
            // Base tables are sent once after the month loop, each as a whole table.
            foreach (var item in CloudMap.BaseQueryStr.Keys)
            {
                header.Business = item;
                qs = CloudMap.BaseQueryStr[item];//获取查询的SQL
                string[] itemArr = { CloudMap.BaseItemEx[item].TableName };

                // For cp_branch no rows are read: one syn_version value holding the program
                // edition is sent through synCuData. The keys and values are cleared whether or
                // not the call succeeds.
                if (item == "cp_branch")
                {
                    //如果是版本号需要强制客户端一致
                    List<string> listCpBranchKeys = new List<string>();
                    List<string> listCpBranchValues = new List<string>();
                    listCpBranchKeys.Add("syn_version");
                    listCpBranchValues.Add(CommonMethods.edition);
                    synData.Keys = listCpBranchKeys;
                    valueList.Add(listCpBranchValues);
                    synData.Values = valueList;
                    try
                    {
                        transport.synCuData(header, synData);// 上BRAND上传智能云推送离线指令
                        //清空上传memcahced 列表值
                        synData.Keys.Clear();
                        synData.Values.Clear();
                    }
                    catch (Exception ex)
                    {
                        //清空上传memcahced 列表值
                        synData.Keys.Clear();
                        synData.Values.Clear();
                    }
                    finally
                    {

                    }
                }
                else
                {

                    try
                    {
                        // Uses the same 1970 to 2100 bounds as crm_clubcards, with the Base query
                        // type.
                        dsFirstCount = commonMethod.GetDataSetData(Connectionstr, item, itemArr, qs, orgid, branchid, "1970-01-01 00:00:00", "2100-01-01 00:00:00", "Base");
                        // Passing last as both the last day and the current date makes
                        // TransferDataFirstALI write the ini mark and the Base history file; the
                        // ds argument is not read on that path.
                        TransferDataFirstALI(last, last.ToString("yyyy-MM-dd"), dsFirstCount, dsFirstCount, ds, item, "Base");
                    }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {

                    }
                    // Base tables are marked in the ini even when their upload failed. Such a
                    // failure still adds the table to failedTables, so TransportDate stays unset.
                    commonMethod.WriteIni(URL + "\\TransferBusiness.ini", item + "TransportDate", "Value", serverTime);//表全部转移完
                }
            }

            // The first upload counts as finished only when every table went up; otherwise the next
            // start runs it again for the tables not marked done.
            if (failedTables.Count == 0)
                CommonMethods.TransportDate = serverTime;

            _isSuccess = true;
            // Invoke runs the progress update on the UI thread and waits for it. It needs
            // myHandle, which ShowProgressBar sets.
            this.Invoke(myHandle, "首次启用，上传历史数据，时间较长请耐心等待", true);
            //首次转移完成后
            if (_isSuccess)
            {
                if (FirstTransEvent != null)
                    FirstTransEvent();
                // Polling has been started through the event; this thread then ends itself with
                // Abort.
                FirstMain.Abort();
            }
            #endregion
        }

        /// <summary>
        /// Writes every row of a table to TransferFirstBigDatatxt\&lt;businessName&gt;.txt, one
        /// line of quoted, comma-separated values per row. Any exception is logged and ends the
        /// method.
        /// </summary>
        private void TransferHistoryBidData(DataSet dsHistory, string businessName)
        {
            try
            {
                //业务主表，获取每一行数据转移成加密文本存储，默认状态为0；
                var data = string.Empty;
                var dataVariable = string.Empty;
                var columnValue = string.Empty;
                if (File.Exists(URL + "\\TransferInformation\\TransferFirstBigDatatxt\\" + businessName + ".txt"))
                {
                    // Opening an existing file with FileMode.Create empties it, so the rows below
                    // replace its old content.
                    var fs2 = new FileStream(URL + "\\TransferInformation\\TransferFirstBigDatatxt\\" + businessName + ".txt", FileMode.Create); 
                    fs2.Close();
                }
               
                #region 读取表
                foreach (DataRow dr1 in dsHistory.Tables[0].Rows)
                {
                    data = string.Empty;
                    dataVariable = string.Empty;
                    columnValue = string.Empty;
                    string b = string.Empty;
                    foreach (DataColumn cl in dsHistory.Tables[0].Columns)
                    {
                        b = string.Empty;
                        colValue = string.Empty;
                        // PrimayId is left out of the line; every other column is written in
                        // column order.
                        if (cl.ColumnName != "PrimayId")
                        {
                            if (cl.DataType == typeof(DateTime))
                            {
                                // DateTime values go through TransforDateforInt before they are
                                // written.
                                colValue = commonMethod.TransforDateforInt(dr1[cl.ColumnName].ToString());
                            }
                            else
                            {
                                colValue = dr1[cl.ColumnName].ToString();
                            }
                            if (colValue == "")
                            {
                                // An empty value is written as the two characters backslash and
                                // zero instead of an empty pair of quotes.
                                b = "\\0";
                            }
                            else
                            {
                                b = colValue;
                            }
                            data += "\"" + b + "\",";
                        }
                    }
                    columnValue = commonMethod.TransforDateforInt(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    // Every line ends with the converted current time twice, followed by the
                    // literal No. For example, columns a and b give "a","b","t","t","No", where t
                    // is the converted time.
                    data += "\"" + columnValue + "\",\"" + columnValue + "\",\"No\"";
                    ///保存文本文件，保存到指定文件中
                    commonMethod.Writetxt(URL + "\\TransferInformation\\TransferFirstBigDatatxt\\" + businessName + ".txt", data);


                }
                #endregion
            }
            catch (Exception ex)
            {
                commonMethod.LogMessageToFile(businessName + ":" + ex.Message);
            }
        }

        /// <summary>
        /// 首次转移表头信息
        /// </summary>
        /// <param name="dt_Last">预计最后一天</param>
        /// <param name="date">当前执行日期</param>
        /// <param name="dsFirst">当前需转移数据</param>
        /// <param name="dsYes">意向订单表头</param>
        /// <param name="dsTod">当日订单表头</param>
        /// <param name="businessName">当前表名</param>
        /// <param name="type">首次转移类型</param>
        private void TransferDataFirstALI(DateTime dt_Last, string date, DataSet dsFirst, DataSet dsYes, DataSet dsTod, string businessName, string type)
        {
            string data = string.Empty;
            string dataVariable = string.Empty;
            string columnValue = string.Empty;
            try
            {
                try
                {
                    DateTime dt = DateTime.Now;
                    DateTime FirstDayofMonth = dt.AddDays(1 - dt.Day);//得到当前月份第一天
                    // When FirstTransfer sends crm_clubcards on the month's first day, its header
                    // date is null; every other package carries the day it covers.
                    if (date == FirstDayofMonth.ToString("yyyy-MM-dd") && businessName == "crm_clubcards")
                        header.Date = null;
                    else
                        header.Date = date; //当前执行日期
                    // FirstTransferHandleData turns the whole DataSet into one SynData package for
                    // the table in header.Business.
                    synData = commonMethod.FirstTransferHandleData(dsFirst, type, header.Business);
                    // The shared transport is closed and reopened before every package and left
                    // open afterwards.
                    transport.Close();
                    transport.Open();
                    transport.synBigData(header, synData);// 上传
                    // On the month's last day the table is marked finished with the local
                    // timestamp. FirstTransfer may write the same key again afterwards with the
                    // server date.
                    if (date == dt_Last.ToString("yyyy-MM-dd"))
                    {
                        commonMethod.WriteIni(URL + "\\TransferBusiness.ini", businessName + "TransportDate", "Value", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));//表全部转移完
                    }

                }
                catch (Exception ex)
                {
                    commonMethod.LogMessageToFile(businessName + "首次上传，" + ex.Message);
                    // Rows that did not go up are neither recorded in the history nor marked done.
                    failedTables.Add(businessName);
                    return;
                }
                // After today's package is sent, the hashes of yesterday's and today's rows are
                // saved as the history that the first poll compares against.
                if (type == "Business" && date == (DateTime.Now.ToString("yyyy-MM-dd")))//首次历史意向订单提取，未转移的数据把id值，写入txt文件
                {
                    dictionaryTod.Clear();
                    dictionaryYes.Clear();
                    try
                    {
                        // If hashing fails, both dictionaries stay empty after the Clear above, so
                        // any existing history files are emptied below and nothing is written into
                        // them.
                        dictionaryTod = commonMethod.EncryptiondsFirst(dsTod);//得到转移后的加密数据，和业务主键
                        dictionaryYes = commonMethod.EncryptiondsFirst(dsYes);//得到转移后的加密数据，和业务主键
                    }
                    catch (Exception ex)
                    {

                    }
                    // FileMode.Create empties an existing file. Writetxt then adds one "hash,id"
                    // line per entry, the format that ReadTxt reads back.
                    if (File.Exists(URL + "\\TransferInformation\\TransferHistorytxt\\" + businessName + "Yes.txt"))
                    {
                        var fs2 = new FileStream(URL + "\\TransferInformation\\TransferHistorytxt\\" + businessName + "Yes.txt", FileMode.Create); 
                        fs2.Close();
                    }
                   
                    foreach (var item in dictionaryYes)
                    {

                        commonMethod.Writetxt(URL + "\\TransferInformation\\TransferHistorytxt\\" + businessName + "Yes.txt", item.Key + "," + item.Value);
                    }// 保存读取的历史数据
                    if (File.Exists(URL + "\\TransferInformation\\TransferHistorytxt\\" + businessName + "Tod.txt"))
                    {
                        var fs2 = new FileStream(URL + "\\TransferInformation\\TransferHistorytxt\\" + businessName + "Tod.txt", FileMode.Create);
                        fs2.Close();
                    }
                   
                    foreach (var item in dictionaryTod)
                    {

                        commonMethod.Writetxt(URL + "\\TransferInformation\\TransferHistorytxt\\" + businessName + "Tod.txt", item.Key + "," + item.Value);
                    }// 保存读取的历史数据

                }
                else
                {
                    // A base table keeps a single history file, <name>Base.txt, built from the
                    // whole table that was just sent.
                    if (type == "Base")
                    {
                        dictionary.Clear();
                        dictionary = commonMethod.EncryptiondsFirst(dsFirst);//得到转移后的加密数据，和业务主键
                        if (File.Exists(URL + "\\TransferInformation\\TransferHistorytxt\\" + businessName + "Base.txt"))
                        {
                            var fs2 = new FileStream(URL + "\\TransferInformation\\TransferHistorytxt\\" + businessName + "Base.txt", FileMode.Create);
                            fs2.Close();
                        }
                       
                        foreach (var item in dictionary)
                        {

                            commonMethod.Writetxt(URL + "\\TransferInformation\\TransferHistorytxt\\" + businessName + "Base.txt", item.Key + "," + item.Value);
                        }// 保存读取的历史数据
                    }
                }
            }
            catch (Exception ex)
            {
                commonMethod.LogMessageToFile(businessName + ":" + ex.Message);
            }
        }

        /// <summary>
        /// 定时任务，转移分店(总部)端没有上传的数据
        /// </summary>
        private void TimingTimeTransferData()
        {
            try
            {
                // Runs on the UI thread at start-up once the first upload has completed. It
                // compares each base table with its Base history and sends only the differences,
                // then uploads the log file when TransportDate is not today.
                transport.Open();
                isTransferopen = true;
                foreach (var item in CloudMap.BaseQueryStr.Keys)
                {
                    header.Business = item;
                    //用来初始化transport里面的对象
                    header.Branchid = branchid;
                    // Nothing queued for an earlier table goes up under this one's name.
                    listIdNew.Clear();
                    listIdDelete.Clear();
                    valueList.Clear();
                    qs = CloudMap.BaseQueryStr[item];//获取查询的SQL
                    string[] itemArr = { CloudMap.BaseItemEx[item].TableName };
                    // As in FirstTransfer, cp_branch only receives the client's edition.
                    if (item == "cp_branch")
                    {
                        //如果是版本号需要强制客户端一致
                        List<string> listCpBranchKeys = new List<string>();
                        List<string> listCpBranchValues = new List<string>();
                        listCpBranchKeys.Add("syn_version");
                        listCpBranchValues.Add(CommonMethods.edition);
                        synData.Keys = listCpBranchKeys;
                        valueList.Add(listCpBranchValues);
                        synData.Values = valueList;
                        try
                        {
                            this.transport.synCuData(header, synData);// 上BRAND上传智能云推送离线指令
                            //清空上传memcahced 列表值
                            synData.Keys.Clear();
                            synData.Values.Clear();
                        }
                        catch (Exception ex)
                        {
                            //清空上传memcahced 列表值
                            synData.Keys.Clear();
                            synData.Values.Clear();
                        }
                        finally
                        {

                        }
                    }
                    else
                    {
                        listOld.Clear();
                        listIdOld.Clear();
                        dictionaryOld.Clear();//清除以前的历史数据
                        // The history comes from the Base file written by the first upload or by
                        // the last confirmed catch-up.
                        ReadTxt(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + "Base.txt", ref listOld, ref listIdOld, ref dictionaryOld);//保存读取的历史数据

                        #region 读取计算所有数据
                        ds.Tables.Clear();
                        try
                        {
                            // Base tables are read with empty date bounds. If the query throws, ds
                            // keeps no tables, Encryptionds rethrows, and the table is skipped.
                            ds = commonMethod.GetDataSetData(Connectionstr, item, itemArr, qs, orgid, branchid, "", "", "Base");
                        }
                        catch (Exception ex)
                        { commonMethod.LogMessageToFile(item + ":" + ex.Message); }
                        list.Clear();
                        listId.Clear();
                        dictionary.Clear();
                        try
                        {
                            Encryptionds(ds, item, ref list, ref listId, ref dictionary);
                            // Differences are queued in synData, listIdNew and listIdDelete.
                            // dictionaryOld now holds the current hashes, which are saved only
                            // after a confirmed upload.
                            dictionaryOld = ComparedataAndGetData(ds, list, listId, listOld, listIdOld, dictionary, dictionaryOld);//读取数据加密，并判断数据是否真正更新，从而分别存储新增和删除的主键id，
                        }
                        catch (Exception ex)
                        { continue; }
                        #endregion
                        try
                        {
                            returnnew = 0;
                            returndelete = 0;
                            if (synData.Values.Count > 0)//如果不为空，把增加或修改的数据不上广州。
                            {
                                returnnew = transport.synCuData(header, synData);
                            }
                            if (listIdDelete.Count > 0)//如果不为空，把增加或修改的数据不上广州。
                            {
                                returndelete = transport.synDData(header, listIdDelete);
                            }
                            // Example: rows are queued and ids are waiting for deletion; synCuData
                            // returns 1 but synDData returns 0. The first test passes,
                            // EveryUploadReturnedOne fails, the history is kept, and the same rows
                            // are found again next time.
                            if ((returnnew == 1 || returndelete == 1) && EveryUploadReturnedOne())
                            {
                                listIdNew.Clear();
                                listIdDelete.Clear();
                                ///把对比后实际更新的数据，重新保存在txt文件中,写完后清空dic把。如果重新转移数据多次。dic文件会越来越大，这里需要做优化处理。
                                if (File.Exists(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + "Base.txt"))
                                {
                                    var fs2 = new FileStream(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + "Base.txt", FileMode.Create);
                                    fs2.Close();
                                }
                               
                                foreach (var item2 in dictionaryOld)
                                {

                                    commonMethod.Writetxt(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + "Base.txt", item2.Key + "," + item2.Value);
                                }
                                dictionaryOld.Clear();
                                keyList.Clear();
                                valueList.Clear();
                            }
                        }
                        catch (Exception ex)
                        {
                            continue;
                        }
                    }
                }
                // Runs at most once per call, and only when TransportDate is not today's date. The
                // log goes up under the name <date>&<branchid>log.txt and is then emptied.
                if (CommonMethods.TransportDate != DateTime.Now.ToString("yyyy-MM-dd"))
                {
                    transport.Close();
                    isTransferopen = false;
                    #region 上传日志
                    try
                    {
                        commonMethod.TransfertxtAuto(header, Application.StartupPath + "\\log.txt", DateTime.Now.ToString("yyyy-MM-dd") + "&" + branchid + "log.txt");
                        if (File.Exists(Application.StartupPath + "\\log.txt"))
                        {
                            var fs2 = new FileStream(Application.StartupPath + "\\log.txt", FileMode.Create);
                            fs2.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        commonMethod.LogMessageToFile("上传日志" + ex.Message);
                    }
                    #endregion
                }
                // The transport is closed on every path; the finally block repeats this close.
                transport.Close();
                isTransferopen = false;
            }
            catch (Exception x)
            {
                Console.WriteLine(x.StackTrace);
            }
            finally
            {
                transport.Close();
                isTransferopen = false;
            }
        }

        private void RealTimeTransferDate()
        {
            // One polling pass. For each business table it forwards the server's business dates
            // and catches up days missed since the table's ini date. It then compares yesterday's
            // and today's rows with the Yes and Tod history files and sends the differences;
            // meal_diningtable_status is compared as one window against its own history file.
            try
            {
                // MainUpdate.fromLoad runs at the start of every poll, before any table is read.
                MainUpdate update = new MainUpdate();
                update.fromLoad();
                #region 循环遍历所有表
                foreach (var item in CloudMap.QueryStr.Keys)
                {
                    // The transport is opened for each table. A table that fails while uploading
                    // closes it before the next table.
                    transport.Open();
                    isTransferopen = true;
                    //用来初始化transport里面的对象
                    header.Business = item;
                    header.Branchid = branchid;
                    // Nothing queued for an earlier table goes up under this one's name; what a
                    // failed upload left is found again on the next pass, as its history stays.
                    listIdNew.Clear();
                    listIdDelete.Clear();
                    valueList.Clear();
                    qs = CloudMap.QueryStr[item];//获取查询的SQL
                    string[] itemArr = { CloudMap.ItemEx[item].TableName };

                    #region 以前定时任务用来将隔日数据传到总部被本次modify替代,此功能现由转移上传日志备份支持
                    try
                    {
                        // If this call fails, the business dates from the previous poll stay in
                        // the field and are passed on again.
                        businessDateList = transport.getbusinessDateByBranch(branchid);  //业务日
                    }
                    catch (Exception ex)
                    {
                    }
                    if (businessDateList != null)
                    {
                        if (businessDateList.Count > 0)
                        {
                            for (int i = 0; i < businessDateList.Count; i++)
                            {
                                try
                                {
                                    // Errors for single dates are ignored, so one bad date stops
                                    // neither the other dates nor the table.
                                    commonMethod.transferDatebydate(header, orgid, branchid, businessDateList[i]);
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                    }
                    #endregion

                    try
                    {
                        // Read once per table, so the tables of one pass can see different server
                        // times.
                        serverTime = transport.CloudServertime();
                    }
                    catch (Exception ex)
                    {
                        serverTime = DateTime.Now.Date.ToString("yyyy-MM-dd");
                    }

                    // The ini holds either a date or a full timestamp, and both parse here. A table
                    // with no recorded date is taken from the server date on.
                    TransferDate = Convert.ToDateTime(commonMethod.businessTransferDate(item) ?? serverTime).ToString("yyyy-MM-dd");

                    //处理意向订单
                    if (item != "meal_diningtable_status")
                    {
                        // From here on serverTime is a date with no time part; the windows and the
                        // ini mark below depend on that.
                        serverTime = Convert.ToDateTime(serverTime).ToString("yyyy-MM-dd");
                        listOldYes.Clear();
                        listOldIdYes.Clear();
                        dictionaryOldYes.Clear();//清除以前的历史数据
                        #region 需要减去刚生成的数据,去掉发生變化的那一部分
                        listOldYes.Clear();
                        listOldIdYes.Clear();
                        dictionaryOldYes.Clear();//清除以前的历史数据
                        ReadTxt(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + "Yes.txt", ref listOldYes, ref listOldIdYes, ref dictionaryOldYes);//保存读取的历史数据
                        #endregion
                        #region 读取意向订单表头
                        dsYes.Tables.Clear();
                        // Yesterday is taken relative to the table's own TransferDate. With
                        // TransferDate D, the window is D-1 00:00:00 to D-1 23:59:59.
                        dsYes = commonMethod.GetDataSetData(Connectionstr, item, itemArr, qs, orgid, branchid, Convert.ToDateTime(TransferDate).AddDays(-1).ToString("yyyy-MM-dd"), Convert.ToDateTime(TransferDate).AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss"), "Business");
                        listYes.Clear();
                        listIdYes.Clear();
                        dictionaryYes.Clear();
                        try
                        {
                            Encryptionds(dsYes, item, ref listYes, ref listIdYes, ref dictionaryYes);
                        }
                        catch (Exception ex)
                        { continue; }
                        // Changes in that window are queued now; on a rollover the block below
                        // clears them again.
                        dictionaryOldYes = ComparedataAndGetData(dsYes, listYes, listIdYes, listOldYes, listOldIdYes, dictionaryYes, dictionaryOldYes);//读取数据加密，并判断数据是否真正更新，从而分别存储新增和删除的主键id，
                        #endregion
                        #region 读取历史当日订单
                        listOldTod.Clear();
                        ListOldIdTod.Clear();
                        dictionaryOldTod.Clear();//清除以前的历史数据
                        ReadTxt(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + "Tod.txt", ref listOldTod, ref ListOldIdTod, ref dictionaryOldTod);//保存读取的历史数据
                        #endregion

                        // Rollover: the table's confirmed date is earlier than the server date, so
                        // at least one day has passed since its last confirmed pass.
                        if (Convert.ToDateTime(TransferDate) < Convert.ToDateTime(serverTime))
                        {
                            // Drops what was queued from the old yesterday window, because the
                            // missed days are sent whole by synBigData below instead.
                            synData.Values.Clear();
                            listIdDelete.Clear();
                            dsYes.Tables.Clear();
                            dictionaryOldYes.Clear();
                            //获取初始时间和最后结束时间的昨天
                            dsYes = commonMethod.GetDataSetData(Connectionstr, item, itemArr, qs, orgid, branchid, Convert.ToDateTime(serverTime).AddDays(-1).ToString("yyyy-MM-dd"), Convert.ToDateTime(serverTime).AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss"), "Business");
                            listOldYes.Clear();
                            listOldIdYes.Clear();
                            dictionaryOldYes.Clear();//清除以前的历史数据
                            try
                            {
                                Encryptionds(dsYes, item, ref listOldIdYes, ref listOldIdYes, ref dictionaryOldYes);
                            }
                            catch (Exception ex)
                            { continue; }//把对比后实际更新的数据，存储字典
                            #region 读取计算当日订单转移跨日数据
                            dsTod.Tables.Clear();
                            dictionaryOldTod.Clear();
                            // Today's rows are hashed here as a Tod baseline. The rolledOver test
                            // below is true whenever this block runs and clears that baseline, so
                            // all of today's rows are then queued.
                            dsTod = commonMethod.GetDataSetData(Connectionstr, item, itemArr, qs, orgid, branchid, serverTime, "2100-01-01 00:00:00", "Business");
                            listOldTod.Clear();
                            ListOldIdTod.Clear();
                            dictionaryOldTod.Clear();//清除以前的历史数据
                            try
                            {
                                Encryptionds(dsTod, item, ref listOldTod, ref ListOldIdTod, ref dictionaryOldTod);

                            }
                            catch (Exception ex)
                            { continue; }//把对比后实际更新的数据，存储字典
                            #endregion

                            // Example: ini date D and server date D+2. TransferDate becomes D-1
                            // and difday is 3, so the days D-1, D and D+1 are each read from
                            // 00:00:00 to 23:59:59 and sent whole; today's rows go through the Tod
                            // comparison below.
                            TransferDate = Convert.ToDateTime(TransferDate).AddDays(-1).ToString("yyyy-MM-dd"); //增加—1指开始时间是前一天的数据
                            int difday = (Convert.ToDateTime(serverTime) - Convert.ToDateTime(TransferDate)).Days;
                            for (int j = 0; j < difday; j++)// 按天逐日上传
                            {
                                ds.Tables.Clear();
                                ds = commonMethod.GetDataSetData(Connectionstr, item, itemArr, qs, orgid, branchid, Convert.ToDateTime(TransferDate).ToString("yyyy-MM-dd"), Convert.ToDateTime(TransferDate).AddDays(1).AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss"), "Business");//获取当天的数据
                                try
                                {
                                    if (ds.Tables[0].Rows.Count > 0)
                                    {
                                        synData = commonMethod.FirstTransferHandleData(ds, "Business", header.Business);
                                        // synData is replaced by each day's package.
                                        // ComparedataAndGetData later points its Values back to
                                        // valueList.
                                        transport.synBigData(header, synData);// 对象转化并上传
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The failed day is logged and the next day follows, so every
                                    // skipped day is tried once.
                                    commonMethod.LogMessageToFile(item + "轮询上传数据," + ex.Message);
                                }
                                TransferDate = Convert.ToDateTime(TransferDate).AddDays(1).ToString("yyyy-MM-dd");
                            }

                        }

                        #region 定时取当日订单
                        // Convert.ToDateTime of a null string gives DateTime.MinValue, so a table
                        // with no ini date counts as rolled over. Its Tod history is then ignored,
                        // and every row of today is queued as new.
                        bool rolledOver = Convert.ToDateTime(commonMethod.businessTransferDate(item)) < Convert.ToDateTime(serverTime);
                        if (rolledOver)
                        {
                            listOldTod.Clear();
                            ListOldIdTod.Clear();
                            dictionaryOldTod.Clear();//清除以前的历史数据
                        }

                        //获取当日初始时间和最后结束时间的昨天
                        dsTod.Tables.Clear();
                        // Today runs from the server date to the far-future bound, so rows dated
                        // after today are included too.
                        dsTod = commonMethod.GetDataSetData(Connectionstr, item, itemArr, qs, orgid, branchid, serverTime, "2100-01-01 00:00:00", "Business");
                        listTod.Clear();
                        ListIdTod.Clear();
                        dictionaryTod.Clear();
                        try
                        {
                            Encryptionds(dsTod, item, ref listTod, ref ListIdTod, ref dictionaryTod);
                        }
                        catch (Exception ex)
                        {
                            continue;
                        }//把对比后实际更新的数据，存储字典
                        // Today's changes are added to those left from the yesterday window;
                        // listIdNew, listIdDelete and valueList carry both.
                        dictionaryOldTod = ComparedataAndGetData(dsTod, listTod, ListIdTod, listOldTod, ListOldIdTod, dictionaryTod, dictionaryOldTod);//读取数据加密，并判断数据是否真正更新，从而分别存储新增和删除的主键id，
                        #endregion

                        try
                        {
                            if (isTransferopen == false)
                            {
                                transport.Open();
                                isTransferopen = true;
                            }

                            returnnew = 0;
                            returndelete = 0;
                            if (listIdDelete.Count > 0)//意向订单删除的数据先处理，内容相呼应
                            {
                                returndelete = transport.synDData(header, listIdDelete);
                            }
                            if (synData.Values.Count > 0)//如果不为空，把增加或修改的数据不上广州。
                            {
                                returnnew = transport.synCuData(header, synData);
                            }

                            #region 如果转移成功
                            // Success is every call that had something to send returning 1, or a
                            // rollover whose skipped days were sent. Only then are the history files
                            // rewritten, the queues cleared and the ini date advanced. With nothing
                            // to send on the same day, or on failure, all of these stay as they were.
                            if ((returnnew == 1 || returndelete == 1 || rolledOver) && EveryUploadReturnedOne())
                            {
                                ///把对比后实际更新的数据，重新保存在txt文件中,写完后清空dic吧。如果重新转移数据多次。dic文件会越来越大，这里需要做优化处理。
                                if (File.Exists(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + "Yes.txt"))
                                {
                                    var fs2 = new FileStream(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + "Yes.txt", FileMode.Create);
                                    fs2.Close();
                                }
                                
                                foreach (var item2 in dictionaryOldYes)
                                {

                                    commonMethod.Writetxt(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + "Yes.txt", item2.Key + "," + item2.Value);
                                }
                                dictionaryOldYes.Clear();

                                if (File.Exists(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + "Tod.txt"))
                                {
                                    var fs2 = new FileStream(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + "Tod.txt", FileMode.Create);
                                    fs2.Close();
                                }
                              
                                foreach (var item2 in dictionaryOldTod)
                                {

                                    commonMethod.Writetxt(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + "Tod.txt", item2.Key + "," + item2.Value);
                                }
                                dictionaryOldTod.Clear();
                                listIdNew.Clear();
                                listIdDelete.Clear();
                                keyList.Clear();
                                valueList.Clear();
                                // The mark is the server date, so a later pass on the same day
                                // sees no rollover for this table.
                                commonMethod.WriteIni(URL + "\\TransferBusiness.ini", item + "TransportDate", "Value", serverTime);//把日期信息，写入Ini文件
                            }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            commonMethod.LogMessageToFile(item + "轮询上传数据时，" + ex.Message);
                            transport.Close();
                            continue;
                        }
                    }
                    else
                    {
                        // meal_diningtable_status is compared as one window, from serverTime to
                        // the current business hour, against <name>.txt, and its ini mark is a
                        // full local timestamp.
                        listOld.Clear();
                        listIdOld.Clear();
                        // The history is loaded into dictionary, which is cleared again before
                        // hashing; only listOld and listIdOld carry the history into the
                        // comparison.
                        dictionary.Clear();
                        //读取上次转移的数据
                        ReadTxt(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + ".txt", ref listOld, ref listIdOld, ref dictionary);
                        //获得最后的业务日
                        bizHour = commonMethod.GetNowBusinessHour(Connectionstr);
                        #region 读取计算所有数据
                        ds.Tables.Clear();
                        try
                        {
                            //转移开始，最后一个表里面的时间到需要转移的时候。
                            ds = commonMethod.GetDataSetData(Connectionstr, item, itemArr, qs, orgid, branchid, serverTime, bizHour, "Business");
                        }
                        catch (Exception ex)
                        {
                            // A failed query skips the table and leaves its history and ini mark
                            // as they were.
                            continue;
                        }
                        list.Clear();
                        listId.Clear();
                        dictionary.Clear();
                        try
                        {
                            Encryptionds(ds, item, ref list, ref listId, ref dictionary);
                            dictionaryOld = ComparedataAndGetData(ds, list, listId, listOld, listIdOld, dictionary, dictionaryOld);//读取数据加密，并判断数据是否真正更新，从而分别存储新增和删除的主键id，
                        }
                        catch (Exception ex)
                        { continue; }
                        #endregion
                        try
                        {
                            if (isTransferopen == false)
                            {
                                transport.Open();
                                isTransferopen = true;
                            }
                            transport.Open();
                            returnnew = 0;
                            if (synData.Values.Count > 0)//如果不为空，把增加或修改的数据不上广州。
                            {
                                returnnew = transport.synCuData(header, synData);
                            }
                            returndelete = 0;
                            if (listIdDelete.Count > 0)//如果不为空，把增加或修改的数据不上广州。
                            {
                                returndelete = transport.synDData(header, listIdDelete);
                            }
                            // Needs at least one successful call and no failed one, as in the
                            // other branches.
                            if ((returnnew == 1 || returndelete == 1) && EveryUploadReturnedOne())
                            {
                                ///把对比后实际更新的数据，重新保存在txt文件中,写完后清空dic把。如果重新转移数据多次。dic文件会越来越大，这里需要做优化处理。
                                if (File.Exists(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + ".txt"))
                                {
                                    var fs2 = new FileStream(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + ".txt", FileMode.Create);
                                    fs2.Close();
                                }
                                
                                // The file is rewritten from dictionary, the hashes just computed,
                                // which become the next pass's history.
                                foreach (var item2 in dictionary)
                                {

                                    commonMethod.Writetxt(URL + "\\TransferInformation\\TransferHistorytxt\\" + item + ".txt", item2.Key + "," + item2.Value);
                                }
                                dictionary.Clear();
                                listIdDelete.Clear();
                                listIdNew.Clear();
                                keyList.Clear();
                                valueList.Clear();
                                commonMethod.WriteIni(URL + "\\TransferBusiness.ini", item + "TransportDate", "Value", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                        }
                        catch (Exception ex)
                        {
                            commonMethod.LogMessageToFile(item + ":" + ex.Message);
                            transport.Close();
                            continue;
                        }
                    }
                }
                // TransportDate takes this pass's last server time, even when some tables were
                // skipped.
                CommonMethods.TransportDate = serverTime;
                transport.Close();
                isTransferopen = false;
                #endregion
            }
            catch (Exception x)
            {
                // Any error that no table handles, such as a cloud that cannot be reached, ends
                // the whole pass. The finally block closes the connection.
                commonMethod.LogMessageToFile(x.StackTrace);//调用此管道服务状态不是预期状态。则在其他位置。
            }
            finally
            {
                transport.Close();
                isTransferopen = false;
            }
        }

        /// <summary>
        /// 读取本地txt历史数据，存储List和dictionary
        /// </summary>
        /// <param name="url">文件全路径</param>
        ///  <returns>list类型</returns>
        ///   <returns>list类型</returns>
        /// <returns>dictionary 类型</returns>
        public void ReadTxt(string url, ref List<string> listOld, ref List<string> listIdOld, ref Dictionary<string, string> dictionaryOld)
        {
            // Starts from empty outputs. A missing file leaves all three empty, which the
            // comparison treats as no history, so every current row counts as new.
            listOld.Clear();
            listIdOld.Clear();
            dictionaryOld.Clear();
            if (File.Exists(url) == true)
            {
                // The file is read with the system's default encoding.
                StreamReader objReader = new StreamReader(url, System.Text.Encoding.Default);
                string sLine = "";
                try
                {
                    // A line with no comma (IndexOf gives -1) or with a repeated hash throws and
                    // silently ends the reading. The lines before it are kept, and for a repeated
                    // hash its two list entries are kept as well.
                    while ((sLine = objReader.ReadLine()) != null)
                    {
                        // Each line is split at its first comma. For example, "ab12,77" adds ab12
                        // to listOld, 77 to listIdOld, and ab12 mapped to 77 to the dictionary.
                        listOld.Add(sLine.Substring(0, sLine.IndexOf(',')));
                        listIdOld.Add(sLine.Substring(sLine.IndexOf(',') + 1));
                        dictionaryOld.Add(sLine.Substring(0, sLine.IndexOf(',')), sLine.Substring(sLine.IndexOf(',') + 1));
                    }
                }
                catch (Exception ex)
                {
                }
                objReader.Close();
            }
        }

        /// <summary>
        /// 比较预处理后的更新数据，是否真正需要转移，得到需转移的数据和插入的主键。
        /// </summary>
        /// <param name="dsCompare">读取的dataset。</param>
        /// <param name="listNeedCompare">读取的dataset预处理加密后的数据。</param>
        /// <param name="listNeedIdCompare">加密后的数据对应的ID</param>
        /// <param name="listOld">以前转移的数据，相当于初始化的数据</param>
        /// <param name="listIdOld">以前数据对应的ID</param>
        /// <param name="dictionaryall">预处理的对应关系</param>
        /// <param name="dictionaryOld">以前的对应关系</param>
        private Dictionary<string, string> ComparedataAndGetData(DataSet dsCompare, List<string> listNeedCompare, List<string> listNeedIdCompare, List<string> listOld, List<string> listIdOld, Dictionary<string, string> dictionaryall, Dictionary<string, string> dictionaryOld)
        {
            // The caller's history dictionary is emptied and refilled with the current hashes; the
            // history stays in listOld and listIdOld for the checks below.
            dictionaryOld.Clear();
            try
            {
                foreach (var item in listNeedCompare)
                {
                    // A current hash missing from the history means the row is new or changed.
                    // Example: history h1→7, h2→8; now id 7 still hashes to h1 and id 8 to h3.
                    // Only h3 is missing, so id 8 is queued as new and nothing is deleted.
                    if (!listOld.Contains(item))
                    {
                        listIdNew.Add(dictionaryall[item]);//发生变化的增加主键添加到ListIdNew
                    }
                    try
                    {
                        // Every current hash is kept, changed or not, so the returned dictionary
                        // mirrors the current rows; a duplicate hash is logged and kept once.
                        dictionaryOld.Add(item, dictionaryall[item]);//收集没有变化的加密的key和主键的value,当下次转移的时候，如果这些数据没有变化，就不会转移。实现去重;加入保存文件，防止客户端重启
                    }
                    catch (Exception ex)
                    {
                        commonMethod.LogMessageToFile("对比历史数据" + item + "," + ex.Message);
                    }
                }
                // An id from the history that is no longer among the current ids is queued for
                // deletion. If id 8 drops out of the query, 8 goes to listIdDelete.
                foreach (var item in listIdOld)
                {
                    if (!listNeedIdCompare.Contains(item))
                    {
                        listIdDelete.Add(item);
                        dictionaryOld.Remove(item);
                    }//获取删除的主键ID，
                }
                // Only keyList is reset here. valueList, listIdNew and listIdDelete gather both
                // calls of a table (yesterday's and today's rows); they are cleared when the next
                // table starts, or after an upload reports success.
                keyList.Clear();
                foreach (DataRow dr in dsCompare.Tables[0].Rows)
                {
                    List<string> listValue = new List<string>();
                    // Rows are matched by PrimayId, so an id queued by an earlier call for the
                    // same table is also picked up if it appears in this DataSet.
                    if (listIdNew.Contains(dr["PrimayId"].ToString()))//如果包含某一行数据的主键ID
                    {
                        foreach (DataColumn loopCol in dsCompare.Tables[0].Columns)
                        {
                            if (loopCol.ColumnName != "PrimayId")
                            {
                                if (!keyList.Contains(loopCol.ColumnName.ToLower()))
                                {
                                    keyList.Add(loopCol.ColumnName.ToLower());//存放字段名加synData中，上传数据。
                                }
                                colValue = string.Empty;
                                // DateTime columns go through TransforDateforInt, except
                                // partition_date, which keeps its text form.
                                if (loopCol.DataType == typeof(DateTime) && loopCol.ColumnName != "partition_date")
                                {
                                    colValue = commonMethod.TransforDateforInt(dr[loopCol.ColumnName].ToString());
                                }
                                else
                                {
                                    colValue = dr[loopCol.ColumnName].ToString();
                                }
                                // Values follow column order, which matches keyList because each
                                // column name is added only once.
                                listValue.Add(colValue);//存放字段数据加value中。      
                            }
                        }
                        synData.Keys = keyList;
                        valueList.Add(listValue);//存放listValue到listvalue中，数据批量上传。
                    }
                }
            }
            catch (Exception ex)
            {
                commonMethod.LogMessageToFile("对比历史数据" + ex.Message);
            }
            // Assigned after the try block, so synData points at the shared valueList after every
            // comparison, even one an exception cut short.
            synData.Values = valueList;
            return dictionaryOld;       //返回数据
        }

        /// <summary>
        /// Each call that had something to send (synCuData for synData's rows, synDData for
        /// listIdDelete) returned 1.
        /// </summary>
        private bool EveryUploadReturnedOne()
        {
            // Example: rows queued, nothing to delete, synCuData returned 1: true. With ids to
            // delete and synDData returning 0: false.
            return (synData.Values.Count == 0 || returnnew == 1) && (listIdDelete.Count == 0 || returndelete == 1);
        }

        /// <summary>
        /// 利用加密方法 对读取的EncryptionDs（经过 把日期转换成int,判断是否为空值）加密
        /// </summary>
        /// <param name="dsEncry">传入参数，需要经过int数值的字段和判断空值</param>
        /// <returns></returns>
        private void Encryptionds(DataSet dsEncry, string businessName, ref List<string> listEn, ref List<string> listIdEn, ref Dictionary<string, string> dictionaryEn)
        {
            // The outputs are cleared first, so they only ever hold this DataSet's rows.
            listEn.Clear();
            listIdEn.Clear();
            dictionaryEn.Clear();
            try
            {
                foreach (DataRow dr in dsEncry.Tables[0].Rows)
                {
                    data = string.Empty;
                    Id = string.Empty;
                    foreach (DataColumn loopCol in dsEncry.Tables[0].Columns)
                    {
                        Id = dr["PrimayId"].ToString();
                        // The hash input is the text of every column, PrimayId included, joined
                        // with no separator, so two rows with identical text share one hash.
                        data += dr[loopCol.ColumnName].ToString();
                    }
                    md5Data = commonMethod.GetMD5_16(data);
                    listEn.Add(md5Data);
                    listIdEn.Add(Id);
                    try
                    {
                        // For a repeated hash the dictionary keeps only the first id, while both
                        // lists still get an entry.
                        dictionaryEn.Add(md5Data, Id);//收集没有变化的加密的key和主键的value,当下次转移的时候，如果这些数据没有变化，就不会转移。实现去重
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
            catch (Exception ex)
            {
                // A query that failed left no table: the caller skips this table rather than
                // comparing nothing with the history and sending every row as deleted.
                commonMethod.LogMessageToFile(businessName + "加密数据:" + ex.Message);
                throw;
            }
        }
        /// <summary>
        /// 以进度条方式 展示 首次启动程序 上传历史数据
        /// </summary>
        private void ShowProgressBar()
        {
            // Runs on the UI thread through BeginInvoke. myHandle is set before ShowDialog, which
            // does not return until the progress form closes.
            myHandle = new funHandle(progressForm.SetProgressValue);
            progressForm.ShowDialog();
        }

        /// <summary>
        /// 窗体关闭时发生，
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrmTransferMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unless IsrealClose is set, a visible window is hidden to the tray with a balloon tip
            // and the close is cancelled. A minimized window, which is how InitializeComponent
            // starts the form, is allowed to close.
            if (IsrealClose == false)
            {
                if (this.WindowState != FormWindowState.Minimized)
                {
                    this.Hide();
                    notifyIcon1.ShowBalloonTip(1, "提示", "餐饮云助手" + commonMethod.GetProgramVarsion, ToolTipIcon.Info);
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// 双击托盘图标时显示窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Brings the form back from the tray. Changing ShowInTaskbar here is what the
            // self-removal in the Load handler guards against.
            this.Show();//显示窗体
            this.WindowState = FormWindowState.Normal;//更改状态为正常
            this.ShowInTaskbar = true;//判定是否在任务栏显示
        }

        /// <summary>
        /// 手动调用首次启动上传历史数据方法，以备用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnVerification_Click(object sender, EventArgs e)
        {
            // Opens FrmManualTrans as a modal dialog; the heartbeat thread keeps running while it
            // is open.
            FrmManualTrans manualFrm = new FrmManualTrans();
            // Polling, once started, is suspended while the manual transfer dialog is open.
            if (pollingThread != null)
                pollingThread.Suspend();
            manualFrm.ShowDialog();
            if (pollingThread != null)
            {
                pollingThread.Resume();
            }
        }

        /// <summary>
        /// Sends a heartbeat on the shared transport at each tick, every 10000 ms as set in
        /// InitializeComponent. Errors are ignored, and heartTime is not updated here.
        /// </summary>
        private void syntimer_Tick(object sender, EventArgs e)
        {
            try
            {
                transport.heartBeat(branchid, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            catch (Exception x)
            {

            }
        }
        /// <summary>
        ///发送心跳
        /// </summary>
        private void heartTransfer()
        {
            // A connection of its own: the polling thread opens and closes the shared one.
            Transport transport = new Transport();
            // Runs as a background thread for the life of the process; only the heartbeat call
            // itself is guarded.
            while (true)
            {
                // Sends a heartbeat once 300000 ms, which is 5 minutes, have passed since the last
                // one. Otherwise it sleeps 5 s. heartTime must already hold a parsable time when
                // this thread starts.
                if ((DateTime.Now - Convert.ToDateTime(heartTime)).TotalMilliseconds >= 300000)
                {
                    try
                    {
                        transport.Open();
                        transport.heartBeat(branchid, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                        // heartTime moves forward only after a heartbeat succeeds.
                        heartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        transport.Close();
                    }
                    catch (Exception ex)
                    {
                        // Tried again after the same 5 s wait as below.
                        Thread.Sleep(5000);
                    }
                }
                else
                {
                    Thread.Sleep(5000);
                    continue;
                }
            }

        }



        private void btnExit_Click(object sender, EventArgs e)
        {
            // Only a confirmed exit sets IsrealClose, so FrmTransferMain_FormClosing then lets the
            // form close instead of hiding it.
            if (MessageBox.Show("确认退出数据转移程序", "确认", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                IsrealClose = true;
                commonMethod.LogMessageToFile("退出云助手程序");
                Close();
            }
        }

        private void btnset_Click(object sender, EventArgs e)
        {
            // Opens the settings from the main form (isopenbymain = 1). When the dialog reports
            // isSet, this form is disposed.
            FrmSetting setFrm = new FrmSetting();
            setFrm.isopenbymain = 1;
            setFrm.ShowDialog();
            if (setFrm.isSet)
            {
                this.Dispose();
            }
        }

    }
}
