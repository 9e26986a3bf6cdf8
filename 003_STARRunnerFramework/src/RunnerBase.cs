/*
 * Drives a running Windows Forms application from outside its process through Codeer.Friendly. It
 * starts or attaches to the target, takes its first open form, and records each top-level
 * control's name, tab index and category in a list. Positions in that list double as indexes into
 * the form's Controls collection, so SetUpControls must run after SetUpProcess and before any
 * lookup, and the form's top-level controls must keep their count and order afterward. SetValues
 * turns tab-separated script lines into SetValue or Invoke calls, GetText and GetValue read
 * results back, and actions can be logged and slowed down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Codeer.Friendly;
using Codeer.Friendly.Dynamic;
using Codeer.Friendly.Windows;

namespace STAR.RunnerFramework
{
    public class RunnerBase
    {
        /// <summary>
        /// Processクラス
        /// </summary>
        private Process _process;
        /// <summary>
        /// ターゲットアプリケーションパス
        /// </summary>
        public string TargetPath { get; set; }
        /// <summary>
        /// ログファイルパス
        /// </summary>
        public string LogFilePath { get; set; }
        /// <summary>
        /// コントロールのリスト
        /// </summary>
        private List<ControlInfo> _controlInfoList;
        /// <summary>
        /// ウェイト時間
        /// </summary>
        public int WaitTime { get; set; }
        /// <summary>
        /// ウェイトフラグ
        /// </summary>
        public bool WaitFlag { get; set; }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RunnerBase()
        {
            // Waiting is off by default; when WaitFlag is set, TakeWait sleeps WaitTime
            // milliseconds (1000 unless changed).
            WaitFlag = false;
            WaitTime = 1000;
        }
        /// <summary>
        /// 準備処理
        /// </summary>
        public void SetUp()
        {
            LaunchTarget();
            SetUpControls();
        }
        /// <summary>
        /// 準備処理（２回目からの開始）
        /// </summary>
        /// <param name="process"></param>
        public void SetUp(Process process)
        {
            // Reuses an already running process instead of calling Process.Start, then rebuilds
            // the control list exactly as SetUp does.
            _process = process;
            SetUpProcess();
            SetUpControls();
        }
        /// <summary>
        /// 終了処理
        /// </summary>
        public void TearDown()
        {
            // _process is only set by SetUp or LaunchTarget, so one of them must have run first;
            // an already exited process is left alone.
            if (_process.HasExited == false)
            {
                _process.Kill();
            }
        }
        /// <summary>
        /// ターゲットアプリケーションの起動
        /// </summary>
        public void LaunchTarget()
        {
            _process = Process.Start(TargetPath);
            SetUpProcess();
        }
        /// <summary>
        /// プロセス起動後のセットアップ
        /// </summary>
        private void SetUpProcess()
        {
            // Only this step clears the list; SetUpControls appends to it, so calling
            // SetUpControls twice without a new SetUpProcess lists every control twice.
            _controlInfoList = new List<ControlInfo>();
            t_app = new WindowsAppFriend(_process);
            // Assumes the target already has at least one open form; the first entry of
            // Application.OpenForms becomes the form every other method works on.
            t_mainForm = t_app.Type<Application>().OpenForms[0];
            t_mainForm.Activate();

        }
        /// <summary>
        /// t_appフィールド
        /// </summary>
        private WindowsAppFriend t_app;
        /// <summary>
        /// t_mainFormフィールド
        /// </summary>
        private dynamic t_mainForm;
        /// <summary>
        /// メインフォームのタイトルを得る
        /// </summary>
        /// <returns></returns>
        public string GetMainFormTitle()
        {
            return t_mainForm.Text;
        }
        /// <summary>
        /// Returns the number of top-level controls recorded. Controls nested inside containers are
        /// not listed, which is why GroupBox radio buttons are reached later through the group's
        /// own Controls.
        /// </summary>
        public int SetUpControls()
        {
            int count = t_mainForm.Controls.Count;
            for (int i = 0; i < count; i++)
            {
                dynamic t_control = t_mainForm.Controls[i];
                ControlInfo t_info = new ControlInfo();
                t_info.Name = t_control.Name.ToString();
                t_info.TabIndex = (int)t_control.TabIndex;
                // The exact full type name is compared, so a derived control class falls to the
                // default branch and is treated as None.
                string typeName = t_control.GetType().FullName.ToString();
                switch (typeName)
                {
                    case "System.Windows.Forms.Label":
                        t_info.Category = ControlInfo.ControlCategory.Label;
                        break;
                    case "System.Windows.Forms.Button":
                        t_info.Category = ControlInfo.ControlCategory.Button;
                        break;
                    case "System.Windows.Forms.NumericUpDown":
                        t_info.Category = ControlInfo.ControlCategory.NumericUpDown;
                        break;
                    case "System.Windows.Forms.GroupBox":
                        t_info.Category = ControlInfo.ControlCategory.GroupBox;
                        break;
                    default:
                        t_info.Category = ControlInfo.ControlCategory.None;
                        break;
                }
                // Entry i here describes Controls[i] on the form; GetControlIndex relies on this
                // match.
                _controlInfoList.Add(t_info);
            }
            return count;
        }
        public int GetControlCount()
        {
            return _controlInfoList.Count;
        }
        public string GetControlName(int index)
        {
            return _controlInfoList[index].Name;
        }
        public ControlInfo GetInfo(int index)
        {
            return _controlInfoList[index];
        }
        /// <summary>
        /// Focus and the wait happen for every category, but only NumericUpDown (Value) and Label
        /// (Text) are changed and logged; other categories are left as they are.
        /// </summary>
        public void SetValue(string controlName, decimal value)
        {
            int index = GetControlIndex(controlName);
            ControlInfo t_info = _controlInfoList[index];
            t_mainForm.Controls[index].Focus();
            TakeWait();
            if (t_info.Category == ControlInfo.ControlCategory.NumericUpDown)
            {
                WriteLog(String.Format("NumericUpDown[{0}]値[{1}]セット", controlName, value));
                t_mainForm.Controls[index].Value = value;
            }
            else if (t_info.Category == ControlInfo.ControlCategory.Label)
            {
                WriteLog(String.Format("Label[{0}]値[{1}]セット", controlName, value));
                t_mainForm.Controls[index].Text = value.ToString();
            }
        }
        /// <summary>
        /// Only GroupBox controls react: the child whose Name equals value is checked, which in
        /// Windows Forms unchecks its sibling radio buttons. If no child matches, nothing changes
        /// and nothing is logged.
        /// </summary>
        public void SetValue(string controlName, string value)
        {
            int index = GetControlIndex(controlName);
            ControlInfo t_info = _controlInfoList[index];
            t_mainForm.Controls[index].Focus();
            TakeWait();
            if (t_info.Category == ControlInfo.ControlCategory.GroupBox)
            {
                dynamic groupBox = t_mainForm.Controls[index];
                int radioButtonCount = groupBox.Controls.Count;
                for (int i = 0; i < radioButtonCount; i++)
                {
                    dynamic radioButton = groupBox.Controls[i];
                    string t_name = radioButton.Name;
                    if (t_name == value)
                    {
                        WriteLog(String.Format("GroupBox[{0}]をチェック", t_name));
                        radioButton.Checked = true;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Each script line is "name&lt;TAB&gt;value[&lt;TAB&gt;CLICK]". Blank lines and lines
        /// whose first character is '#' are skipped, so "  #x" is not a comment. Lines with fewer
        /// than two fields are ignored.
        /// </summary>
        public void SetValues(string[] values)
        {
            foreach(string item in values)
            {
                if (!string.IsNullOrWhiteSpace(item))
                {
                    if (item.Substring(0,1) != "#")
                    {
                        string[] t_values = item.Split('\t');
                        if (t_values.Length >= 2)
                        {
                            // The third field is trimmed and matched without regard to case, so
                            // "ok\t\tclick" clicks the button ok and ignores the empty second
                            // field.
                            if (t_values.Length >= 3 && t_values[2].ToUpper().Trim() == "CLICK")
                            {
                                Invoke(t_values[0]);
                            }
                            else 
                            {
                                // An unknown name throws ArgumentException here, which stops the
                                // rest of the script.
                                int index = GetControlIndex(t_values[0]);
                                ControlInfo t_info = _controlInfoList[index];
                                if (t_info.Category == ControlInfo.ControlCategory.NumericUpDown)
                                {
                                    // "count\t5" sets the NumericUpDown count to 5; a non-numeric
                                    // value makes decimal.Parse throw FormatException.
                                    SetValue(t_values[0], decimal.Parse(t_values[1]));
                                }
                                else if (t_info.Category == ControlInfo.ControlCategory.GroupBox)
                                {
                                    // For a GroupBox, the second field is the Name of the radio
                                    // button to check. Labels and Buttons without CLICK fall
                                    // through and are ignored.
                                    SetValue(t_values[0], t_values[1]);
                                }
                            }
                        }
                    }
                }
            }
        }
        public void WriteLog(string newLine)
        {
            // A null or blank LogFilePath turns logging off; otherwise each entry is appended with
            // CRLF, and the file is created if it is missing.
            if (!string.IsNullOrWhiteSpace(LogFilePath))
            {
                File.AppendAllText(LogFilePath, string.Format("{0}\r\n", newLine));
            }
        }
        /// <summary>
        /// Returns the position of the first control whose Name equals controlName. If nothing
        /// matches, it throws ArgumentException naming the control.
        /// </summary>
        private int GetControlIndex(string controlName)
        {
            int index = 0;
            for (; index < _controlInfoList.Count; index++)
            {
                if (_controlInfoList[index].Name == controlName)
                {
                    break;
                }
            }
            if (index == _controlInfoList.Count) throw new ArgumentException(String.Format("コントロール[{0}]がありません", controlName), "controlName");
            return index;
        }
        /// <summary>
        /// A Label gives its Text, a NumericUpDown gives its Value as a string, and a GroupBox
        /// gives the Name of the first checked radio button. The result is an empty string for
        /// Buttons, unknown types or a group with nothing checked.
        /// </summary>
        public string GetText(string controlName)
        {
            string returnValue = "";
            int index = GetControlIndex(controlName);
            ControlInfo t_info = _controlInfoList[index];
            if (t_info.Category == ControlInfo.ControlCategory.Label)
            {
                returnValue = t_mainForm.Controls[index].Text.ToString();
            }
            else if (t_info.Category == ControlInfo.ControlCategory.NumericUpDown)
            {
                returnValue = t_mainForm.Controls[index].Value.ToString();
            }
            else if (t_info.Category == ControlInfo.ControlCategory.GroupBox)
            {
                dynamic groupBox = t_mainForm.Controls[index];
                int radioButtonCount = groupBox.Controls.Count;
                for (int i = 0; i < radioButtonCount; i++)
                {
                    dynamic radioButton = groupBox.Controls[i];
                    if (radioButton.Checked)
                    {
                        returnValue = radioButton.Name;
                        break;
                    }

                }
            }
            return returnValue;
        }
        /// <summary>
        /// Returns 0 for categories other than Label and NumericUpDown. A Label reading "12.5"
        /// returns 12.5, and non-numeric label text makes decimal.Parse throw.
        /// </summary>
        public decimal GetValue(string controlName)
        {
            decimal returnValue = 0;
            int index = GetControlIndex(controlName);
            ControlInfo t_info = _controlInfoList[index];
            if (t_info.Category == ControlInfo.ControlCategory.Label)
            {
                returnValue = decimal.Parse(t_mainForm.Controls[index].Text.ToString());
            }
            else if (t_info.Category == ControlInfo.ControlCategory.NumericUpDown)
            {
                returnValue = t_mainForm.Controls[index].Value;
            }
            return returnValue;
        }
        /// <summary>
        /// Only Button controls are clicked; other categories are ignored without an error or a log
        /// entry.
        /// </summary>
        public void Invoke(string controlName)
        {
            int index = GetControlIndex(controlName);
            ControlInfo t_info = _controlInfoList[index];
            if (t_info.Category == ControlInfo.ControlCategory.Button)
            {

                t_mainForm.Controls[index].Focus();
                TakeWait();
                // Raises the button's Click event by calling OnClick inside the target instead of
                // sending mouse input; the waits before and after give the UI time to settle when
                // waiting is on.
                t_mainForm.Controls[index].OnClick(new EventArgs());
                TakeWait();
            }
        }
        /// <summary>
        /// Blocks the calling runner thread, not the target application.
        /// </summary>
        private void TakeWait()
        {
            if (WaitFlag)
            {
                System.Threading.Thread.Sleep(WaitTime);
            }
        }
    }
}
