/*
 * Every handler passes its click straight to the single OurGalaxy.instance and checks nothing
 * itself, so that instance must be set before any button is pressed, and each Button argument is
 * handed on unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds the canvas's controls for OurGalaxy.LoadCanvas, and hands the toolbar's buttons on to
/// OurGalaxy (a prefab's buttons cannot point at the scene's OurGalaxy object themselves).
/// </summary>
public class CanvasScript : MonoBehaviour
{
    public GameObject toolbar;
    public Button zoomInBtn;
    public Button zoomOutBtn;
    public Button galaxyBtn;
    public Button skyBtn;
    public Image galaxyBtnImage;
    public Image skyBtnImage;
    public Text distanceLabel;
    public Text fovLabel;
    public Text quickInfoLabel;
    public Text fpsLabel;
    public GameObject skyViewPanel;

    public void SearchClicked()
    {
        OurGalaxy.instance.SearchClicked();
    }

    public void InfoClicked()
    {
        OurGalaxy.instance.InfoClicked();
    }

    public void ViewsClicked()
    {
        OurGalaxy.instance.ViewsClicked();
    }

    public void MenuClicked()
    {
        OurGalaxy.instance.MenuClicked();
    }

    public void HelpClicked()
    {
        OurGalaxy.instance.HelpClicked();
    }

    public void NightVisionClicked()
    {
        OurGalaxy.instance.NightVisionClicked();
    }

    /// <summary>
    /// The pressed Button is passed on as it is, leaving OurGalaxy to work out which button it was.
    /// </summary>
    public void ToggleSkyView(Button button)
    {
        OurGalaxy.instance.ToggleSkyView(button);
    }

    /// <summary>
    /// Press and release arrive as two separate calls naming the same Button, and OurGalaxy
    /// receives them in that order through this method and ZoomBtnUp.
    /// </summary>
    public void ZoomBtnDown(Button button)
    {
        OurGalaxy.instance.ZoomBtnDown(button);
    }

    public void ZoomBtnUp(Button button)
    {
        OurGalaxy.instance.ZoomBtnUp(button);
    }
}
