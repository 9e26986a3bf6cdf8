/*
 * Tests RunnerBase and TestHelper against CalcApp.exe, which is run from the test assembly's
 * folder, and check the log that CalcAppAutoTest.exe writes. Some tests let SetUp start the target
 * from TargetPath and end it with TearDown. Others start the process themselves, attach with
 * SetUp(process) and kill it in a finally block. Every test reads or writes files in Dir, and the
 * driver and WriteLog tests delete their log first so that no earlier run's lines are left in it.
 */
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Codeer.Friendly.Dynamic;
using Codeer.Friendly.Windows;
using STAR.RunnerFramework;
using Xunit;

namespace Tests
{
    public class RunnerTests
    {
        private static readonly string Dir = Path.GetDirectoryName(typeof(RunnerTests).Assembly.Location);
        private static readonly string CalcAppPath = Path.Combine(Dir, "CalcApp.exe");

        private static object PrivateField(object owner, string name)
        {
            // Reads a non-public instance field by name; the tests use it to reach the target
            // process that a runner holds.
            return owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static void RunDriver(params string[] args)
        {
            // Each argument is wrapped in double quotes so that a path with spaces stays one
            // argument.
            string arguments = string.Join(" ", args.Select(a => "\"" + a + "\""));
            using (Process driver = Process.Start(new ProcessStartInfo(Path.Combine(Dir, "CalcAppAutoTest.exe"), arguments) { UseShellExecute = false }))
            {
                // Waits up to 120000 ms, or two minutes, and then kills the driver so that a hung
                // run cannot block the test forever.
                if (!driver.WaitForExit(120000)) driver.Kill();
            }
        }

        private static void AssertCalcAppControls(RunnerBase runner)
        {
            // The expected order is the order in which CalcForm adds its controls, label last, not
            // tab order. The two radio buttons inside 税率 are not counted, so there are five
            // entries.
            string[] names = { "単価", "数量", "税率", "計算", "金額" };
            int[] tabIndexes = { 1, 2, 3, 4, 0 };
            ControlInfo.ControlCategory[] categories =
            {
                ControlInfo.ControlCategory.NumericUpDown, ControlInfo.ControlCategory.NumericUpDown,
                ControlInfo.ControlCategory.GroupBox, ControlInfo.ControlCategory.Button, ControlInfo.ControlCategory.Label
            };
            Assert.Equal(names.Length, runner.GetControlCount());
            for (int i = 0; i < names.Length; i++)
            {
                Assert.Equal(names[i], runner.GetControlName(i));
                ControlInfo info = runner.GetInfo(i);
                Assert.Equal(names[i], info.Name);
                Assert.Equal(tabIndexes[i], info.TabIndex);
                Assert.Equal(categories[i], info.Category);
            }
        }

        [Fact]
        public void AutoTestDriver_RunsEveryTestSetAndLogsTheAmounts()
        {
            string log = Path.Combine(Dir, "driver.log");
            File.Delete(log);
            RunDriver("/A=" + CalcAppPath, "/T=" + Path.Combine(Dir, "testsets"), "/L=" + log);
            string text = File.ReadAllText(log);
            // Standard rate: floor(100 × 3 × 110 / 100) = 330.
            Assert.Contains("※※※テストセット[standard-rate.txt]※※※\r\nNumericUpDown[単価]値[100]セット\r\nNumericUpDown[数量]値[3]セット\r\n"
                + "GroupBox[標準税率]をチェック\r\n計算実行\r\n計算結果:金額=[330]\r\n", text);
            // Reduced rate: floor(250 × 4 × 108 / 100) = 1080.
            Assert.Contains("※※※テストセット[reduced-rate.txt]※※※\r\nNumericUpDown[単価]値[250]セット\r\nNumericUpDown[数量]値[4]セット\r\n"
                + "GroupBox[軽減税率]をチェック\r\n計算実行\r\n計算結果:金額=[1080]\r\n", text);

            File.Delete(log);
            // Without a /T folder, the driver is expected to write no log at all.
            RunDriver("/A=" + CalcAppPath, "/L=" + log);
            Assert.False(File.Exists(log));
        }

        [Fact]
        public void SetUp_StartsTheTargetAndReadsItsControls_TearDownEndsIt()
        {
            RunnerBase runner = new RunnerBase { TargetPath = CalcAppPath };
            runner.SetUp();
            // The process is taken before TearDown so that the test can still check afterwards
            // that it has exited.
            Process target = (Process)PrivateField(runner, "_process");
            try
            {
                Assert.Equal("CalcApp", runner.GetMainFormTitle());
                AssertCalcAppControls(runner);
            }
            finally
            {
                runner.TearDown();
            }
            bool exited = target.WaitForExit(10000);
            // If the process has not exited within 10000 ms, it is killed so that it is not left
            // running, and the assertion then fails.
            if (!exited) target.Kill();
            Assert.True(exited);
        }

        [Fact]
        public void SetUpWithProcess_AttachesRunnersToTheSameTarget()
        {
            using (Process target = Process.Start(CalcAppPath))
            {
                try
                {
                    RunnerBase first = new RunnerBase();
                    first.SetUp(target);
                    AssertCalcAppControls(first);
                    first.SetValue("単価", 123m);

                    RunnerBase second = new RunnerBase();
                    // Both runners attach to the same process, so the second one reads the 123
                    // that the first one set.
                    second.SetUp(target);
                    Assert.Equal(123m, second.GetValue("単価"));
                }
                finally
                {
                    target.Kill();
                }
            }
        }

        [Fact]
        public void SetValues_RunsTheScriptAndTheComputedAmountIsRead()
        {
            RunnerBase runner = new RunnerBase { TargetPath = CalcAppPath };
            runner.SetUp();
            try
            {
                // The lines "#単価\t999", "" and "数量" leave no mark on the values checked below. The
                // result follows floor(250 × 4 × 108 / 100) = 1080, with 軽減税率 selected by name.
                runner.SetValues(new[] { "#単価\t999", "", "数量", "単価\t250", "数量\t4", "税率\t軽減税率", "計算\t\tCLICK" });
                Assert.Equal("1080", runner.GetText("金額"));
                Assert.Equal(1080m, runner.GetValue("金額"));
                Assert.Equal("軽減税率", runner.GetText("税率"));
                Assert.Equal(4m, runner.GetValue("数量"));

                // An unknown rate name leaves 軽減税率 checked. CalcApp recomputes 金額 only when 計算 is
                // clicked, so setting 数量 to 5 and invoking 数量 leave the amount at 1080.
                runner.SetValues(new[] { "税率\t無い税率", "数量\t5" });
                runner.Invoke("数量");
                Assert.Equal("軽減税率", runner.GetText("税率"));
                Assert.Equal("1080", runner.GetText("金額"));

                // Setting a value on a Label shows the number as its text.
                runner.SetValue("金額", 42m);
                Assert.Equal("42", runner.GetText("金額"));
            }
            finally
            {
                runner.TearDown();
            }
        }

        [Fact]
        public void WriteLog_AppendsLinesWithCrLf_BlankPathWritesNothing()
        {
            string log = Path.Combine(Dir, "writelog.log");
            File.Delete(log);
            RunnerBase runner = new RunnerBase { LogFilePath = log };
            runner.WriteLog("一行目");
            runner.WriteLog("二行目");
            // An empty LogFilePath makes WriteLog write nothing, so the third line is missing from
            // the file.
            runner.LogFilePath = "";
            runner.WriteLog("三行目");
            Assert.Equal("一行目\r\n二行目\r\n", File.ReadAllText(log));
        }

        [Fact]
        public void GetControlTable_GivesOneRowAControlInTabOrder()
        {
            TestHelper helper = new TestHelper { TargetPath = CalcAppPath };
            helper.SetUp();
            // TestHelper keeps a RunnerBase in a private field, and the target process is read
            // from that runner.
            Process target = (Process)PrivateField(PrivateField(helper, "_runnerBase"), "_process");
            try
            {
                DataTable table = helper.GetControlTable();
                // Each row is tab index, name, value and category, sorted by tab index. The Label
                // and Button have no value, the GroupBox shows its checked radio button, and each
                // NumericUpDown starts at 0.
                Assert.Equal(
                    new[] { "0|金額||Label", "1|単価|0|NumericUpDown", "2|数量|0|NumericUpDown", "3|税率|標準税率|GroupBox", "4|計算||Button" },
                    table.Rows.Cast<DataRow>().Select(row => string.Join("|", row.ItemArray)));
            }
            finally
            {
                target.Kill();
            }

            // A fresh target is started so that the change below does not carry over. Controls[2]
            // is 税率, the third control that CalcForm adds.
            using (Process shared = Process.Start(CalcAppPath))
            {
                try
                {
                    // 税率 then shares 単価's tab index; rows of one tab index keep the control order.
                    new WindowsAppFriend(shared).Type<Application>().OpenForms[0].Controls[2].TabIndex = 1;
                    TestHelper attached = new TestHelper();
                    attached.SetUp(shared);
                    Assert.Equal(
                        new[] { "0|金額||Label", "1|単価|0|NumericUpDown", "1|税率|標準税率|GroupBox", "2|数量|0|NumericUpDown", "4|計算||Button" },
                        attached.GetControlTable().Rows.Cast<DataRow>().Select(row => string.Join("|", row.ItemArray)));
                }
                finally
                {
                    shared.Kill();
                }
            }
        }
    }
}
