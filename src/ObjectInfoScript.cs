/*
 * Builds an information panel for one deep-sky object, or for the galaxy itself when currentDSO is
 * null. Start fills a list with title/value cells made from a prefab and formats each value from
 * the object's fields. It then moves the description, web-search and external-app items to the end
 * and sets the toolbar buttons. The add, center and remove actions change what OurGalaxy shows,
 * refresh the buttons and close modals through PopModalTo(null). currentDSO is read in Start to
 * choose what to build, so it is set before Start runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class ObjectInfoScript : PanelScript {
	public Button addButton;
	public Button centerButton;
	public Button removeButton;
	public GameObject contentView;
	public GameObject infoCellPrefab;
	public GameObject descText;
	public GameObject toolbar;
	public GameObject searchWebButton;
	public GameObject openInSkySafariButton;

	public DSO currentDSO;

	/// <summary>
	/// Appends one row under contentView. The prefab needs children named "Title Text" and "Value
	/// Text" that carry Text components, or Find returns null and the lookup throws.
	/// </summary>
	void AddCell(string title, string value) {
		GameObject newCell = Instantiate(infoCellPrefab, contentView.transform, false);
		GameObject titleTextObj = newCell.transform.Find("Title Text").gameObject;
		titleTextObj.GetComponent<Text>().text = title;
		GameObject valueTextObj = newCell.transform.Find("Value Text").gameObject;
		valueTextObj.GetComponent<Text>().text = value;
	}

	public void AddToView() {
		// Does nothing while the button is disabled; UpdateButtons disables it when the object is
		// already visible.
		if (addButton.interactable) {
			OurGalaxy ourGalaxy = OurGalaxy.instance;
			ourGalaxy.ShowDSO(currentDSO);
			ourGalaxy.UpdateAfterAddOrRemove();
			ourGalaxy.SelectDSO(currentDSO);  // to scroll it into view if necessary
			UpdateButtons();
			ourGalaxy.PopModalTo(null);
		}
	}

	public void CenterInView() {
		if (centerButton.interactable) {
			OurGalaxy ourGalaxy = OurGalaxy.instance;
			ourGalaxy.CenterOnSelectedObject();
			ourGalaxy.PopModalTo(null);
		}
	}

	public void OpenInSkySafari() {
		string nameToTry = Uri.EscapeDataString(currentDSO.DisplayName);
		Application.OpenURL("skyobject://" + nameToTry);
	}

	public void RemoveFromView() {
		if (removeButton.interactable) {
			OurGalaxy ourGalaxy = OurGalaxy.instance;
			ourGalaxy.RemoveDSO(currentDSO);
			ourGalaxy.UpdateAfterAddOrRemove();
			UpdateButtons();
			ourGalaxy.PopModalTo(null);
		}
	}

	public void SearchWebClicked() {
		// With no object the query names the galaxy. Otherwise it is all of the object's names
		// followed by its type string, URL-escaped before being appended to the DuckDuckGo query.
		string searchStr = "";

		if (currentDSO == null)
			searchStr = "Milky Way Galaxy";

		else {
			string currentNamesStr = currentDSO.CreateNamesStr();
			string typeStr = TypeStrFor(currentDSO);
			searchStr = currentNamesStr + " " + typeStr;
		}

		Application.OpenURL("https://duckduckgo.com/?q=" + UnityWebRequest.EscapeURL(searchStr));

	}

	public void ShowBackButton(bool showIt) {
		backButton.SetActive(showIt);
	}

	void Start() {
		string title = "";

		// The galaxy case hides the toolbar, shows fixed values and loads its description from the
		// Resources text asset Info/TheGalaxy, with a newline put in front of it.
		if (currentDSO == null) {
			title = "The Galaxy";
			toolbar.SetActive(false);
			AddCell("Names:", "The Milky Way,\nThe Galaxy");
			AddCell("Classification:", "Barred Spiral; Type Sbc");
			AddCell("Number of stars:", "~200 billion");
			AddCell("Diameter of Disk:", "100,000 light-years");
			AddCell("Distance to Center:", "26,500 light-years");
			AddCell("Disk Thickness:", "1,000 - 2,000 light-years");
			AddCell("Bulge Thickness:", "7,000 light-years");
			AddCell("Total Mass:", "~1.5 Trillion Suns");
			AddCell("Total Luminosity:", "~10 Billion Suns");
			Text descTextComp = descText.GetComponent<Text>();
			TextAsset allText = (TextAsset)Resources.Load("Info/TheGalaxy");
			descTextComp.text = "\n" + allText.text;
		}

		else {
			title = currentDSO.DisplayName;
			descText.SetActive(false);

			bool isSun = currentDSO == Database.sunDSO;

			string apparentSize = string.Format("{0:F2}' x {1:F2}'", currentDSO.ApparentWidth, currentDSO.ApparentHeight);

			string trueSize = string.Format("{0:F2} x {1:F2} ly", currentDSO.TrueWidth, currentDSO.TrueHeight);

			// Distances under 10 ly keep one decimal, so 4.24 gives "4.2 ly". From 10 up they are
			// rounded with group separators for the current culture, so 26500 gives "26,500 ly".
			string distance = currentDSO.Distance < 10f ? string.Format("{0:N1} ly", currentDSO.Distance) : string.Format("{0:N0} ly", currentDSO.Distance);
			// A value of 1000 marks an unknown magnitude here, and the same holds for absolute
			// magnitude and metallicity below. Age and luminosity use 0 for unknown instead.
			string magnitude = (currentDSO.Magnitude == 1000f) ? "Unknown" : string.Format("{0:F2}", currentDSO.Magnitude);

			string raStr = Coords.ToHhmmss(currentDSO.RA);
			string decStr = Coords.ToDdmmss(currentDSO.Dec);
			string constStr = ConstellationData.ConstellationForAbbr(currentDSO.Constellation);
			string absMagStr = (currentDSO.AbsoluteMag == 1000f) ? "Unknown" : string.Format("{0:F2}", currentDSO.AbsoluteMag);
			string galLon = string.Format("{0:F1}", currentDSO.GalLon);
			string galLat = string.Format("{0:F1}", currentDSO.GalLat);
			string ageStr = (currentDSO.Age == 0) ? "Unknown" : string.Format("{0:N0} Million years", currentDSO.Age);
			string luminosityStr;
			// Values above 10 are shown without decimals; 10 itself and anything below keep one
			// decimal, so exactly 10 gives "10.0 Suns".
			if (currentDSO.Luminosity == 0)
				luminosityStr = "Unknown";
			else if (currentDSO.Luminosity > 10)
				luminosityStr = string.Format("{0:N0} Suns", currentDSO.Luminosity);
			else
				luminosityStr = string.Format("{0:N1} Suns", currentDSO.Luminosity);

			(float x, float y, float z) pos = Utility.Xyz(currentDSO);
			string distFromPlaneStr = "";
			// Negative z counts as above the plane and its magnitude is shown. So z = -300 gives
			// "300 ly above the plane" and z = 300 gives "300 ly below the plane"; 0 reads as
			// above.
			if (pos.z <= 0)
				distFromPlaneStr = string.Format("{0:N0} ly above the plane", -pos.z);
			else
				distFromPlaneStr = string.Format("{0:N0} ly below the plane", pos.z);

			string distFromPOVStr = "Unknown";
			// Straight-line distance from the camera position to the object's Xyz position. For
			// example, offsets of 3, 4 and 0 give 5, shown as "5.0 ly".
			Vector3 eyePos = OurGalaxy.instance.cameraComp.transform.position;
			float dx = eyePos.x - pos.x;
			float dy = eyePos.y - pos.y;
			float dz = eyePos.z - pos.z;
			double rawDist = Math.Sqrt(dx * dx + dy * dy + dz * dz);
			distFromPOVStr = (rawDist < 10) ? string.Format("{0:N1} ly", rawDist) : string.Format("{0:N0} ly", rawDist);

			int type = currentDSO.Type;
			string typeStr = TypeStrFor(currentDSO);

			// Empty cells act as spacers between groups. The Sun skips constellation, distance and
			// coordinates. Stars skip both sizes, and the blazar/quasar type skips visual
			// magnitude and luminosity.
			AddCell("Names:", currentDSO.CreateNamesStr());
			AddCell("Type:", typeStr);
			if (isSun == false) {
				AddCell("Constellation:", constStr);
				AddCell("Distance From Earth:", distance);
			}
			AddCell("", "");
			if (type != (int)DSO.Type_.Star)
				AddCell("Apparent Size:", apparentSize);
			if (type != (int)DSO.Type_.BlazarQuasar)
				AddCell("Visual Magnitude:", magnitude);
			if (isSun == false) {
				AddCell("RA:", raStr);
				AddCell("Dec:", decStr);
				AddCell("Gal Lon:", galLon);
				AddCell("Gal Lat:", galLat);
			}
			AddCell("", "");
			if (type != (int)DSO.Type_.Star)
				AddCell("True Size:", trueSize);
			AddCell("Absolute Magnitude:", absMagStr);
			if (type != (int)DSO.Type_.BlazarQuasar)
				AddCell("Luminosity:", luminosityStr);
			if (type == (int)DSO.Type_.Star || type == (int)DSO.Type_.Pulsar) {
				// Only stars and pulsars show a spectral type; an empty string is shown as
				// "Unknown".
				string spectralTypeStr = (currentDSO.SpectralType.Length == 0) ? "Unknown" : currentDSO.SpectralType;
				AddCell("Spectral Type:", spectralTypeStr);
			}
			if (type == (int)DSO.Type_.Star || type == (int)DSO.Type_.Pulsar || type == (int)DSO.Type_.GlobularCluster) {
				string metallicityStr = (currentDSO.Metallicity == 1000) ? "Unknown" : string.Format("{0:F2}", currentDSO.Metallicity);
				AddCell("Metallicity:", metallicityStr);
			}
			if (currentDSO.Age > 0)
				AddCell("Age:", ageStr);
			AddCell("Dist From Galactic Plane:", distFromPlaneStr);
			AddCell("Dist From POV:", distFromPOVStr);
		}

		// Runs after every AddCell call, because each instantiated cell becomes the last child of
		// contentView.
		descText.transform.SetAsLastSibling();

		titleObj.GetComponent<Text>().text = title;

		searchWebButton.transform.SetAsLastSibling();

		if (currentDSO != null && 
				(Application.platform == RuntimePlatform.IPhonePlayer
				|| Application.platform == RuntimePlatform.OSXPlayer
				|| Application.platform == RuntimePlatform.OSXEditor))
			openInSkySafariButton.transform.SetAsLastSibling();
		else
			openInSkySafariButton.SetActive(false);

		UpdateButtons();

		// Recolors the whole panel, including the cells just created, which is why it comes last.
		if (Utility.NightVision)
			Utility.ColorizeForNightVision(gameObject);
	}

	/// <summary>
	/// Starts from the TypeNames entry indexed by the object's type. For the nebula type the codes
	/// E, R and E+R replace it with a fuller name, and any other code keeps the default.
	/// </summary>
	string TypeStrFor(DSO dso) {
		if (dso == null)
			return "";

		string typeStr = DSO.TypeNames[dso.Type];
		if (dso.Type == (int)DSO.Type_.NebGal) {
			if (currentDSO.NebulaTypeStr == "E")
				typeStr = "Emission Nebula";
			else if (currentDSO.NebulaTypeStr == "R")
				typeStr = "Reflection Nebula";
			else if (currentDSO.NebulaTypeStr == "E+R")
				typeStr = "Emission + Reflection Nebula";
		}

		return typeStr;
	}

	void UpdateButtons() {
		// Add is enabled only for hidden objects, while center and remove are enabled only for
		// visible ones. With no object the whole toolbar is hidden.
		if (currentDSO != null) {
			Utility.SetButtonEnabled(addButton, !currentDSO.Visible);
			Utility.SetButtonEnabled(centerButton, currentDSO.Visible);
			Utility.SetButtonEnabled(removeButton, currentDSO.Visible);
		}
		else
			toolbar.SetActive(false);
	}

}
