/*
 * Builds a table describing the controls of a target that an internal RunnerBase inspects, after
 * one of two SetUp overloads prepares that runner. TargetPath is copied into the runner only
 * inside the parameterless SetUp, so it must be set before that call. GetControlTable reads each
 * control's info and text by index and returns the rows ordered by tab index.
 */
using System.Collections.Generic;
using System.Data;

namespace STAR.RunnerFramework
{
    public class TestHelper
    {

        private RunnerBase _runnerBase;

        public string TargetPath { get; set; }

        public TestHelper()
        {
            _runnerBase = new RunnerBase();
        }

        /// <summary>
        /// Later changes to TargetPath do not reach the runner unless this method is called again.
        /// </summary>
        public void SetUp()
        {
            _runnerBase.TargetPath = TargetPath;
            _runnerBase.SetUp();
        }

        public void SetUp(System.Diagnostics.Process process)
        {
            _runnerBase.SetUp(process);
        }

        /// <summary>
        /// Each column is created without a DataType, so it defaults to string and the tab index is
        /// stored as text.
        /// </summary>
        public DataTable GetControlTable()
        {
            DataTable table = new DataTable();
            DataColumn column = new DataColumn();
            column.ColumnName = "controlTabIndex";
            table.Columns.Add(column);
            column = new DataColumn();
            column.ColumnName = "controlName";
            table.Columns.Add(column);
            column = new DataColumn();
            column.ColumnName = "controlValue";
            table.Columns.Add(column);
            column = new DataColumn();
            column.ColumnName = "controlCategory";
            table.Columns.Add(column);
            int count = _runnerBase.GetControlCount();
            // SortedList keys on tab index, then control order, so rows come out in tab order and
            // controls sharing a tab index keep their control order.
            SortedList<(int, int), DataRow> sortList = new SortedList<(int, int), DataRow>();

            for (var i = 0; i < count; i++)
            {
                var controlInfo = _runnerBase.GetInfo(i);
                DataRow newRow = table.NewRow();
                newRow["controlTabIndex"] = controlInfo.TabIndex;
                newRow["controlName"] = controlInfo.Name;
                newRow["controlValue"] = _runnerBase.GetText(controlInfo.Name);
                newRow["controlCategory"] = controlInfo.Category.ToString();
                // Keys cannot collide because i is unique. For example, tab indices 2, 1, 1 at i =
                // 0, 1, 2 come out as rows 1, 2, 0.
                sortList.Add((controlInfo.TabIndex, i), newRow);
            }

            // Rows from NewRow stay detached until they are added here in sorted order.
            foreach (var row in sortList.Values)
            {
               table.Rows.Add(row);
            }
            return table;
        }
    }
}
