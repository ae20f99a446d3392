using UnityEngine.UI;

/// <summary>
/// A row of the constellations view; its info button calls InfoClicked.
/// </summary>
public class ConstellationsCellScript : CellScript
{
    public Text mainText;
    public ViewsConstellationsScript viewsConstellationScript;

    public void InfoClicked()
    {
        viewsConstellationScript.ShowInfoForCell(this);
    }
}
