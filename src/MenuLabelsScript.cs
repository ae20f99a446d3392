/*
 * Keeps the labels menu panel and the shared label settings in step. Start copies the stored
 * settings into the checkboxes and sliders. After that, a checkbox click flips the box, writes its
 * new state into the matching settings field and calls the matching change method on the galaxy,
 * while a slider change passes its value to the galaxy. The remove-all cell clears the labels and
 * then refreshes the sky view's object labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuLabelsScript : PanelScript {
	/// <summary>
	/// CellClicked and SliderChanged tell cells apart by comparing against these fields, so each
	/// field must hold a different cell.
	/// </summary>
	public CheckedCellScript labelArmsScript;
	public CheckedCellScript labelBrightStarsScript;
	public CheckedCellScript labelDeepSkyScript;
	public CheckedCellScript showConstellationLabelsGVScript;
	public CheckedCellScript showConstellationLabelsSVScript;
	public CheckedCellScript showConstellationSectorsScript;
	public SliderCellScript brightStarsLimitScript;
	public SliderCellScript deepSkyLimitScript;
	public CellScript removeAllLabelsScript;

	/// <summary>
	/// Toggles the clicked check cell first, so every branch below reads the new state.
	/// </summary>
	public override void CellClicked(GameObject cell) {
		CellScript cellScript = cell.GetComponent<CellScript>();
		if (cellScript == null)
			return;

		// This cell is handled before the cast below and leaves by return, so it is never toggled
		// or stored in the settings.
		if (cellScript == removeAllLabelsScript) {
			OurGalaxy.instance.RemoveAllLabels();
			// RemoveAllLabels leaves the sky view's labels alone.
			if (OurGalaxy.instance.SkyViewWantsUpdate)
				OurGalaxy.instance.SkyViewScript.UpdateDSOLabels();
			return;
		}

		// Cells that are not checkboxes stop here, sliders among them; sliders report through
		// SliderChanged instead.
		CheckedCellScript checkedCellScript = cellScript as CheckedCellScript;
		if (checkedCellScript == null)
			return;
		checkedCellScript.IsChecked = !checkedCellScript.IsChecked;
		// SettingsMgr serializes these values, so a change written here goes into the next saved
		// or shared view.
		SettingsValues vals = OurGalaxy.settingsMgr.values;

		if (checkedCellScript == labelArmsScript) {
			vals.labelArms = checkedCellScript.IsChecked;
			OurGalaxy.instance.LabelArmsChanged();
		}

		else if (checkedCellScript == labelBrightStarsScript) {
			vals.labelBrightStars = checkedCellScript.IsChecked;
			OurGalaxy.instance.LabelStarsChanged();
		}

		else if (checkedCellScript == labelDeepSkyScript) {
			vals.labelDeepSky = checkedCellScript.IsChecked;
			OurGalaxy.instance.LabelDSOsChanged();
		}

		else if (checkedCellScript == showConstellationLabelsGVScript) {
			vals.showConstellationLabelsGV = checkedCellScript.IsChecked;
			OurGalaxy.instance.LabelConstellationsGVChanged();
		}

		else if (checkedCellScript == showConstellationLabelsSVScript) {
			vals.showConstellationLabelsSV = checkedCellScript.IsChecked;
			OurGalaxy.instance.LabelConstellationsSVChanged();
		}

		else if (checkedCellScript == showConstellationSectorsScript) {
			vals.showConstellationSectors = checkedCellScript.IsChecked;
			OurGalaxy.instance.ShowConstellationSectorsChanged();
		}
	}

	/// <summary>
	/// Unlike CellClicked, this writes nothing to the settings; the value goes only to the galaxy's
	/// limit methods.
	/// </summary>
	public override void SliderChanged(GameObject cell) {
		SliderCellScript sliderCellScript = cell.GetComponent<SliderCellScript>();
		if (sliderCellScript == brightStarsLimitScript)
			OurGalaxy.instance.UpdateBrightStarLimit(sliderCellScript.slider.value);
		else if (sliderCellScript == deepSkyLimitScript)
			OurGalaxy.instance.UpdateDeepSkyLimit(sliderCellScript.slider.value);
	}

	/// <summary>
	/// Sets each checkbox and slider from the stored settings without going through CellClicked or
	/// SliderChanged, so no change handler fires while the panel opens.
	/// </summary>
	void Start() {
		SettingsValues vals = OurGalaxy.settingsMgr.values;
		labelArmsScript.IsChecked = vals.labelArms;
		labelBrightStarsScript.IsChecked = vals.labelBrightStars;
		labelDeepSkyScript.IsChecked = vals.labelDeepSky;
		showConstellationLabelsGVScript.IsChecked = vals.showConstellationLabelsGV;
		showConstellationLabelsSVScript.IsChecked = vals.showConstellationLabelsSV;
		showConstellationSectorsScript.IsChecked = vals.showConstellationSectors;
		brightStarsLimitScript.SetValue(vals.labelBrightStarsLimit);
		deepSkyLimitScript.SetValue(vals.labelDeepSkyLimit);
	}

}
