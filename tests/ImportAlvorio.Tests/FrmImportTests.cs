/*
 * Exercises FrmImport end to end: its private fields and handlers are reached by reflection, and
 * an import writes a random temp archive, clicks the import button and pumps the message loop
 * until the form's BackgroundWorker is idle, answering each message box it raises. Later steps
 * such as RefreshList and the download depend on the m_StrGuid that an import sets, so those tests
 * import first on a form given a random m_StrSuoHao. Parallel runs are turned off for the assembly
 * because every test reads the shared Application.OpenForms list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ImportAlvorio.Tests
{
    /// <summary>
    /// 程序界面的测试，需要 stubs/server.py 替身服务器（tests/run.sh 会启动它）
    /// </summary>
    public class FrmImportTests
    {
        /// <summary>
        /// FrmImport's fields and handlers are private instance members, so lookups need Instance
        /// together with NonPublic.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        private static object Member(FrmImport form, string name)
        {
            return typeof(FrmImport).GetField(name, Private).GetValue(form);
        }

        private static void Call(FrmImport form, string name)
        {
            MethodInfo method = typeof(FrmImport).GetMethod(name, Private);
            // Event handlers take sender and event args, so two nulls are passed; methods with no
            // parameters, such as RefreshList, get null.
            method.Invoke(form, method.GetParameters().Length == 0 ? null : new object[] { null, null });
        }

        /// <summary>
        /// 以 answer 回答新弹出的消息框并记下文字，返回是否有消息框打开
        /// </summary>
        private static bool Answer(DialogResult answer, HashSet<Form> answered, List<string> texts)
        {
            bool boxOpen = false;
            foreach (Form box in Application.OpenForms.Cast<Form>().ToList())
            {
                // A form counts as a message box only if its type has a private field named
                // msgbox_text; every other open form is skipped.
                FieldInfo text = box.GetType().GetField("msgbox_text", Private);
                boxOpen |= text != null;
                // answered.Add returns false for a box already seen, so each box is recorded and
                // answered once even though the loop revisits it every 10 ms.
                if (text != null && answered.Add(box))
                {
                    texts.Add((string)text.GetValue(box));
                    // Setting DialogResult on a modal form closes it with that result, which lets
                    // the thread that showed it go on.
                    box.DialogResult = answer;
                }
            }
            // True while any box is open, including ones already answered that have not closed
            // yet.
            return boxOpen;
        }

        /// <summary>
        /// 处理消息直到后台线程结束，以 answer 回答弹出的消息框，返回各消息框的文字
        /// </summary>
        private static List<string> RunWorker(FrmImport form, DialogResult answer)
        {
            List<string> texts = new List<string>();
            HashSet<Form> answered = new HashSet<Form>();
            // The 60-second cap keeps a stuck worker from hanging the run; the assertion below
            // then fails instead.
            DateTime until = DateTime.Now.AddSeconds(60);
            while (form.backgroundWorker1.IsBusy && DateTime.Now < until)
            {
                // 后台线程的消息框打开时不在本线程处理 X 事件
                if (!Answer(answer, answered, texts)) Application.DoEvents();
                // The short sleep stops the loop from spinning a core while the worker runs.
                Thread.Sleep(10);
            }
            Assert.False(form.backgroundWorker1.IsBusy);
            return texts;
        }

        /// <summary>
        /// 创建窗体并设置锁号（测试从锁号检查之后开始）
        /// </summary>
        private static FrmImport LicensedForm()
        {
            FrmImport form = new FrmImport();
            // Setting the field directly skips the check that normally fills it;
            // ImportIsRefusedWithoutLicence shows that a new form starts with it empty.
            form.m_StrSuoHao = "测试锁" + Guid.NewGuid().ToString("N");
            return form;
        }

        /// <summary>
        /// 写一个随机内容的压缩包并导入（typed 不为空时在导入开始后输入到路径框），返回它的内容
        /// </summary>
        private static byte[] Import(FrmImport form, string typed = null)
        {
            // Sixteen GUID bytes make the content unique, so a later byte comparison proves the
            // right file arrived.
            byte[] bytes = Guid.NewGuid().ToByteArray();
            // A new folder per call lets the file name stay fixed without clashing with earlier
            // runs.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "检测数据.rar");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, bytes);
            TextBox path = (TextBox)Member(form, "txt_FilePath");
            path.Text = file;
            Call(form, "btn_import_Click");
            // typed replaces the path only after the click has started the import.
            if (typed != null) path.Text = typed;
            // A successful import raises no message box, so any text collected fails this
            // assertion.
            Assert.Empty(RunWorker(form, DialogResult.OK));
            return bytes;
        }

        [Fact]
        public void StartShowsWindowWithNamedColumns()
        {
            using (FrmImport form = new FrmImport())
            {
                DataGridView grid = (DataGridView)Member(form, "c1FlexGrid1");
                Assert.Equal("线下导入新点", form.Text);
                Assert.Equal(new[] { "FileGuid", "FileId", "FtpFileName", "ManualScore", "IsResult", "CanDown", "XNMC" },
                    grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
                Assert.Equal("核查状态", grid.Columns["IsResult"].HeaderText);
                // The stub maps AllowEditing = false to ReadOnly, so this is how a read-only grid
                // shows here.
                Assert.True(grid.ReadOnly);
            }
        }

        [Fact]
        public void ImportIsRefusedWithoutLicence()
        {
            using (FrmImport form = new FrmImport())
            {
                Assert.Equal("", form.m_StrSuoHao);
                ((TextBox)Member(form, "txt_FilePath")).Text = typeof(FrmImport).Assembly.Location;
                Call(form, "btn_import_Click");
                // Without m_StrSuoHao the click shows no box and m_StrGuid stays empty, so nothing
                // was submitted.
                Assert.Empty(RunWorker(form, DialogResult.OK));
                Assert.Equal("", form.m_StrGuid);
            }
        }

        [Fact]
        public void QuitEndsTheApplication()
        {
            // Application.Run blocks until the main form closes and WinForms needs a
            // single-threaded apartment, so Main runs on its own STA thread.
            Thread app = new Thread(Launcher.Program.Main);
            app.SetApartmentState(ApartmentState.STA);
            app.Start();
            FrmImport form = null;
            // Polls up to 300 × 50 ms = 15 s for the main form to become visible.
            for (int i = 0; i < 300 && form == null; i++)
            {
                Thread.Sleep(50);
                form = Application.OpenForms.OfType<FrmImport>().FirstOrDefault(f => f.Visible);
            }
            Assert.NotNull(form);
            // The quit handler has to run on the form's own thread, so it is marshalled there with
            // Invoke.
            form.Invoke(new Action(() => Call(form, "btn_Quit_Click")));
            // Join returning within 15 s means Application.Run returned, that is, the application
            // ended.
            Assert.True(app.Join(15000));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void ToXmlSavesAndLoadsDocument(int mode)
        {
            string source = Path.GetTempFileName(), saved = Path.GetTempFileName();
            File.WriteAllText(source, "<result><item name=\"矿权\"/></result>");
            // ToXml takes a URI, so the temp path is turned into a file URI; both modes must
            // return the parsed document and also write it to saved.
            Assert.Equal("矿权", FrmImport.ToXml(new Uri(source).AbsoluteUri, saved, mode).SelectSingleNode("result/item/@name").Value);
            Assert.Contains("矿权", File.ReadAllText(saved));
        }

        [Fact]
        public void DownloadSavesAndLoadsDocument()
        {
            string source = Path.GetTempFileName(), saved = Path.GetTempFileName();
            File.WriteAllText(source, "<result><item name=\"矿权\"/></result>");
            Assert.Equal("矿权", FrmImport.Download(new Uri(source).AbsoluteUri, saved).SelectSingleNode("result/item/@name").Value);
            // Download must store the source bytes unchanged, while Download2 is only checked to
            // contain the text.
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(saved));
            Assert.Equal("矿权", FrmImport.Download2(new Uri(source).AbsoluteUri, saved + "2").SelectSingleNode("result/item/@name").Value);
            Assert.Contains("矿权", File.ReadAllText(saved + "2"));
        }

        [Fact]
        public void ImportUploadsFileToFtp()
        {
            using (FrmImport form = LicensedForm())
            {
                // 上传时改动路径框，上传的仍是选择的文件
                byte[] bytes = Import(form, "");
                // The uploaded file sits at ALVORIO_DATA, then today's date as yyyyMMdd, then
                // m_StrGuid as both folder and file name.
                string uploaded = Path.Combine(Environment.GetEnvironmentVariable("ALVORIO_DATA"),
                    DateTime.Now.ToString("yyyyMMdd"), form.m_StrGuid, form.m_StrGuid);
                Assert.Equal(bytes, File.ReadAllBytes(uploaded));
            }
        }

        [Fact]
        public void ImportDuringDownloadRunsAfterIt()
        {
            using (FrmImport form = LicensedForm())
            {
                Import(form);
                Call(form, "RefreshList");
                string first = form.m_StrGuid;
                form.m_StrSaveFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rar");
                // IntLX_Tread = 2 makes the shared worker run a download instead of an import, as
                // in DownloadSavesCheckedResultAndLooksForWinRar.
                form.IntLX_Tread = 2;
                BackgroundWorker download = form.backgroundWorker1;
                download.RunWorkerAsync();
                // Waiting for the save file to appear ensures the download is under way before the
                // second import starts.
                Assert.True(SpinWait.SpinUntil(() => File.Exists(form.m_StrSaveFilePath), 30000));
                // 下载没结束时开始导入：另一线程回答下载完成的消息框；导入到时仍在等待就换掉后台线程，让测试结束
                ManualResetEvent done = new ManualResetEvent(false);
                Thread answer = new Thread(() =>
                {
                    HashSet<Form> answered = new HashSet<Form>();
                    DateTime until = DateTime.Now.AddSeconds(30);
                    while (!done.WaitOne(10) && DateTime.Now < until)
                    {
                        Answer(DialogResult.No, answered, new List<string>());
                    }
                    // With the worker replaced, Import's RunWorker loop sees an idle worker and
                    // returns, and the Assert.Same below then fails.
                    if (!done.WaitOne(0)) form.backgroundWorker1 = new BackgroundWorker();
                });
                answer.Start();
                Import(form);
                done.Set();
                answer.Join();
                // The same worker object shows the import waited for the download and ran on it,
                // not on the replacement.
                Assert.Same(download, form.backgroundWorker1);
                // A new m_StrGuid shows the second import really ran after the download.
                Assert.NotEqual(first, form.m_StrGuid);
            }
        }

        [Fact]
        public void ImportOfSameFileGivesFirstId()
        {
            using (FrmImport form = LicensedForm())
            {
                Import(form);
                string first = form.m_StrGuid;
                // The path box still holds the same file, so the same bytes are submitted again
                // and the form answers with one box.
                Call(form, "btn_import_Click");
                Assert.Equal(new[] { "文件已经被提交！" }, RunWorker(form, DialogResult.OK));
                Assert.Equal(first, form.m_StrGuid);
            }
        }

        [Fact]
        public void RefreshListShowsCheckedImport()
        {
            using (FrmImport form = LicensedForm())
            {
                Import(form);
                Call(form, "RefreshList");
                C1.Win.C1FlexGrid.C1FlexGrid grid = (C1.Win.C1FlexGrid.C1FlexGrid)Member(form, "c1FlexGrid1");
                // Rows.Count includes the header row, so 2 means exactly one data row, read back
                // as row 1.
                Assert.Equal(2, grid.Rows.Count);
                Assert.Equal(form.m_StrGuid, grid[1, "FileId"]);
                Assert.Equal("1", grid[1, "IsResult"]);
                Assert.Equal("检测数据结果.rar", grid[1, "XNMC"]);
                Assert.True(((Button)Member(form, "btn_DownLoad")).Enabled);
            }
        }

        [Fact]
        public void DownloadSavesCheckedResultAndLooksForWinRar()
        {
            using (FrmImport form = LicensedForm())
            {
                byte[] bytes = Import(form);
                Call(form, "RefreshList");
                form.m_StrSaveFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rar");
                form.IntLX_Tread = 2;
                form.backgroundWorker1.RunWorkerAsync();
                // Yes answers both boxes; texts keeps the order they appeared in, so the
                // completion message comes first.
                List<string> texts = RunWorker(form, DialogResult.Yes);
                Assert.Equal(bytes, File.ReadAllBytes(form.m_StrSaveFilePath));
                Assert.Equal(2, texts.Count);
                Assert.StartsWith("下载完成", texts[0]);
                Assert.StartsWith("未找到解压工具WinRar", texts[1]);
            }
        }
    }
}
