/*
 * Describes one control by name, tab order and kind, with the kinds listed in a nested enum.
 */
namespace STAR.RunnerFramework
{
    public class ControlInfo
    {
        public enum ControlCategory
        {
            None,

            Label,
            NumericUpDown,
            GroupBox,
            Button
        }

        public string Name { get; set; }
        public int TabIndex { get; set; }
        /// <summary>
        /// Defaults to None until assigned, since None is the enum's zero value.
        /// </summary>
        public ControlCategory Category { get; set; }
    }
}
