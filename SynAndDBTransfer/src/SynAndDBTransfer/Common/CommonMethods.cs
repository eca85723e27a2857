/*
 * Moves rows from a local SQL Server database to a Thrift service and keeps the settings and logs
 * that this needs. Queries fill DataSets through SqlHelper. FirstTransferHandleData turns their
 * rows into SynData keyed by column position, with epoch-second timestamps. transferDatebydate,
 * TransfertxtManual and CommonTransrertxt then push that data or whole files through a Transport
 * that is opened, used and closed. Settings come from the app config connection string and from
 * INI and XML files next to the executable. Most failures are appended to log.txt and turned into
 * empty or default results. The instance fields synData, keyList, valueList and qs are shared, so
 * calls on one instance overwrite each other's buffers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using SynAndDBTransfer.DAL;
using System.Data;
using Thrift.Protocol;
using com.lannezo.thrift;
using Thrift;
using System.Windows.Forms;
using SynAndDBTransfer.UpdateAuto;
using System.Configuration;
using System.Net;
using System.Security.Cryptography;
using AuToUpdate;

namespace SynAndDBTransfer.Common
{
    /// <summary>
    /// The static members read configuration files. The instance members log through
    /// LogMessageToFile and share the transfer buffers declared near the end of the class.
    /// </summary>
    public class CommonMethods
    {
        public static string ConnectionStr
        {
            get
            {
                try
                {
                    // If the named entry is absent, the indexer yields null and reading
                    // ConnectionString throws. The catch turns that into an empty string, which
                    // later SqlHelper calls then fail on.
                    return ConfigurationManager.ConnectionStrings["SynAndDBTransfer.Properties.Settings.SunriseConnectionString"].ConnectionString;
                }
                catch
                {
                    return "";
                }
            }
        }

        #region 获取业务组营业状态
        /// <summary>
        /// Returns column 0 of the active BusinessHours row whose daily window, with start in
        /// column 4 and end in column 5, contains the current time. Rows are checked in query
        /// order, so when several match, the last one wins. If none match or the query fails, the
        /// result is an empty string.
        /// </summary>
        public string GetNowBusinessHour(string Connectionstr)
        {
            string businessgroupid = string.Empty;
            try
            {
                string selectSqlstr = "SELECT * FROM dbo.BusinessHours WHERE IsInActive=0";
                DataSet dsBusinessHour = new DataSet();
                string[] dtName = new string[0];
                SqlHelper.FillDataset(Connectionstr, System.Data.CommandType.Text, selectSqlstr, dsBusinessHour, dtName);
                // Formatting and reparsing drops the fractional seconds, so the window checks
                // compare whole seconds.
                DateTime datetimenow = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                string dateView = DateTime.Now.ToString("yyyy-MM-dd");
                foreach (DataRow dr in dsBusinessHour.Tables[0].Rows)
                {
                    // Both times of day are pinned to today's date so that they compare against
                    // now on the same day.
                    DateTime datetimeview1 = Convert.ToDateTime(dateView + " " + dr.ItemArray[4].ToString());
                    DateTime datetimeview2 = Convert.ToDateTime(dateView + " " + dr.ItemArray[5].ToString());
                    // Example: start 22:00 and end 06:00 gives start > end. Now at 23:30 matches
                    // the first test, 05:00 matches the second, and 12:00 matches neither.
                    if (datetimeview1 > datetimeview2)
                    {
                        // A period across midnight: from its start to midnight, or from midnight to its end.
                        if (datetimenow.CompareTo(datetimeview1) >= 0 || datetimenow.CompareTo(datetimeview2) < 0)
                        {
                            businessgroupid = dr.ItemArray[0].ToString();
                        }
                    }
                    else if (datetimeview1 < datetimeview2)
                    {
                        // The window is half-open. For 11:00–14:00, now at 11:00 matches but 14:00
                        // does not.
                        if (datetimenow.CompareTo(datetimeview1) >= 0 && datetimenow.CompareTo(datetimeview2) < 0)
                        {
                            businessgroupid = dr.ItemArray[0].ToString();
                        }
                    }
                    else
                    {
                        // An equal start and end is treated as a round-the-clock period and always
                        // matches.
                        businessgroupid = dr.ItemArray[0].ToString();
                    }
                }
                return businessgroupid;
            }
            catch (Exception ex)
            {
                LogMessageToFile("GetNowBusinessHour:" + ex.ToString());
                return businessgroupid;
            }
        } 
        #endregion

        #region 写入txt文件
        /// <summary>
        /// 写txt文件
        /// </summary>
        /// <param name="url">全路径</param>
        /// <param name="str">字符串</param>
        public void Writetxt(string url, string str)
        {
            try
            {
                FileStream fs;
                // A new file is created for writing, and an existing one is appended to. Each call
                // therefore adds one CRLF-terminated line.
                if (!File.Exists(url))
                {
                    fs = new FileStream(url, FileMode.Create, FileAccess.Write);
                }
                else
                {
                    fs = new FileStream(url, FileMode.Append);
                }

                StreamWriter sw = new StreamWriter(fs);
                //开始写入
                sw.Write(str + "\r\n");
                //清空缓冲区
                sw.Flush();
                //关闭流
                sw.Close();
                fs.Close();
            }
            catch (Exception ex)
            {
                // Errors are only logged, so callers cannot tell whether the line was written.
                LogMessageToFile("Writetxt:" + ex.ToString());
            }
        }
        #endregion

        #region 写入Ini文件
        /// <summary>
        /// 写Ini文件
        /// </summary>
        /// <param name="url">全路径</param>
        /// <param name="businessName">节名</param>
        /// <param name="key">键</param>
        /// <param name="value">值</param>
        public void WriteIni(string url, string businessName, string key, string value)
        {
            try
            {
                // Creates an empty file first so that INIWriteValue has an existing file to write
                // the key into.
                if (!File.Exists(url))
                {
                    FileStream fs = new FileStream(url, FileMode.Create, FileAccess.Write);
                    fs.Close();
                }
                IniFiles.INIWriteValue(url, businessName, key, value);
            }
            catch (Exception ex)
            {
                LogMessageToFile("WriteIni:" + ex.ToString());
            }
        }
        #endregion

        #region 将MD5加密后获取16位方法
        public string GetMD5_16(string ConvertString)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            // Offset 4 and length 8 take the middle 8 of the 16 digest bytes. For example,
            // "AB-CD-…" has 23 characters with dashes and becomes 16 hex characters once the
            // dashes are removed. Input bytes use Encoding.Default, the machine's code page.
            string t2 = BitConverter.ToString(md5.ComputeHash(Encoding.Default.GetBytes(ConvertString)), 4, 8);
            t2 = t2.Replace("-", "");
            return t2.ToLower();
        } 
        #endregion


        #region 获取表的行(出入参dataset)
        /// <summary>
        /// 获取表的行(出入参dataset)
        /// </summary>
        public DataSet GetDataSetData(string cnn, string businessName, string[] dtName, string qs, string orgid, string branchid, string param1, string param2, string type)
        {

            // On failure this empty DataSet is returned with no tables, so callers test
            // Tables.Count before touching Tables[0].
            DataSet ds = new DataSet();
            ds.Tables.Clear();
            try
            {

                // A "Business" query fills {0}–{3} with org id, branch id and the start and end of
                // the period. Every table except meal_bill also gets a {4} chosen by database
                // version.
                if (type == "Business")
                {

                    if (businessName == "meal_bill")
                    {
                        qs = string.Format(qs, orgid, branchid, param1, param2);
                    }
                    else
                    {
                        // If GetDatabaseVersion returns an empty string, Substring(0, 2) throws.
                        // The catch logs it and the empty DataSet is returned.
                        string DatabaseVersion = GetDatabaseVersion().Substring(0, 2).ToLower();
                        if (DatabaseVersion == "kc")
                        {
                            // A "kc" database receives the literal 0.00 in {4}; any other receives
                            // the column name PricePromotionDis.
                            qs = string.Format(qs, orgid, branchid, param1, param2, "0.00");
                        }
                        else
                        {
                            qs = string.Format(qs, orgid, branchid, param1, param2, "PricePromotionDis");
                        }
                    }


                }
                else if (type == "Base")
                {
                    // "Base" queries take only org and branch ids. Any other type runs qs
                    // unformatted.
                    qs = string.Format(qs, orgid, branchid);
                }
                SqlHelper.FillDataset(cnn, System.Data.CommandType.Text, qs, ds, dtName);

            }
            catch (Exception ex)
            {
                LogMessageToFile("GetDataSetData:" + ex.ToString());
            }
            return ds;
        }


        #endregion

        #region  获取检验码
        public DataSet GetVerifitionCode(string param, string con)
        {
            DataSet ds = new DataSet();
            try
            {
                // Doubling single quotes keeps param inside the SQL string literal, and null is
                // treated as empty text.
                string strSql = "SELECT ParamValue FROM dbo.HotelEnvironmentSettings WHERE ParamCode='" + (param ?? string.Empty).Replace("'", "''") + "'";
                string[] dtName = new string[0];
                SqlHelper.FillDataset(con, CommandType.Text, strSql, ds, dtName);
                return ds;
            }
            catch (Exception ex)
            {
                LogMessageToFile("GetVerifitionCode:" + ex.ToString());
                return ds;
            }

        }

        #endregion


        #region 获取资料库版本
        /// <summary>
        /// 获取资料库版本
        /// </summary>
        public string GetDatabaseVersion()
        {
            try
            {
                string strSql = "SELECT ParamValue FROM dbo.HotelEnvironmentSettings WHERE ParamCode='DatabaseVersion'";
                // A missing row makes ExecuteScalar return null, so ToString throws and the catch
                // returns an empty string. This query always uses ConnectionStr, not a passed
                // connection.
                return SqlHelper.ExecuteScalar(ConnectionStr, CommandType.Text, strSql).ToString();
            }
            catch (Exception ex)
            {
                LogMessageToFile("GetDatabaseVersion:" + ex.ToString());
                return string.Empty;
            }
        }
        #endregion

        #region 获取分店名字
        /// <summary>
        /// 获取分店名
        /// </summary>
        public string GetBranchName ()
        {
            try
            {
                string strSql = "SELECT HotelName FROM dbo.HotelBaseInfo";
                // Only the first column of the first row is returned, whatever the table holds.
                return SqlHelper.ExecuteScalar(ConnectionStr, CommandType.Text, strSql).ToString();
            }
            catch (Exception ex)
            {
                LogMessageToFile("GetBranchName:" + ex.ToString());
                return string.Empty;
            }
        }

        #endregion

        #region 读取当前版本

        /// <summary>
        /// 读取当前版本
        /// </summary>
        public string GetProgramVarsion
        {
            get
            {
                try
                {
                    string mainAppPath = Application.StartupPath + "\\UpdateList.xml";
                    XmlFiles updaterXmlFiles = new XmlFiles(mainAppPath);
                    // On failure this property returns the exception message, whereas edition
                    // below returns an empty string.
                    return updaterXmlFiles.GetNodeValue("//Version");
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
        }
        #endregion   

        #region 将所有数据投影到MD5
        /// <summary>
        /// 将所有数据投影到MD5
        /// </summary>
        public Dictionary<string, string> EncryptiondsFirst(DataSet dsEncry)
        {
            // Maps a 16-character hash of each row of the first table to that row's PrimayId
            // value.
            Dictionary<string, string> md5Temp = new Dictionary<string, string>();

            string oldMD5 = string.Empty;
            string PrimaryId = string.Empty;
            try
            {
                foreach (DataRow dr in dsEncry.Tables[0].Rows)
                {
                    oldMD5 = string.Empty;
                    PrimaryId = string.Empty;
                    for (int i = 0; i < dr.ItemArray.Length; i++)
                    {
                        PrimaryId = dr["PrimayId"].ToString();
                        // Every column, PrimayId included, is concatenated with no separator
                        // before hashing.
                        oldMD5 += dr.ItemArray[i].ToString();
                    }
                    // The last hash computed is kept in the md5Data field.
                    md5Data = GetMD5_16(oldMD5);
                    try
                    {
                        // Identical rows give the same hash, and Add throws on the duplicate. The
                        // empty catch keeps the first row's id and carries on.
                        md5Temp.Add(md5Data, PrimaryId);
                    }
                    catch
                    { }
                }
            }
            catch (Exception ex)
            {
                LogMessageToFile("EncryptiondsFirst:" + ex.ToString());
            }
            return md5Temp;

        }
        #endregion

        #region 首次传输txt
        /// <summary>
        /// 首次、手动传输txt
        /// </summary>
        public void TransfertxtManual(Header header, string param1)
        {
            // For each table in CloudMap.QueryStr whose manualType is not "0", sends
            // TransferInformation\TransferByDatetxt\<table><param1>.txt in blocks of 9319 bytes.
            Transport transport = new Transport();

            foreach (string strTable in CloudMap.QueryStr.Keys)
            {
                if (CloudMap.ItemEx[strTable].manualType == "0")
                {

                    continue;

                }
                else
                {
                    // The transport is opened here for each table and closed in the finally, so
                    // every file gets its own connection.
                    transport.Open();
                    header.Business = strTable;
                    string url = Application.StartupPath + "\\TransferInformation\\TransferByDatetxt\\" + strTable + param1 + ".txt";

                    FileStream fs = null;
                    try
                    {
                        // FileMode.Open throws for a missing file. The catch logs it and the loop
                        // moves on to the next table.
                        fs = new FileStream(url, FileMode.Open);
                        FileBlock fileBlock = new FileBlock();
                        if (url == null || url == string.Empty)
                            return;
                        long offset = 0;
                        byte[] bytes = null;
                        int read = 0;
                        int pageSize = 9319;
                        if (offset > fs.Length)
                        {
                            return;
                        }

                        fs.Seek(offset, SeekOrigin.Begin);
                        // Example: a 20000-byte file goes as blocks at offset 0 (9319 bytes), 9319
                        // (9319 bytes) and 18638 (1362 bytes).
                        while (offset < fs.Length)
                        {
                            if (fs.Length - offset > pageSize)
                            {
                                bytes = new byte[pageSize];
                                read = fs.Read(bytes, 0, pageSize);
                            }
                            else
                            {
                                bytes = new byte[fs.Length - offset];
                                read = fs.Read(bytes, 0, Convert.ToInt32((fs.Length - offset))); //end
                            }
                            fileBlock.Content = bytes;
                            fileBlock.Offset = offset;
                            fileBlock.Length = read;
                            // The offset advances by the bytes actually read, and each block
                            // carries that starting offset and the whole file length.
                            offset += read;
                            fs.Seek(offset, SeekOrigin.Begin);
                            transport.submitFile(header, strTable + param1 + ".txt", fs.Length, fileBlock);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessageToFile("TransfertxtManual:" + ex.ToString());
                        // The finally still runs before the next table, closing the file and the
                        // transport.
                        continue;
                    }
                    finally
                    {
                        if (fs != null)
                            fs.Close();
                        transport.Close();
                    }
                }
            }

        }

        /// <summary>
        /// 自动、业务组传输txt
        /// </summary>
        public void TransfertxtAuto(Header header, string URL, string businessName)
        {
            try
            {
                // An exception escaping CommonTransrertxt, for example from transport.Open, is
                // logged here instead of reaching the caller.
                CommonTransrertxt(header, URL, businessName);
            }
            catch (Exception ex)
            {
                LogMessageToFile("TransfertxtAuto:" + ex.ToString());
            }
        }

        /// <summary>
        /// Runs the same block loop as TransfertxtManual, but with 4096-byte blocks, a given path,
        /// and businessName as the remote file name.
        /// </summary>
        private void CommonTransrertxt(Header header, string path, string businessName)
        {
            Transport transport = new Transport();
            // Open runs before the try, so if it fails the exception goes to the caller with
            // nothing yet to close.
            transport.Open();
            FileStream fs = null;
            try
            {
                fs = new FileStream(path, FileMode.Open);
                FileBlock fileBlock = new FileBlock();
                if (path == null || path == string.Empty)
                    return;
                long offset = 0;
                byte[] bytes = null;
                int read = 0;
                int pageSize = 4096;
                if (offset > fs.Length)
                {
                    return;
                }

                fs.Seek(offset, SeekOrigin.Begin);
                while (offset < fs.Length)
                {
                    if (fs.Length - offset > pageSize)
                    {
                        bytes = new byte[pageSize];
                        read = fs.Read(bytes, 0, pageSize);
                    }
                    else
                    {
                        bytes = new byte[fs.Length - offset];
                        read = fs.Read(bytes, 0, Convert.ToInt32((fs.Length - offset))); //end
                    }
                    fileBlock.Content = bytes;
                    fileBlock.Offset = offset;
                    fileBlock.Length = read;
                    offset += read;
                    fs.Seek(offset, SeekOrigin.Begin);
                    transport.submitFile(header, businessName, fs.Length, fileBlock);
                }
            }
            catch (Exception ex)
            {
                LogMessageToFile("CommonTransrertxt:" + ex.ToString());
            }
            finally
            {
                if (fs != null)
                    fs.Close();
                transport.Close();
            }
        }
        #endregion

        #region 时间转换为秒数
        /// <summary>
        /// 将时间转换为自1970年起的秒数（东八区）
        /// </summary>
        public string TransforDateforInt(string date)
        {
            // This "0" is returned when the date cannot be parsed.
            string seconds = "0";
            try
            {
                DateTime startTime = DateTime.Parse("1970-01-01 00:00:00");
                // An empty string stands for the current time, which also happens for a DBNull
                // date column read by FirstTransferHandleData.
                if (date == "")
                {
                    date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                }
                TimeSpan span = Convert.ToDateTime(date) - startTime;
                // The input is read as UTC+8 wall time, so eight hours are removed to get Unix
                // seconds. Eight hours past the start time gives "0", and one second later gives
                // "1".
                span -= TimeSpan.FromHours(8);
                // Splitting at '.' truncates any fractional seconds.
                seconds = span.TotalSeconds.ToString().Split('.')[0];
            }
            catch (Exception ex)
            {
                LogMessageToFile("TransforDateforInt:" + ex.ToString());
            }
            return seconds;
        }
        #endregion

        #region 获取IP信息

        /// <summary>
        /// 获取IP信息
        /// </summary>
        public static string IPAddress
        {
            get
            {
                try
                {
                    // Reads Value in section [IPAddress] of IpAddressOrPort.ini. On failure the
                    // exception message is returned in place of an address.
                    return IniFiles.INIGetStringValue(Application.StartupPath + "\\IpAddressOrPort.ini", "IPAddress", "Value", null);
                }
                catch (Exception e)
                {
                    return e.Message;
                }
            }
        }

        public string GetIpIniMessage(string key)
        {
            try
            {
                // The key argument names the INI section; the entry read is always Value.
                return IniFiles.INIGetStringValue(Application.StartupPath + "\\IpAddressOrPort.ini", key, "Value", null);
            }
            catch (Exception ex)
            {
                LogMessageToFile("GetIpIniMessage:" + ex.ToString());
                return string.Empty;
            }
        }

        #endregion

        #region 获取端口信息

        /// <summary>
        /// 获取端口信息
        /// </summary>
        public static int Port
        {
            get
            {
                try
                {
                    // Missing or non-numeric text makes int.Parse throw, and the port becomes 0.
                    return int.Parse(IniFiles.INIGetStringValue(Application.StartupPath + "\\IpAddressOrPort.ini", "Port", "Value", null));
                }
                catch
                {
                    return 0;
                }
            }
        }
        #endregion

        #region 获取程序版本

        public static string edition
        {
            get
            {
                try
                {
                    string mainAppPath = Application.StartupPath + "\\UpdateList.xml";
                    XmlFiles updaterXmlFiles = new XmlFiles(mainAppPath);
                    return updaterXmlFiles.GetNodeValue("//Version");
                }
                catch
                {
                    return "";
                }
            }
        }

        #endregion

        #region 获取传输时间信息
        public static string TransportDate
        {
            get
            {
                try
                {
                    return IniFiles.INIGetStringValue(Application.StartupPath + "\\TransferBusiness.ini", "TransportDate", "Value", null);
                }
                catch
                {
                    return "";
                }
            }

            set
            {
                try
                {
                    IniFiles.INIWriteValue(Application.StartupPath + "\\TransferBusiness.ini", "TransportDate", "Value", value);
                }
                catch
                {
                    throw;
                }
            }
        }

        public string businessTransferDate(string business)
        {
            try
            {
                // The section name is the business name plus "TransportDate", for example
                // [meal_billTransportDate].
                return IniFiles.INIGetStringValue(Application.StartupPath + "\\TransferBusiness.ini", business + "TransportDate", "Value", null);
            }
            catch (Exception ex)
            {
                LogMessageToFile("TransforDateforInt:" + ex.ToString());
                return string.Empty;
            }
        }
        #endregion

        #region 获取识别码
        /// <summary>
        /// 获取或设置识别码
        /// </summary>
        public static string IdentifyCode
        {
            get
            {
                try
                {
                    return IniFiles.INIGetStringValue(Application.StartupPath + "\\TransferBusiness.ini", "IdentifyCode", "Value", null);
                }
                catch
                {
                    // Unlike TransportDate, a read failure here reaches the caller.
                    throw;
                }
            }


            set
            {
                try
                {
                    IniFiles.INIWriteValue(Application.StartupPath + "\\TransferBusiness.ini", "IdentifyCode", "Value", value);
                }
                catch
                {
                    throw;
                }
            }
        }
        #endregion

        #region 记录日志
        //记录数据到指定文件 
        public void LogMessageToFile(string msg)
        {

            // The relative name resolves against the current working directory, and AppendText
            // creates the file if it is absent. Exceptions here are not caught, so they leave the
            // caller's catch block.
            StreamWriter sw = File.AppendText("log.txt");
            try
            {
                // Each line holds a quoted timestamp and a quoted message separated by a comma.
                string logLine = System.String.Format("{0:G},{1}", "\"" + System.DateTime.Now + "\"", "\"" + msg + "\""
                );
                sw.WriteLine(logLine);
            }
            finally
            {
                sw.Close();
            }
        }
        public void AutoLogMessageToFile(string msg)
        {

            // Writes the same line format as LogMessageToFile, but to Autolog.txt, which
            // MainUpdate uses.
            StreamWriter sw = File.AppendText("Autolog.txt");
            try
            {
                string logLine = System.String.Format("{0:G},{1}", "\"" + System.DateTime.Now + "\"", "\"" + msg + "\""
                );
                sw.WriteLine(logLine);
            }
            finally
            {
                sw.Close();
            }
        } 
        #endregion

        private string md5Data = "";
        /// <summary>
        /// A buffer shared by FirstTransferHandleData and transferDatebydate. transferDatebydate
        /// replaces it with a fresh SynData at the start and after each table.
        /// </summary>
        private SynData synData = new SynData();

       #region 首次包处理
       
        /// <summary>
        /// These lists are reused. A SynData returned earlier still points at them, so the next
        /// FirstTransferHandleData call clears and refills its content.
        /// </summary>
        List<string> keyList = new List<string>();
        List<List<string>> valueList = new List<List<string>>();
        string colValue = string.Empty;
        private string qs = "";

        /// <summary>
        /// 首次传输处理数据
        /// </summary>
        public SynData FirstTransferHandleData(DataSet ds,string type,string business)
        {
            // Keys are "1" to count, where count is the column count plus 2 for Business and plus
            // 1 otherwise. Example: 5 columns including PrimayId gives keys 1–7 for Business. The
            // rows then hold 4 values, two timestamps and "No", which is also 7.
            keyList.Clear();
            int count = ds.Tables[0].Columns.Count;
            if (type == "Business")
            {
                count += 2;
            }
            else
            {
                count += 1;
            }
            for (int index = 1; index <=count; index++)
            {
                keyList.Add(index.ToString());
            }
            synData.Keys = keyList;

            valueList.Clear();
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                List<string> oneRow = new List<string>();
                foreach (DataColumn dc in ds.Tables[0].Columns)
                {
                    // If reading a column throws, the empty catch drops that value, so the row
                    // ends up one shorter than the keys.
                    try
                    {
                        if (dc.ColumnName != "PrimayId")
                        {
                            colValue = string.Empty;

                            // DateTime columns other than partition_date become epoch-second
                            // strings. partition_date keeps its ToString text.
                            if ((dc.DataType == typeof(DateTime)) && (dc.ColumnName != "partition_date"))
                            {
                                colValue = TransforDateforInt(dr[dc.ColumnName].ToString());
                            }
                            else
                            {
                                colValue = dr[dc.ColumnName].ToString();
                            }
                            oneRow.Add(colValue);
                        }
                        else
                        {
                            continue;
                        }
                    }
                    catch (Exception)
                    { }

                }
                // The same current timestamp is appended twice to every row.
                string dateCV = TransforDateforInt(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                oneRow.Add(dateCV);
                oneRow.Add(dateCV);
                if (type == "Business")
                {
                    oneRow.Add("No");
                }
                synData.Keys = keyList;
                valueList.Add(oneRow);
            }
            synData.Values = valueList;
            return synData;
        }
 
        #endregion


        #region 按业务日传输
        /// <summary>
        /// 按业务日传输
        /// </summary>
        /// <param name="header">传输头</param>
        /// <param name="orgid">机构编号</param>
        /// <param name="branchid">分店编号</param>
        /// <param name="date">业务日</param>
        public void transferDatebydate(Header header,string orgid,string branchid, string date)
        {
            // One transport connection serves every table for the given day and is closed at the
            // end. An Open failure goes to the caller.
            Transport transport = new Transport();
            transport.Open();
            // synData is shared with the polling's rollover: start this day with none of its rows.
            synData = new SynData();
                DataSet ds = new DataSet();
                foreach (string strTable in CloudMap.QueryStr.Keys)
                {
                    if (CloudMap.ItemEx[strTable].manualType == "0")
                    {

                        continue;

                    }
                    string[] tableArray = new string[] { CloudMap.ItemEx[strTable].TableName };

                    // qs is overwritten for each table with its query template from CloudMap.
                    qs = CloudMap.QueryStr[strTable];
                    ds.Tables.Clear();
                    header.Date = date;
                    header.Business = strTable;
                    // The period runs from date to one second before the next day. If date holds a
                    // time of midnight, the end is 23:59:59 on the same day.
                    ds = GetDataSetData(ConnectionStr, strTable, tableArray, qs, orgid, branchid, date, Convert.ToDateTime(date).AddDays(1).AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss"), "Business");
                    //业务日投影,不是子表；查询失败时没有表，跳过该表
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        try
                        {
                            //首次
                            synData = FirstTransferHandleData(ds, "Business", header.Business);
                            transport.synBigData(header, synData);
                        }
                        catch (Exception ex)
                        {
                            LogMessageToFile(ex.Message);
                            continue;
                        }
                        finally
                        {
                            // Done with these rows: the call after the loop must not send them
                            // again, nor under another table's name.
                            synData = new SynData();
                        }
                    }
                }

                try
                {
                    header.Branchid = branchid;
                    // The request is sent only when synData holds values; Branchid is set just
                    // before.
                    if (synData.Values != null)
                        transport.synBigData(header, synData);
                }
                catch (Exception ex)
                {
                    LogMessageToFile(ex.Message);
                } 
                transport.Close();
        } 
        #endregion

        #region 设置开机运行模式
        public void SetSetupWindowOpenRun(string setupPath, string linkname, string description)
        {

            // 开机运行目录
            string filePath = System.Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\" + linkname + ".lnk";
            // An existing shortcut is left as it is, so a changed target needs that shortcut
            // deleted first.
            if (System.IO.File.Exists(filePath))
                return;

            IWshRuntimeLibrary.WshShell shell = new IWshRuntimeLibrary.WshShellClass();
            try
            {
                IWshRuntimeLibrary.IWshShortcut shortcut = (IWshRuntimeLibrary.IWshShortcut)shell.CreateShortcut(filePath);
                shortcut.TargetPath = setupPath;
                shortcut.Arguments = "";
                shortcut.Description = description;
                shortcut.WorkingDirectory = System.IO.Path.GetDirectoryName(setupPath);
                shortcut.IconLocation = setupPath;
                shortcut.WindowStyle = 1;
                shortcut.Save();
            }
            catch (Exception e)
            {
                // Failures show a dialog instead of being logged.
                System.Windows.Forms.MessageBox.Show(e.Message, "友情提示");
            }
            finally
            {
                shell = null;
            }
        }
        #endregion
    }
}
