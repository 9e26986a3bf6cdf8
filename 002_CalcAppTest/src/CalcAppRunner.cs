/*
 * Runs one test case: sets its values, triggers the calculation, then logs the amount text read
 * back.
 */
using System;
using STAR.RunnerFramework;

namespace CalcAppTest
{
    public class CalcAppRunner : RunnerBase
    {
        public void RunTest(string[] testCase)
        {
            SetValues(testCase);

            WriteLog("計算実行");
            Invoke("計算");

            // Read after Invoke, so the logged text follows the calculation just run.
            string kingaku = GetText("金額");
            WriteLog(String.Format("計算結果:金額=[{0}]", kingaku));
        }
    }
}
