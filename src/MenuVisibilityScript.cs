/*
 * Keeps a panel of checkbox cells in step with the galaxy's display settings. Start copies the
 * stored values into each cell's checked state. CellClicked flips the clicked cell, writes the new
 * state back to the matching settings value and then calls the matching OurGalaxy change handler.
 * The FPS toggle is stored in PlayerPrefs under "ShowFPS" instead of in the settings values.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuVisibilityScript : PanelScript {
	public CheckedCellScript showGalacticAxesScript;
	public CheckedCellScript showThinDiskScript;
	public CheckedCellScript showThickDiskScript;
	public CheckedCellScript showStellarHaloScript;
	public CheckedCellScript showGalacticBulgeScript;
	public CheckedCellScript showDarkMatterHaloScript;
	public CheckedCellScript scaleDeepSkyObjectsScript;
	public CheckedCellScript showFPSScript;

	/// <summary>
	/// The cell is toggled before the comparisons, so each branch below reads the already-flipped
	/// value rather than the state shown before the click.
	/// </summary>
	public override void CellClicked(GameObject cell) {
		CheckedCellScript checkedCellScript = cell.GetComponent<CheckedCellScript>();
		if (checkedCellScript != null)
			checkedCellScript.IsChecked = !checkedCellScript.IsChecked;

		// Each branch writes the setting first and only then calls its handler, so the handler
		// runs after the setting already holds the new value.
		if (checkedCellScript == showGalacticAxesScript) {
			OurGalaxy.settingsMgr.values.showAxes = checkedCellScript.IsChecked;
			OurGalaxy.instance.ShowAxesChanged();
		}

		else if (checkedCellScript == showThinDiskScript) {
			OurGalaxy.settingsMgr.values.showThinDisk = checkedCellScript.IsChecked;
			OurGalaxy.instance.ShowThinDiskChanged();
		}

		else if (checkedCellScript == showThickDiskScript) {
			OurGalaxy.settingsMgr.values.showThickDisk = checkedCellScript.IsChecked;
			OurGalaxy.instance.ShowThickDiskChanged();
		}

		else if (checkedCellScript == showGalacticBulgeScript) {
			OurGalaxy.settingsMgr.values.showGalacticBulge = checkedCellScript.IsChecked;
			OurGalaxy.instance.ShowGalacticBulgeChanged();
		}

		else if (checkedCellScript == showStellarHaloScript) {
			OurGalaxy.settingsMgr.values.showStellarHalo = checkedCellScript.IsChecked;
			OurGalaxy.instance.ShowStellarHaloChanged();
		}

		else if (checkedCellScript == showDarkMatterHaloScript) {
			OurGalaxy.settingsMgr.values.showDarkMatterHalo = checkedCellScript.IsChecked;
			OurGalaxy.instance.ShowDarkMatterHaloChanged();
		}

		else if (checkedCellScript == scaleDeepSkyObjectsScript) {
			OurGalaxy.settingsMgr.values.scaleDSOs = checkedCellScript.IsChecked;
			OurGalaxy.instance.ScaleDeepSkyObjectsChanged();
		}

		else if (checkedCellScript == showFPSScript) {
			// Stored as 1 or 0 because PlayerPrefs keeps ints, not bools. Start treats any value
			// above 0 as checked.
			bool boolVal = checkedCellScript.IsChecked;
			PlayerPrefs.SetInt("ShowFPS", boolVal ? 1 : 0);
			OurGalaxy.instance.ShowFPSChanged();
		}
	}

	/// <summary>
	/// Sets IsChecked directly and calls no change handler, so starting the panel only mirrors the
	/// current settings and changes nothing in the view.
	/// </summary>
	void Start() {
		SettingsValues vals = OurGalaxy.settingsMgr.values;
		showGalacticAxesScript.IsChecked = vals.showAxes;
		showThinDiskScript.IsChecked = vals.showThinDisk;
		showThickDiskScript.IsChecked = vals.showThickDisk;
		showGalacticBulgeScript.IsChecked = vals.showGalacticBulge;
		showStellarHaloScript.IsChecked = vals.showStellarHalo;
		showDarkMatterHaloScript.IsChecked = vals.showDarkMatterHalo;
		scaleDeepSkyObjectsScript.IsChecked = vals.scaleDSOs;

		// Defaults to 0 when the key has never been written, so the FPS cell starts unchecked
		// until the user turns it on.
		int showFPSInt = PlayerPrefs.GetInt("ShowFPS", 0);
		showFPSScript.IsChecked = showFPSInt > 0;
	}

}
