/*
 * A lazily created singleton, not a component, that turns the system language into "CN" or "EN".
 * It looks up texts by key in the "language" resource and, in English, points an EarthDataPath's
 * paths at the "BuildResources/EN_" folders. GetLanguage is read on every call, so a change to
 * Application.systemLanguage takes effect at once.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 语言管理：当前语言、多语言文本表、英文资源路径
/// </summary>
public class LanguageManager
{
    private static LanguageManager instance;

    public static LanguageManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new LanguageManager();
            }
            return instance;
        }
    }

    //语言包文件 -> 所属模式
    public Dictionary<string, string> languageFileDic = new Dictionary<string, string>();

    /// <summary>
    /// Only the three Chinese values give "CN"; every other language gives "EN".
    /// </summary>
    public string GetLanguage()
    {
        SystemLanguage lang = Application.systemLanguage;
        if (lang == SystemLanguage.Chinese || lang == SystemLanguage.ChineseSimplified || lang == SystemLanguage.ChineseTraditional)
        {
            return "CN";
        }
        return "EN";
    }

    public string GetText(string key, string language)
    {
        // The resource is loaded again on every call and scanned in order; the first item with the
        // key wins. Any language other than "CN" gets the English text, and a missing resource or
        // key gives an empty string.
        ExcelData data = Resources.Load<ExcelData>("language");
        if (data != null)
        {
            foreach (ExcelItem item in data.excelItem)
            {
                if (item.m_key == key)
                {
                    return language == "CN" ? item.m_cn : item.m_en;
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// True only for the language currently in use.
    /// </summary>
    public bool IsLanguageDownloaded(string language)
    {
        return language == GetLanguage();
    }

    /// <summary>
    /// 英文环境下把资源路径换成EN_目录下的
    /// </summary>
    public void OperateEarthData(EarthDataPath earthDataPath)
    {
        // Does nothing unless the current language is "EN".
        if (GetLanguage() != "EN")
        {
            return;
        }
        earthDataPath.signAudioPath = ToEnglishPath(earthDataPath.signAudioPath);
        earthDataPath.soundAudioPath = ToEnglishPath(earthDataPath.soundAudioPath);
        earthDataPath.flagPath = ToEnglishPath(earthDataPath.flagPath);
        for (int i = 0; i < earthDataPath.descriptionPath.Count; i++)
        {
            earthDataPath.descriptionPath[i] = ToEnglishPath(earthDataPath.descriptionPath[i]);
        }
        for (int i = 0; i < earthDataPath.audioPath.Count; i++)
        {
            earthDataPath.audioPath[i] = ToEnglishPath(earthDataPath.audioPath[i]);
        }
    }

    private string ToEnglishPath(string path)
    {
        // Null or empty paths are returned as they are, and paths already holding "EN_" are not
        // changed, so calling this twice is harmless.
        if (string.IsNullOrEmpty(path) || path.Contains("BuildResources/EN_"))
        {
            return path;
        }
        // E.g. "Assets/ARGlobe/BuildResources/Data/earth/earth_name.wav" becomes
        // "Assets/ARGlobe/BuildResources/EN_Data/earth/earth_name.wav".
        return path.Replace("BuildResources/", "BuildResources/EN_");
    }
}
