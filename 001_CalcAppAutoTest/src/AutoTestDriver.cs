using System;
using System.IO;
using STAR.RunnerFramework;
using CalcAppTest;

namespace CalcAppAutoTest
{
    class AutoTestDriver
    {
        static void Main(string[] args)
        {
            //パラメータの入力チェック
            if (args.Length < 3) return;

            //パラメータを格納する変数
            string appPath = null;
            // If no "/T=" argument is given, this stays null and Directory.GetFiles throws.
            string testsPath = null;
            string logPath = null;
            bool waitFlag = false;

            //パラメータのデコードをおこなう
            foreach (string wParam in args)
            {
                string wKey;
                // Arguments shorter than 3 characters use a 2-character key, so "/W" can match; a
                // 0- or 1-character argument makes Substring(0, 2) throw.
                if (wParam.Length < 3)
                {
                    wKey = wParam.Substring(0, 2).ToUpper();
                }
                else
                {
                    wKey = wParam.Substring(0, 3).ToUpper();
                }

                // Keys are upper-cased before matching, so "/a=" works too; later duplicates
                // overwrite earlier ones, and unknown arguments are ignored.
                if (wKey == "/A=")
                {
                    appPath = wParam.Substring(3);
                }
                else if (wKey == "/T=")
                {
                    testsPath = wParam.Substring(3);
                }
                else if (wKey == "/L=")
                {
                    logPath = wParam.Substring(3);
                }
                else if (wKey == "/W")
                {
                    waitFlag = true;
                }
            }

            CalcAppRunner nRunner = new CalcAppRunner();
            nRunner.WaitFlag = waitFlag;
            nRunner.WaitTime = 500;
            nRunner.TargetPath = appPath;
            nRunner.LogFilePath = logPath;

            //テストセットファイルの一覧を取得する
            string[] nInputFiles = Directory.GetFiles(testsPath);

            //テストを準備をする
            nRunner.SetUp();

            // Every file in the folder is run, not only .txt files; only the .txt ones get a
            // test-set header in the log.
            foreach (string wFile in nInputFiles)
            {
                FileInfo nFileInfo = new FileInfo(wFile);
                //テストセットのファイル名をログに出力する
                if (nFileInfo.Extension.ToUpper() == ".TXT") nRunner.WriteLog(String.Format("※※※テストセット[{0}]※※※", nFileInfo.Name));
                //ファイルを１行づつ読み込む
                string[] nInputLines = System.IO.File.ReadAllLines(wFile);

                //テストセットを実施する
                nRunner.RunTest(nInputLines);
            }
            //テストを終了する
            nRunner.TearDown();
        }
    }
}
