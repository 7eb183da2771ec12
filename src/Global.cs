/*
 * Holds the process-wide description tables, user data and touch manager in static fields.
 * Initialize fills them once, in order: descriptions, then user data, then the touch manager.
 * Later calls do nothing.
 */
using Newtonsoft.Json;
using UnityEngine;

public class Global
{
    public static DescriptionManager desc;
    public static UserData userData;
    public static TouchManager touch;

    SystemLanguage systemLanguage
    {
        get
        {
            return Application.systemLanguage;
        }
    }

    public static void LoadUserData()
    {
        // When the stored data deserializes to null, fresh defaults are created and saved instead.
        string json = PlayerPrefs.GetString("data");
        
        UserData newData = JsonConvert.DeserializeObject<UserData>(json);
        if (newData != null)
        {
            userData = newData;
        }
        else
        {
            SetupInitialData();
        }

        // A missing name or language is filled in even for loaded data: a random name, and a
        // country code from the system language.
        if (string.IsNullOrEmpty(userData.lastUserName))
        {
            userData.SetRandomName();
        }

        if (string.IsNullOrEmpty(userData.settingLanguage))
        {
            userData.settingLanguage = Util.ToCountryCode(Application.systemLanguage);
        }
    }

    public static void SetupInitialData()
    {
        userData = new UserData();
        userData.SetupInitialData();
        userData.Save();
    }

    /// <summary>
    /// Guards Initialize only; calling LoadDescription directly still rebuilds desc.
    /// </summary>
    private static bool initialized = false;

    public static void Initialize()
    {
        if (initialized)
        {
            return;
        }

        LoadDescription();
        LoadUserData();
        touch = new TouchManager();

        initialized = true;
    }

    public static void LoadDescription()
    {
        desc = new DescriptionManager();
    }
}
