/*
 * Reads command-line options naming the target application, a folder of test-set files and a log
 * file, and uses them to configure a CalcAppRunner. It then gives the runner the lines of each
 * file in that folder, one file at a time. SetUp runs once before any file is read, and TearDown
 * runs in the finally block even if reading a file or running a test throws. Fewer than three
 * arguments, or no /T= folder, ends the program before SetUp.
 */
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
            string testsPath = null;
            string logPath = null;
            bool waitFlag = false;

            //パラメータのデコードをおこなう
            foreach (string wParam in args)
            {
                string wKey;
                // Arguments shorter than 3 characters are the key as a whole, so "/W" can match.
                if (wParam.Length < 3)
                {
                    wKey = wParam.ToUpper();
                }
                else
                {
                    // Only the first three characters are compared, in upper case, so "/t=cases"
                    // matches "/T=" and Substring(3) leaves "cases" as testsPath.
                    wKey = wParam.Substring(0, 3).ToUpper();
                }

                // Unrecognized arguments are ignored, and a repeated key keeps its last value.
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

            //テストセットのフォルダの指定が無ければ終了する
            if (testsPath == null) return;

            //テストセットファイルの一覧を取得する
            string[] nInputFiles = Directory.GetFiles(testsPath);

            //テストを準備をする
            nRunner.SetUp();

            try
            {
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
            }
            finally
            {
                //テストを終了する
                nRunner.TearDown();
            }
        }
    }
}
