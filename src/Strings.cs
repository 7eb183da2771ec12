/*
 * Localized text row with one field per language code.
 */
using UnityEngine;

[System.Serializable]
public class Strings
{
    public string id;
    public string EN;
    public string KR;
    public string RU;
    public string JP;
    public string CN;

    public string text
    {
        get
        {
            // The language setting must equal a field name exactly, e.g. "KR"; unknown codes and
            // empty translations fall back to EN.
            var language = Global.userData.settingLanguage;
            System.Reflection.FieldInfo fieldInfo = typeof(Strings).GetField(language);
            if (fieldInfo == null)
            {
                return EN;
            }

            var translation = (string)fieldInfo.GetValue(this);
            return string.IsNullOrEmpty(translation) ? EN : translation;
        }
    }
}
