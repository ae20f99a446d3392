using UnityEngine;

/// <summary>
/// A table cell. Its Button calls OnClick, which hands the cell to the panel in clickedDelegate.
/// </summary>
public class CellScript : MonoBehaviour
{
    public int index;
    public GameObject clickedDelegate;

    public void OnClick()
    {
        clickedDelegate.GetComponent<IClickedDelegate>().CellClicked(gameObject);
    }
}
