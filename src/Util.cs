/*
 * Static helpers and extension methods: a language-to-country-code table, reflective copying of
 * component members, a per-frame fade coroutine, Unix time conversion and directory creation.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

public static class Util
{
    public class LanguageInfo
    {
        public string code;
        public string name;
    }

    /// <summary>
    /// Only these five languages are mapped; ToCountryCode gives English's "US" for any other
    /// language.
    /// </summary>
    public static readonly Dictionary<SystemLanguage, LanguageInfo> COUNTRY_CODES = new Dictionary<SystemLanguage, LanguageInfo> {
        { SystemLanguage.English, new LanguageInfo { code = "US", name = "English"} },
        { SystemLanguage.Japanese, new LanguageInfo { code = "JP", name = "日本語"} },
        { SystemLanguage.Korean, new LanguageInfo { code = "KR", name = "한국어"} },
        { SystemLanguage.Russian, new LanguageInfo { code = "RU", name = "Русский"} },
        { SystemLanguage.ChineseSimplified, new LanguageInfo { code = "CN", name = "中文"} },
    };


    /// <summary>
    /// Copies writable properties, skipping any that throw, and all fields declared on the exact
    /// runtime type; DeclaredOnly leaves inherited members uncopied. Gives null when the two
    /// runtime types differ.
    /// </summary>
    public static T GetCopyOf<T>(this Component comp, T other) where T : Component
    {
        Type type = comp.GetType();
        if (type != other.GetType()) return null; // type mis-match
        BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        PropertyInfo[] pinfos = type.GetProperties(flags);
        foreach (var pinfo in pinfos)
        {
            if (pinfo.CanWrite)
            try {
                    pinfo.SetValue(comp, pinfo.GetValue(other, null), null);
            } catch {  }
                }
                FieldInfo[] finfos = type.GetFields(flags);
                foreach (var finfo in finfos)
                {
                    finfo.SetValue(comp, finfo.GetValue(other));
                }
                return comp as T;
    }

    public static T AddComponent<T>(this GameObject go, T toAdd) where T : Component
    {
        // The new T is added before copying, so if toAdd is a subclass of T the copy gives null
        // while the component stays attached.
        return go.AddComponent<T>().GetCopyOf(toAdd);
    }

    /// <summary>
    /// Calls action with t rising from 0 toward 1 once per frame, but never with exactly 1; with
    /// duration 2, the call at 0.5 s gets 0.25, and duration 0 makes no call.
    /// </summary>
    public static IEnumerator DoFade(float duration, System.Action<float> action)
    {
        float originalTime = Time.time;
        while (Time.time - originalTime < duration)
        {
            float t = (Time.time - originalTime) / duration;
            action(t);
            yield return null;
        }
    }

    public static int UnixTimeNow()
    {
        return (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
    }

    /// <summary>
    /// 서버의 unix time을 로컬 시간으로 변경
    /// </summary>
    /// <param name="unixTime"></param>
    /// <returns></returns>
    public static DateTime DateTimeFromUnixTime(int unixTime)
    {
        // Adds the current local UTC offset, so a unixTime of 3600 in UTC+9 gives the epoch plus
        // 10 hours.
        return new DateTime(1970, 1, 1).Add(new TimeSpan(0, 0, unixTime)) + (DateTime.Now - DateTime.UtcNow);
    }

    public static void EnsureDirExists(string dir)
    {
        if (!Directory.Exists(dir))
            Directory.CreateDirectory(dir);
    }

    public static string ToCountryCode(this SystemLanguage language)
    {
        LanguageInfo info;
        if (COUNTRY_CODES.TryGetValue(language, out info))
        {
            return info.code;
        }
        return COUNTRY_CODES[SystemLanguage.English].code;
    }

}
