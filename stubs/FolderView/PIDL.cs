// Stand-in for LogicNP's FolderView control: a small working replacement, written from this project's calls.
namespace LogicNP.FolderViewControl
{
    /// <summary>A shell item identifier that shortcut items may keep; real folders are named by their paths, so it carries nothing.</summary>
    public class PIDL
    {
    }
}
