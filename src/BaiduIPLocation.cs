/*
 * Asks the location service at AppConst.IPLocationUrl once, when the component starts, and keeps
 * the country, province and city it returns. Awake sets the static _instance, so the newest object
 * wins; the three values stay empty strings until a request succeeds and also after a failed one.
 */
using System.Collections;
using UnityEngine;
using LitJson;

/// <summary>
/// 通过IP定位服务取得所在国家、省份、城市
/// </summary>
public class BaiduIPLocation : MonoBehaviour
{
    public static BaiduIPLocation _instance;

    /// <summary>
    /// Empty until the reply is parsed, which is why callers can wait for getCity to become
    /// non-empty.
    /// </summary>
    private string country = string.Empty;
    private string province = string.Empty;
    private string city = string.Empty;

    public string getCountry
    {
        get { return country; }
    }

    public string getProvince
    {
        get { return province; }
    }

    public string getCity
    {
        get { return city; }
    }

    void Awake()
    {
        _instance = this;
    }

    void Start()
    {
        StartCoroutine(GetLocation());
    }

    private IEnumerator GetLocation()
    {
        WWW www = new WWW(AppConst.IPLocationUrl);
        yield return www;
        // The reply is parsed only when WWW reports no error; the JSON must then hold the keys
        // country, province and city.
        if (string.IsNullOrEmpty(www.error))
        {
            JsonData data = JsonMapper.ToObject(www.text);
            country = data["country"].ToString();
            province = data["province"].ToString();
            city = data["city"].ToString();
        }
        else
        {
            Debug.Log("IP定位失败: " + www.error);
        }
        // Dispose runs after both outcomes.
        www.Dispose();
    }
}
