// Stand-in for LogicNP's ShComboBox control: a small working replacement, written from this project's calls.
namespace LogicNP.ShComboBoxControl
{
    /// <summary>The border of a <see cref="ShComboBox"/>.</summary>
    public enum BorderStyles { None, Fixed3D }

    /// <summary>Where a custom item goes in a <see cref="ShComboBox"/>.</summary>
    public enum CustomItemParents { RootFolder }
}
