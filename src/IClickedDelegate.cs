using UnityEngine;

/// <summary>
/// Implemented by the panel that a cell reports its clicks to.
/// </summary>
public interface IClickedDelegate
{
    void CellClicked(GameObject cell);
}
