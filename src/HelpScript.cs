using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the help text from Resources/Help. The text is split into sections by lines of the form
/// "[section: ID]"; the panel shows the text from the section named by initialLinkID to the end,
/// or all of it when no section has that ID.
/// </summary>
public class HelpScript : PanelScript
{
    private const string SectionStart = "[section:";

    // Set by OurGalaxy right after PushModal, before Start runs.
    public string initialLinkID;
    public Text helpText;

    void Start()
    {
        string[] lines = Resources.Load<TextAsset>("Help").text.Replace("\r", "").Split('\n');

        int first = 0;
        for (int i = 0; i < lines.Length && !string.IsNullOrEmpty(initialLinkID); i++)
        {
            if (SectionID(lines[i]) == initialLinkID)
            {
                first = i;
                break;
            }
        }

        List<string> shown = new List<string>();
        for (int i = first; i < lines.Length; i++)
        {
            if (SectionID(lines[i]) == null)
            {
                shown.Add(lines[i]);
            }
        }
        helpText.text = string.Join("\n", shown).Trim();
    }

    /// <summary>
    /// The ID of a section line, or null for any other line.
    /// </summary>
    private static string SectionID(string line)
    {
        line = line.Trim();
        if (line.StartsWith(SectionStart) && line.EndsWith("]"))
        {
            return line.Substring(SectionStart.Length, line.Length - SectionStart.Length - 1).Trim();
        }
        return null;
    }
}
