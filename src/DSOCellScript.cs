using UnityEngine.UI;

/// <summary>
/// A search result row: the object's icon, its name and a line of detail.
/// </summary>
public class DSOCellScript : CellScript
{
    public Image dsoImage;
    public Text mainText;
    public Text detailText;
}
