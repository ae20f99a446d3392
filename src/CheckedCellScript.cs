using UnityEngine;

/// <summary>
/// A cell with a check mark; the check mark's active state is the checked state.
/// </summary>
public class CheckedCellScript : CellScript
{
    public GameObject checkMark;

    public bool IsChecked
    {
        get { return checkMark.activeSelf; }
        set { checkMark.SetActive(value); }
    }
}
