/*
 * Puts the localized string for stringId into this object's Text on Start, on enable and on
 * OnLanguageChanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeText : MonoBehaviour {

    public string stringId;

    // Use this for initialization
    void Start ()
    {
        Refresh();
    }
    void OnEnable()
    {
        Refresh();
    }
    void OnLanguageChanged ()
    {
        Refresh();
    }

    void Refresh()
    {
        if (Global.desc == null)
        {
            return; // still Application.LoadLevel is not finished
        }

        Text label = GetComponent<Text>();
        if (label == null)
        {
            return;
        }

        // If the descriptions, the Text component or the string entry is missing, the current text
        // is left unchanged.
        Strings str = Global.desc.getStrings(stringId);
        if (str == null)
        {
            return;
        }

        label.text = str.text;
    }
}
