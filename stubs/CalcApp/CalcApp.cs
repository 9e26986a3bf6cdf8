// Stand-in for the calculator application under test, which is another program and not part of this
// project. Its main form holds the controls that CalcAppRunner and the sample test sets drive, by Name.
// The label comes first in tab order though it is added last, so tab order and control order differ.
using System;
using System.Windows.Forms;

namespace CalcApp
{
    public class CalcForm : Form
    {
        private readonly NumericUpDown _tanka = new NumericUpDown { Name = "単価", Maximum = 1000000, TabIndex = 1, Top = 10 };
        private readonly NumericUpDown _suryo = new NumericUpDown { Name = "数量", Maximum = 1000, TabIndex = 2, Top = 40 };
        private readonly GroupBox _zeiritsu = new GroupBox { Name = "税率", Text = "税率", TabIndex = 3, Top = 70, Height = 80 };
        private readonly RadioButton _hyojun = new RadioButton { Name = "標準税率", Text = "標準税率 10%", Checked = true, Top = 20 };
        private readonly RadioButton _keigen = new RadioButton { Name = "軽減税率", Text = "軽減税率 8%", Top = 45 };
        private readonly Button _keisan = new Button { Name = "計算", Text = "計算", TabIndex = 4, Top = 160 };
        private readonly Label _kingaku = new Label { Name = "金額", Text = "", TabIndex = 0, Top = 190 };

        public CalcForm()
        {
            Text = "CalcApp";
            _zeiritsu.Controls.Add(_hyojun);
            _zeiritsu.Controls.Add(_keigen);
            Controls.Add(_tanka);
            Controls.Add(_suryo);
            Controls.Add(_zeiritsu);
            Controls.Add(_keisan);
            Controls.Add(_kingaku);
            _keisan.Click += (sender, e) =>
            {
                decimal rate = _hyojun.Checked ? 10 : 8;
                _kingaku.Text = Math.Floor(_tanka.Value * _suryo.Value * (100 + rate) / 100).ToString();
            };
        }

        [STAThread]
        static void Main()
        {
            Application.Run(new CalcForm());
        }
    }
}
