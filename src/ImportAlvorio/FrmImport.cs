/*
 * Lets a user pick a .rar archive, hash it, register it with a web service client and push it to
 * an FTP server under a date and GUID folder path. It then polls the service until the server
 * reports a result for that upload, which can be downloaded and saved. The constructor reads
 * addresses from app settings, takes the lock value from Launcher.Program.LicenseStatus and wires
 * one BackgroundWorker whose DoWork switches on IntLX_Tread: 1 uploads, 2 downloads. UI handlers
 * set that flag and the path fields before starting the worker, because the worker reads fields,
 * not controls. A timer calls RefreshList while canPoll is true, and static helpers fetch a URL
 * into a local file and load it as XML.
 */
#region

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using C1.Win.C1FlexGrid;
using System.Security.Cryptography;

#endregion

namespace ImportAlvorio
{
    /// <summary>
    /// 程序界面
    /// </summary>
    public class FrmImport : Form
    {
        #region 变量定义

        /// <summary>
        /// WebService服务调用
        /// </summary>
        private global::ImportAlvorio.ImportAlvorio.ImportAlvorio _client;


        /// <summary>
        /// 程序注册表路径
        /// </summary>
        public static string m_KeyPath ;


        /// <summary>
        /// 服务器地址
        /// </summary>
        public static string StrServerIP = string.Empty;


        /// <summary>
        /// FTP地址
        /// </summary>
        public static string StrFTPIP = string.Empty;


        /// <summary>
        /// 上传矿权型检测文件的URL
        /// </summary>
        public static string g_StrUrl_UploadGC = string.Empty;


        /// <summary>
        /// 下载矿权型检测文件
        /// </summary>
        public static string g_StrUrl_DownLoadGC = string.Empty;


        /// <summary>
        /// 获取矿权型检测文件列表
        /// </summary>
        public static string g_StrUrl_GetGCList = string.Empty;

        /// <summary>
        /// Designer container; timer1 is created inside it, so Dispose releases the timer through
        /// this field.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// 是否需要自动刷新列表
        /// </summary>
        public bool canPoll = true;
        /// <summary>
        /// 上传的线上二调图斑数据的锁
        /// </summary>
        public string m_StrSuoHao = string.Empty;

        /// <summary>
        /// 标记读取上传的矿权型检测文件的线程中执行的操作为上传文件还是下载文件
        /// </summary>
        public int IntLX_Tread = 1;

        /// <summary>
        /// 标志读文件的唯一ID
        /// </summary>
        public string m_StrGuid = string.Empty;

        /// <summary>
        /// 下载文件的保存路径
        /// </summary>
        public string m_StrSaveFilePath = string.Empty;

        /// <summary>
        /// 导入文件的路径
        /// </summary>
        public string m_StrFilePath = string.Empty;

        #endregion

        #region 窗体初始化

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public FrmImport()
        {
            // Must run first, because the following lines use c1FlexGrid1 and timer1, which
            // InitializeComponent creates.
            InitializeComponent();

            //调用webservice
            _client = new global::ImportAlvorio.ImportAlvorio.ImportAlvorio();
            // ServerIP is joined to the method names below with no separator added, so the setting
            // must already end with its own separator for the three URLs to be well formed.
            StrServerIP = System.Configuration.ConfigurationManager.AppSettings["ServerIP"];
            // StrFTPIP is likewise prefixed directly onto date folder names in UploadKQGCFile, so
            // it also needs a trailing separator.
            StrFTPIP = System.Configuration.ConfigurationManager.AppSettings["FTPIP"];
            g_StrUrl_UploadGC = StrServerIP + "ImportKQGCFileToYPT";
            g_StrUrl_DownLoadGC = StrServerIP + "DownLoadSelKQGCFileToClient";
            g_StrUrl_GetGCList = StrServerIP + "GetKQGCListFileToClient";
             ToolHelper.SetGridDefault(c1FlexGrid1);

            // This lock value is sent with every service call; if it is empty, btn_import_Click
            // returns without uploading anything.
            m_StrSuoHao = Launcher.Program.LicenseStatus;
            // 700000 ms is about 11.7 minutes, which covers slow synchronous calls such as
            // DownLoadGc_Data returning a whole file.
            _client.Timeout = 700000;

            // canPoll starts true, so the first tick calls RefreshList before any upload;
            // m_StrGuid is still empty then, so only records whose id is empty would be listed.
            timer1.Enabled = true;
            // Worker started from the UI thread, so ProgressChanged and RunWorkerCompleted are
            // raised back on the UI thread and may touch controls, while DoWork runs on a pool
            // thread.
            backgroundWorker1 = new BackgroundWorker();
            backgroundWorker1.WorkerReportsProgress = true;
            backgroundWorker1.WorkerSupportsCancellation = true;
            backgroundWorker1.ProgressChanged += backgroundWorker1_ProgressChanged;
            backgroundWorker1.DoWork += backgroundWorker1_DoWork;
            backgroundWorker1.RunWorkerCompleted += backgroundWorker1_RunWorkerCompleted;

            // TempVerify is emptied on every start by deleting and recreating it; download mode
            // later writes each file into a fresh subfolder here.
            if (Directory.Exists(Application.StartupPath + "/TempVerify/"))
            {
                Directory.Delete(Application.StartupPath + "/TempVerify/", true);
                Directory.CreateDirectory(Application.StartupPath + "/TempVerify/");
            }
            else
            {
                Directory.CreateDirectory(Application.StartupPath + "/TempVerify/");
            }

        }

     #endregion



        #region 私有函数


        /// <summary>
        /// 刷新
        /// </summary>
        private void RefreshList()
        {
            // Rebuilds the grid from the service's XML list, showing only records of the current
            // upload, and decides from their state whether polling continues.
            try
            {
                // Polling is switched off first and turned back on only if a listed row is still
                // being checked, so it stops after an empty reply, an error, or once every
                // matching record has a result.
                canPoll = false;
                timer1.Enabled = false;
                // Synchronous call on the UI thread; the window is unresponsive until it returns
                // or the client timeout expires.
                string sReturnInfo = _client.GetGcList(m_StrSuoHao);

                // An empty reply leaves the previous grid untouched and canPoll false.
                if (sReturnInfo == "")
                {
                    timer1.Enabled = true;
                    return;
                }

                XmlDocument xmlDocument = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the reply are not
                // fetched while parsing.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(sReturnInfo);
                // If the reply has no result element, root is null and the loop throws, which the
                // catch below reports.
                XmlNode root = xmlDocument.SelectSingleNode("result");
                btn_DownLoad.Enabled = false;
                // Keeps only the header row, so the grid is rebuilt from scratch on every refresh.
                c1FlexGrid1.Rows.Count = 1;
                for (int i = 0; i < root.ChildNodes.Count; i++)
                {
                    XmlNode node = root.ChildNodes[i];
                    // Only records whose id equals m_StrGuid (the GUID of the last upload, or the
                    // one returned as already submitted) become rows; a missing attribute throws.
                    if (m_StrGuid == node.Attributes.GetNamedItem("id").Value)
                    {
                        c1FlexGrid1.Rows.Count = c1FlexGrid1.Rows.Count + 1;
                        c1FlexGrid1[c1FlexGrid1.Rows.Count - 1, "FileGuid"] = node.Attributes.GetNamedItem("FileGuid").Value;
                        c1FlexGrid1[c1FlexGrid1.Rows.Count - 1, "FileId"] = node.Attributes.GetNamedItem("id").Value;
                        c1FlexGrid1[c1FlexGrid1.Rows.Count - 1, "FtpFileName"] = node.Attributes.GetNamedItem("FileName").Value;
                        // Blank or numerically zero scores display as empty: "0" and "0.0" both
                        // become "", while "85.5" is shown as is; double.Parse uses the current
                        // culture.
                        if (node.Attributes.GetNamedItem("ManualScore").Value == "")
                        {
                            c1FlexGrid1[c1FlexGrid1.Rows.Count - 1, "ManualScore"] = "";
                        }
                        else
                        {
                            if (double.Parse(node.Attributes.GetNamedItem("ManualScore").Value) == 0)
                            {
                                c1FlexGrid1[c1FlexGrid1.Rows.Count - 1, "ManualScore"] = "";
                            }
                            else
                            {
                                c1FlexGrid1[c1FlexGrid1.Rows.Count - 1, "ManualScore"] = node.Attributes.GetNamedItem("ManualScore").Value;
                            }
                        }
                        // IsResult "1" means a result is ready and enables downloading, "2" is
                        // shown as is, and any other value shows the in-progress label and re-arms
                        // canPoll; CanDown is false in every branch.
                        if (node.Attributes.GetNamedItem("IsResult").Value == "1")
                        {
                            c1FlexGrid1[c1FlexGrid1.Rows.Count - 1, "IsResult"] = "1";
                            c1FlexGrid1[c1FlexGrid1.Rows.Count - 1, "CanDown"] = false;

                            btn_DownLoad.Enabled = true;
                        }
                        else if (node.Attributes.GetNamedItem("IsResult").Value == "2")
                        {
                            c1FlexGrid1[c1FlexGrid1.Rows.Count - 1, "IsResult"] = "2";
                            c1FlexGrid1[c1FlexGrid1.Rows.Count - 1, "CanDown"] = false;
                        }
                        else
                        {
                            c1FlexGrid1[c1FlexGrid1.Rows.Count - 1, "IsResult"] = "正在核查";
                            c1FlexGrid1[c1FlexGrid1.Rows.Count - 1, "CanDown"] = false;
                            canPoll = true;
                        }
                        c1FlexGrid1[c1FlexGrid1.Rows.Count - 1, "XNMC"] = node.Attributes.GetNamedItem("XNMC").Value;
                    }
                }
                timer1.Enabled = true;
            }
            catch (Exception oe)
            {
                // The timer resumes, but canPoll stays false, so automatic polling stays off until
                // an upload sets it again or the list is refreshed by hand.
                timer1.Enabled = true;
                MessageBox.Show("提示：" + oe.Message + "\r\n请检查linux服务器是否能正常工作！！", "提示",
                                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// 选择文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Choice_Click(object sender, EventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();

                // Only .rar archives are offered for selection.
                openFileDialog.Filter = "压缩包|*.rar";

                openFileDialog.ShowDialog();
                // A cancelled dialog leaves FileName empty.
                if (openFileDialog.FileName == "")
                    return;
                txt_FilePath.Text = openFileDialog.FileName;

                // Import starts as soon as a file is picked; the null arguments are fine because
                // the handler ignores them.
                btn_import_Click(null, null);
            }
            catch (Exception oe)
            {
                timer1.Enabled = true;
                MessageBox.Show(oe.Message, "提示",
                                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// 导入线下矿权型检测数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_import_Click(object sender, EventArgs e)
        {


            // Both a file path and a lock value are required; without either, nothing happens and
            // no message is shown.
            if (txt_FilePath.Text == "" || m_StrSuoHao == "")
                return;

            // The timer is stopped so RefreshList cannot run during the upload; RunWorkerCompleted
            // starts it again.
            timer1.Enabled = false;
            this.Cursor = Cursors.WaitCursor;
            // Mode flag read by UploadKQGCFile and RunWorkerCompleted; 1 selects upload.
            IntLX_Tread = 1;
            
            btn_Choice.Enabled = false;
            btn_DownLoad.Enabled = false;
            // RunWorkerAsync throws while the worker is busy, so this pumps messages until any
            // previous run ends; other handlers can run re-entrantly during the wait.
            while (backgroundWorker1.IsBusy)
            {
                Application.DoEvents();
            }

            // The worker thread reads m_StrFilePath, not the text box, so the value is copied here
            // on the UI thread before starting.
            m_StrFilePath = txt_FilePath.Text;
            backgroundWorker1.RunWorkerAsync();
        }

        /// <summary>
        /// 退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Quit_Click(object sender, EventArgs e)
        {
            // Closes every form and ends the message loop.
            Application.Exit();
        }

        /// <summary>
        /// 刷新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Reflush_Click(object sender, EventArgs e)
        {
            // The hidden btn_import button's Click is also wired here, so clicking it refreshes
            // the list.
            RefreshList();
        }

        /// <summary>
        /// 下载已选择的文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_DownLoad_Click(object sender, EventArgs e)
        {
            try
            {
                // Needs at least one data row below the header.
                if (!(c1FlexGrid1.Rows.Count > 1))return;
                // Only row 1's XNMC decides the filter and default name: a .rar extension (any
                // case) gets the rar filter, anything else gets zip.
                if (Path.GetExtension(c1FlexGrid1[1, "XNMC"].ToString()).ToLower() == ".rar")
                {
                    saveFileDialog1.Filter = "压缩包|*.rar";
                }
                else
                {
                    saveFileDialog1.Filter = "压缩包|*.zip";
                }
                // Drops the last six characters, so a 14-character XNMC keeps its first 8; a value
                // shorter than six throws ArgumentOutOfRangeException, which the catch reports.
                saveFileDialog1.FileName = c1FlexGrid1[1, "XNMC"].ToString().Substring(0, c1FlexGrid1[1, "XNMC"].ToString().Length - 6);
                if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    // An existing file at the chosen path is deleted now, so the overwrite prompt
                    // in UploadKQGCFile appears only when an earlier row in the same run has
                    // already been copied there.
                    if (File.Exists(saveFileDialog1.FileName))
                    {
                        File.Delete(saveFileDialog1.FileName);
                    }
                    m_StrSaveFilePath = saveFileDialog1.FileName;
                }
                else
                {
                    return;
                }
                this.Cursor = Cursors.WaitCursor;
                // Mode 2 makes the worker download every finished row.
                IntLX_Tread = 2;
                btn_DownLoad.Enabled = false;
                timer1.Enabled = false;
                // Same wait-for-idle loop as in btn_import_Click, since RunWorkerAsync cannot
                // start a busy worker.
                while (backgroundWorker1.IsBusy)
                {
                    Application.DoEvents();
                }

                backgroundWorker1.RunWorkerAsync();
            }
            
            catch (Exception oe)
            {
                MessageBox.Show("提示：" + oe.Message + "\r\n请检查Windows服务器是否能正常工作！！", "提示",
                                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// 异步执行完成后
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the UI thread after either mode, including early returns and caught errors,
            // so buttons and timer are always restored; both modes enable download even when no
            // result row exists.
            if (IntLX_Tread == 1)
            {
                btn_Choice.Enabled = true;
                timer1.Enabled = true;
                btn_DownLoad.Enabled = true;
            }
            else
            {
                btn_DownLoad.Enabled = true;
                timer1.Enabled = true;
            }
            this.Cursor = Cursors.Default;
        }


        /// <summary>
        /// 异步处理导入文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a pool thread; the sender is the worker that raised the event.
            BackgroundWorker bw = sender as BackgroundWorker;
            UploadKQGCFile(bw);
        }

        /// <summary>
        /// 异步处理过程
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
             // Values reported are 0 to 100, matching the progress bar's default range.
             this.progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// 供异步处理的函数
        /// </summary>
        /// <param name="bw"></param>
        private void UploadKQGCFile(BackgroundWorker bw)
        {
            // Progress steps are fixed milestones, not byte counts.
            bw.ReportProgress(10);
            try
            {

                if (IntLX_Tread == 1)
                {

                    // The whole archive is loaded into memory for hashing; FileMode.Open throws if
                    // the file no longer exists.
                    FileStream fileStream = new FileStream(m_StrFilePath, FileMode.Open);
                    byte[] bytes = new byte[fileStream.Length];
                    fileStream.Read(bytes, 0, bytes.Length);
                    fileStream.Flush();
                    fileStream.Close();


                    // BitConverter yields "AB-CD-..." and removing dashes leaves 32 uppercase hex
                    // digits, which are sent to both service calls.
                    MD5 md5 = new MD5CryptoServiceProvider();
                    byte[] data = md5.ComputeHash(bytes);
                    string md5Str = BitConverter.ToString(data).Replace("-", "");



                    // This GUID names the FTP folder and the remote file, keys the service record,
                    // and filters the rows in RefreshList.
                    m_StrGuid = Guid.NewGuid().ToString();
                   
                    string sReturnInfo = _client.CheckGc_Data(m_StrGuid, Path.GetFileName(m_StrFilePath), m_StrSuoHao, md5Str);
                    bw.ReportProgress(20);
                    // An empty reply means the file is new and the upload goes on.
                    if (sReturnInfo == "")
                    {
                        canPoll = true;
                    }
                    else
                    {
                        // A reply with the marker means the file was already submitted; stripping
                        // the marker leaves that record's GUID, which replaces m_StrGuid so
                        // polling lists it, and nothing is uploaded.
                        if (sReturnInfo.IndexOf("#GUID#") >= 0)
                        {
                            MessageBox.Show("文件已经被提交！", "提示", MessageBoxButtons.OK);
                            m_StrGuid = sReturnInfo.Replace("#GUID#", "");
                            canPoll = true;
                            return;
                        }
                        else
                        {
                            // A NOSUOHAO reply means the service rejected the request for lack of
                            // a lock value.
                            if (sReturnInfo == "NOSUOHAO")
                            {
                                MessageBox.Show("导入失败，数据没有指定市锁！", "提示", MessageBoxButtons.OK);
                                return;
                            }
                            else
                            {
                                // Any other reply is shown verbatim and the upload stops; canPoll
                                // is left as it was.
                                MessageBox.Show("导入数据失败,请将以下消息提交给GTicer:" + sReturnInfo + "！", "提示",
                                               MessageBoxButtons.OK);
                                return;
                            }
                        }
                    }


                    // The remote layout is StrFTPIP/yyyyMMdd/GUID/, built level by level; each
                    // level is checked before MakeDir, so a date folder from an earlier upload
                    // that day is reused.
                    FtpHelper ftpHelper = new FtpHelper();
                    bw.ReportProgress(30);
                    /////////////////////////检查是否已经上传第一级目录///////////////////
                    if (!ftpHelper.CheckDirectoryExist(ClsCommon.ftpusername, ClsCommon.ftpPassword, StrFTPIP, string.Format("{0:yyyyMMdd}", DateTime.Now)))
                    {
                        ftpHelper.MakeDir(ClsCommon.ftpusername, ClsCommon.ftpPassword, StrFTPIP, string.Format("{0:yyyyMMdd}", DateTime.Now));
                    }


                    bw.ReportProgress(50);
                    /////////////////////////检查是否已经上传第二级目录///////////////////
                    if (!ftpHelper.CheckDirectoryExist(ClsCommon.ftpusername, ClsCommon.ftpPassword, StrFTPIP + string.Format("{0:yyyyMMdd}", DateTime.Now) + "/", m_StrGuid))
                    {
                        ftpHelper.MakeDir(ClsCommon.ftpusername, ClsCommon.ftpPassword, StrFTPIP + string.Format("{0:yyyyMMdd}", DateTime.Now) + "/", m_StrGuid);
                    }

                    bw.ReportProgress(80);
                    // The remote file is named by the GUID alone; the original name reaches the
                    // service separately through UploadGCXX.
                    if (ftpHelper.Upload(ClsCommon.ftpusername, ClsCommon.ftpPassword, m_StrFilePath, StrFTPIP + string.Format("{0:yyyyMMdd}", DateTime.Now) + "/" + m_StrGuid + "/", m_StrGuid))
                    {
                        bw.ReportProgress(90);
                        // Registers the finished upload with the same GUID, file name, date
                        // folder, lock value and hash; an empty reply means success.
                        sReturnInfo = _client.UploadGCXX(m_StrGuid, Path.GetFileName(m_StrFilePath), string.Format("{0:yyyyMMdd}", DateTime.Now), m_StrSuoHao, md5Str);
                        if (sReturnInfo != "")
                        {
                            MessageBox.Show("导入数据失败,请将以下消息提交给GTicer:" + sReturnInfo + "！", "提示",
                                           MessageBoxButtons.OK);
                            timer1.Enabled = true;
                            return;
                        }
                        bw.ReportProgress(100);
                        // Once RunWorkerCompleted restarts the timer, the next tick begins polling
                        // for this upload's result.
                        canPoll = true;
                    }
                    else
                    {
                        // Upload returning false ends the run without telling the service.
                        MessageBox.Show("上传文件失败！", "提示",
                                                          MessageBoxButtons.OK);
                    }
                }
                else
                {
                    // Every row with IsResult "1" is downloaded, and each one is copied to the
                    // same m_StrSaveFilePath.
                    for (int i = 1; i < c1FlexGrid1.Rows.Count; i++)
                    {
                        if (c1FlexGrid1[i, "IsResult"].ToString() == "1")
                        {
                            // The service returns the whole file as one byte array, held in
                            // memory.
                            byte[] bytes = _client.DownLoadGc_Data(c1FlexGrid1[i, "FileId"].ToString());
                            string str_Guid = Guid.NewGuid().ToString();
                            // A fresh GUID subfolder per file keeps files with the same name from
                            // colliding inside TempVerify.
                            string str_TempPath = Application.StartupPath + "/TempVerify/" + str_Guid;
                            Directory.CreateDirectory(str_TempPath);

                            bw.ReportProgress(50);

                            // The temp file takes the last path segment of the FileGuid column as
                            // its name.
                            str_TempPath = str_TempPath + "/" + Path.GetFileName(c1FlexGrid1[i, "FileGuid"].ToString());
                            FileStream fileStream = new FileStream(str_TempPath, FileMode.Create);
                            fileStream.Write(bytes, 0, bytes.Length);
                            fileStream.Flush();
                            fileStream.Close();

                            string str_SavePath = m_StrSaveFilePath;
                            bw.ReportProgress(80);
                            // Answering No keeps the existing file and leaves only the temp copy,
                            // but completion is still reported below.
                            if (File.Exists(str_SavePath))
                            {
                                DialogResult dr = MessageBox.Show(str_SavePath + "该文件已存在，是否覆盖？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                if (dr == DialogResult.Yes)
                                {
                                    File.Delete(str_SavePath);
                                    File.Copy(str_TempPath, str_SavePath);
                                     
                                }
                            }
                            else
                            {
                                // File.Delete does not throw when the file does not exist, so this
                                // is harmless on a new path.
                                File.Delete(str_SavePath);
                                File.Copy(str_TempPath, str_SavePath);
                                 
                            }
                            bw.ReportProgress(100);
                            // Offers to open the saved archive in an external tool.
                            DialogResult dr1 = MessageBox.Show("下载完成，文件存储在路径" + str_SavePath + "下！是否立即打开？", "提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                            if (dr1 == DialogResult.Yes)
                            {
                                // The tool folder comes from a registry value and is joined
                                // directly to the executable name, so the value must end with a
                                // separator.
                                string str_winrar = ToolHelper.getValueRegEdit("SOFTWARE\\ZensaRia\\SetDemo", "SPath");
                                if (str_winrar == "")
                                {
                                    MessageBox.Show("未找到解压工具WinRar！请打开WinRar软件，选择文件位置打开！\r\n请修改HBQCtoPDTcoInterface的系统配置", "提示",
                                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                }
                                else
                                {
                                    if (System.IO.File.Exists(str_winrar + "WinRAR.exe"))
                                    {
                                        // The saved archive path is passed as the only argument.
                                        System.Diagnostics.Process.Start(str_winrar + "WinRAR.exe", str_SavePath);
                                    }
                                    else
                                    {
                                        MessageBox.Show("未找到解压工具WinRar！请打开WinRar软件，选择文件位置打开！\r\n请修改HBQCtoPDTcoInterface的系统配置", "提示",
                                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception oe)
            {
                // Any failure resets the bar before the message is shown.
                bw.ReportProgress(0);
                MessageBox.Show(oe.Message, "提示",
                                   MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally
            {
                // Runs on every path, including early returns, so the bar shows progress only
                // while a run is active and always ends at 0.
                bw.ReportProgress(0);
            }
        }

        #region Http方式读取和从文件中读取

         

        /// <summary>
        ///  用HTTP访问网络文件读取数据
        /// </summary>
        /// <param name="_strurl">请求URL</param>
        /// <param name="_path">保存本地路径</param>
        /// <param name="_mod">保存文本格式 0:Default;1:ANSI;2UTF</param>
        /// <returns></returns>
        public static XmlDocument ToXml(string _strurl, string _path, int _mod)
        {
            // Static helper that saves a URL's text to _path and parses it as XML: _mod 0 reads
            // UTF-8 and writes the system default, 1 uses UTF-8 for both, and 2 reads the default
            // and writes UTF-8.
            try
            {
                //根据创建页面的编码保存文本文件

                WebClient wc = new WebClient();
                System.IO.Stream getStream = wc.OpenRead(_strurl);

                StreamReader sr;
                if (_mod < 2)
                    sr = new StreamReader(getStream, Encoding.UTF8);
                else
                    sr = new StreamReader(getStream, Encoding.Default);
                string read = sr.ReadToEnd();
                // Ensures the Temp and TempVerify folders exist under the base directory, whatever
                // _path points to.
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Temp"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Temp");
                }
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "TempVerify"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "TempVerify");
                }

                //根据编码类型创建文件，并写入数据

                if (!File.Exists(_path))
                {
                    FileStream create = new FileStream(_path, FileMode.Create);
                    create.Close();
                }
                // The encoding used for writing is chosen separately from the one used for reading
                // above.
                Encoding coding = Encoding.Default;
                if (_mod > 0) coding = Encoding.UTF8;

                StreamWriter sw = new StreamWriter(_path, false, coding);
                try
                {
                    sw.Write(read);
                    sw.Flush();
                }
                finally
                {
                    if (sw != null) sw.Close();
                }
                XmlDocument xf = new XmlDocument();
                // The XML is parsed from the saved copy, not from the downloaded string, and
                // external entities are not resolved.
                xf.XmlResolver = null;
                xf.Load(_path);
                return xf;
            }
            catch (Exception)
            {
                // Any failure returns null instead of throwing, so callers must check the result.
                return null;
            }
        }

        /// <summary>
        /// 下载查询的文件
        /// </summary>
        /// <param name="_strurl"></param>
        /// <param name="_path"></param>
        /// <returns></returns>
        public static XmlDocument Download(string _strurl, string _path)
        {
            // Binary variant: the buffer is sized from ContentLength, so a response without a
            // length (-1) makes the allocation throw, and the exception is rethrown.
            long totalBytes = 0;
            try
            {
                //用WebRequest和WebResponse对象下载WEB数据文件
                WebRequest req = WebRequest.Create(_strurl);
                WebResponse rsp = req.GetResponse();
                totalBytes = rsp.ContentLength; //到达远程的数据的总字节
                Stream stream = rsp.GetResponseStream();
                StreamReader myStreamReader = new StreamReader(stream);//开始从服务器上把文件读出来
                byte[] btContent = new byte[totalBytes];
                int startBytes = btContent.Length;
                int dataBytes = 0;
                // The loop ends only when Read returns 0; for example, a 1000-byte body read as
                // 600 then 400 leaves startBytes at 0, and the next zero-count read breaks out.
                while (totalBytes > 0)
                {
                    int readBytes = stream.Read(btContent, dataBytes, startBytes);
                    if (readBytes == 0)
                    {
                        break;
                    }
                    dataBytes = dataBytes + readBytes;
                    startBytes = startBytes - readBytes;
                }

                // The whole buffer is written, sized from ContentLength, whatever number of bytes
                // was actually received.
                FileStream fstream = new FileStream(_path, FileMode.OpenOrCreate, FileAccess.Write);
                fstream.Write(btContent, 0, btContent.Length);

                stream.Close();
                myStreamReader.Close();
                fstream.Close();

                XmlDocument xfx = new XmlDocument();
                xfx.XmlResolver = null;
                // The written file is parsed with external entities unresolved.
                xfx.Load(_path);
                return xfx;
            }
            catch (Exception)
            {
                // Unlike ToXml, failures propagate to the caller.
                throw;
            }
        }

        /// <summary>
        /// 获取文件数据
        /// </summary>
        /// <param name="_strurl"></param>
        /// <param name="_path"></param>
        /// <returns></returns>
        public static XmlDocument Download2(string _strurl, string _path)
        {
            try
            {

                //根据创建页面的编码保存文本文件

                WebClient wc = new WebClient();
                System.IO.Stream getStream = wc.OpenRead(_strurl);
                StreamReader sr;
                 
                    // Like ToXml, but the system default encoding is used for both reading and
                    // writing.
                    sr = new StreamReader(getStream, Encoding.Default); 
                string read = sr.ReadToEnd();
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "Temp"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "Temp");
                }
                if (!Directory.Exists(AppDomain.CurrentDomain.BaseDirectory + "TempVerify"))
                {
                    Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "TempVerify");
                }

                //根据编码类型创建文件，并写入数据

                if (!File.Exists(_path))
                {
                    FileStream create = new FileStream(_path, FileMode.Create);
                    create.Close();
                }
                Encoding coding = Encoding.Default;

                StreamWriter sw = new StreamWriter(_path, false, coding);
                try
                {
                    sw.Write(read);
                    sw.Flush();
                }
                finally
                {
                    if (sw != null) sw.Close();
                }
                XmlDocument xf = new XmlDocument();
                xf.XmlResolver = null;
                xf.Load(_path);
                return xf;
            }
            catch (Exception)
            {
                // Failures propagate to the caller, as in Download.
                throw;
            }
        }



        #endregion

        #endregion

        /// <summary>
        /// 异步处理组件
        /// </summary>
        public BackgroundWorker backgroundWorker1 { get; set; }

        /// <summary>
        /// Attached to Load in InitializeComponent but empty, so all setup happens in the
        /// constructor.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {

        }



        /// <summary>
        /// 清理资源
        /// </summary>
        /// <param name="disposing">是否清理资源</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components such as timer1 are released only on an explicit dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 初始化窗体组件
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmImport));
            this.label1 = new System.Windows.Forms.Label();
            this.txt_FilePath = new System.Windows.Forms.TextBox();
            this.btn_Choice = new System.Windows.Forms.Button();
            this.c1FlexGrid1 = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.lbl_remind = new System.Windows.Forms.Label();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.btn_Quit = new System.Windows.Forms.Button();
            this.btn_import = new System.Windows.Forms.Button();
            this.btn_DownLoad = new System.Windows.Forms.Button();
            this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            ((System.ComponentModel.ISupportInitialize)(this.c1FlexGrid1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(59, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "文件存储路径:";
            // 
            // txt_FilePath
            // 
            this.txt_FilePath.Location = new System.Drawing.Point(87, 13);
            this.txt_FilePath.Name = "txt_FilePath";
            this.txt_FilePath.Size = new System.Drawing.Size(368, 21);
            this.txt_FilePath.TabIndex = 1;
            // 
            // btn_Choice
            // 
            this.btn_Choice.Location = new System.Drawing.Point(464, 11);
            this.btn_Choice.Name = "btn_Choice";
            this.btn_Choice.Size = new System.Drawing.Size(93, 24);
            this.btn_Choice.TabIndex = 2;
            this.btn_Choice.Text = "导入新点";
            this.btn_Choice.UseVisualStyleBackColor = true;
            this.btn_Choice.Click += new System.EventHandler(this.btn_Choice_Click);
            // 
            // c1FlexGrid1
            // 
            this.c1FlexGrid1.ColumnInfo = resources.GetString("c1FlexGrid1.ColumnInfo");
            this.c1FlexGrid1.Location = new System.Drawing.Point(12, 42);
            this.c1FlexGrid1.Name = "c1FlexGrid1";
            this.c1FlexGrid1.Rows.Count = 1;
            this.c1FlexGrid1.Rows.DefaultSize = 20;
            this.c1FlexGrid1.Size = new System.Drawing.Size(545, 261);
            this.c1FlexGrid1.TabIndex = 10;
            // 
            // lbl_remind
            // 
            this.lbl_remind.AutoSize = true;
            this.lbl_remind.Location = new System.Drawing.Point(12, 345);
            this.lbl_remind.Name = "lbl_remind";
            this.lbl_remind.Size = new System.Drawing.Size(257, 12);
            this.lbl_remind.TabIndex = 11;
            this.lbl_remind.Text = "有新的数据更新了请点击导入新点按钮";
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // btn_Quit
            // 
            this.btn_Quit.Location = new System.Drawing.Point(468, 339);
            this.btn_Quit.Name = "btn_Quit";
            this.btn_Quit.Size = new System.Drawing.Size(89, 24);
            this.btn_Quit.TabIndex = 12;
            this.btn_Quit.Text = "退出";
            this.btn_Quit.UseVisualStyleBackColor = true;
            this.btn_Quit.Click += new System.EventHandler(this.btn_Quit_Click);
            // 
            // btn_import
            // 
            this.btn_import.Location = new System.Drawing.Point(12, 366);
            this.btn_import.Name = "btn_import";
            this.btn_import.Size = new System.Drawing.Size(89, 24);
            this.btn_import.TabIndex = 13;
            this.btn_import.Text = "导入新点";
            this.btn_import.UseVisualStyleBackColor = true;
            this.btn_import.Visible = false;
            this.btn_import.Click += new System.EventHandler(this.btn_Reflush_Click);
            // 
            // btn_DownLoad
            // 
            this.btn_DownLoad.Location = new System.Drawing.Point(366, 339);
            this.btn_DownLoad.Name = "btn_DownLoad";
            this.btn_DownLoad.Size = new System.Drawing.Size(89, 24);
            this.btn_DownLoad.TabIndex = 14;
            this.btn_DownLoad.Text = "下载文件";
            this.btn_DownLoad.UseVisualStyleBackColor = true;
            this.btn_DownLoad.Click += new System.EventHandler(this.btn_DownLoad_Click);
            // 
            // checkBox1
            // 
            this.checkBox1.AutoSize = true;
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBox1.Location = new System.Drawing.Point(127, 371);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new System.Drawing.Size(72, 16);
            this.checkBox1.TabIndex = 15;
            this.checkBox1.Text = "自动刷新";
            this.checkBox1.UseVisualStyleBackColor = true;
            this.checkBox1.Visible = false;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(14, 309);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(545, 20);
            this.progressBar1.TabIndex = 16;
            // 
            // FrmImport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(575, 366);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.btn_DownLoad);
            this.Controls.Add(this.btn_import);
            this.Controls.Add(this.btn_Quit);
            this.Controls.Add(this.lbl_remind);
            this.Controls.Add(this.c1FlexGrid1);
            this.Controls.Add(this.btn_Choice);
            this.Controls.Add(this.txt_FilePath);
            this.Controls.Add(this.label1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FrmImport";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "线下导入新点";
            this.Load += new System.EventHandler(this.Form1_Load);
            ((System.ComponentModel.ISupportInitialize)(this.c1FlexGrid1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Polling driver: each tick may call RefreshList, which switches the timer off during its
        /// service call and back on afterwards.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            // InitializeComponent leaves Interval at the default of 100 ms, so this empty branch
            // is not taken there.
            if (timer1.Interval == 1)
            {
            }
            else
            {
                // checkBox1 is hidden and starts checked, so in practice canPoll alone decides
                // whether a tick refreshes.
                if (canPoll && checkBox1.Checked)
                {
                    RefreshList();
                }
            }
        }




        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txt_FilePath;
        private System.Windows.Forms.Button btn_Choice;
        /// <summary>
        /// Columns come from the ColumnInfo resource; the code addresses them by the names
        /// FileGuid, FileId, FtpFileName, ManualScore, IsResult, CanDown and XNMC.
        /// </summary>
        private C1.Win.C1FlexGrid.C1FlexGrid c1FlexGrid1;
        private System.Windows.Forms.Label lbl_remind;
        /// <summary>
        /// Created inside components, so it is disposed with the form.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Button btn_Quit;
        private System.Windows.Forms.Button btn_import;
        private System.Windows.Forms.Button btn_DownLoad;
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
        /// <summary>
        /// Hidden and checked; it gates automatic refresh in timer1_Tick.
        /// </summary>
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.ProgressBar progressBar1;
        /// <summary>
        /// Supplies m_StrSaveFilePath for download mode; its filter and default name are set from
        /// row 1 on each use.
        /// </summary>
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
    }
}
