namespace Seagull.Framework.Controls
{
    /// <summary>
    /// One combo box entry for data binding: bind DisplayMember to "DisplayMember" and
    /// ValueMember to "ValueMember".
    /// </summary>
    public class ComboBoxData
    {
        public ComboBoxData(string displayMember, string valueMember)
        {
            DisplayMember = displayMember;
            ValueMember = valueMember;
        }

        public string DisplayMember { get; private set; }

        public string ValueMember { get; private set; }

        public override string ToString()
        {
            return DisplayMember;
        }
    }
}
