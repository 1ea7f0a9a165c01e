/*
 * Checks a scanned activation code with a server and moves the player between scenes. Start shows
 * a message box with two buttons that return to the main menu, but only when there is no network.
 * connetServer is a coroutine guarded by scanFlag. It requires the text before the first '-' to
 * equal AppConst.ActivatePackageType, requests a URL with device, code, product, channel and
 * location data, and reads "_no" from the JSON reply. Results 1000 and 4006 store the verified
 * flag and open SceneGame after 2 seconds. Results 4002, 4004 and 4008 offer a rescan.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class SceneVerification : MonoBehaviour
{
    private static SceneVerification staticInstance = null;
    public static SceneVerification Instance
    {
        get
        {
            return staticInstance;
        }
        private set
        {
            staticInstance = value;
        }
    }

    /// <summary>
    /// Set when a check begins; cleared by rescan, a request error, IntoGame or the back key. For
    /// an empty code or an unhandled "_no" value it stays set, so later calls return at once.
    /// </summary>
    private bool scanFlag = false;

    void Awake()
    {
        // Last instance to awake becomes Instance.
        Instance = this;       
    }

	// Use this for initialization
	void Start () {
        // The two reachable cases only log; only the offline case shows a box.
        if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
        {
            Debug.Log("Network is reachable via WiFi or cable 网络通过WiFi或有线网络是可达的");
        }
        else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
        {
            Debug.Log("Network is reachable via carrier data network 网络通过运营商数据网络是可达的");
        }
        else if (Application.internetReachability == NetworkReachability.NotReachable)
        {   //当前网络状态判断
            Debug.Log("Network is not reachable 网络不可达");
            this.gameObject.AddComponent<GUIMessageBoxManager>();
            GUIMessageBoxManager.Instance.Show
                 (new Vector2(0, 0), new Vector2(1000, 300), "当前网络不可用,应用程序需要联网进行验证", OnMessageButton1, OnMessageButton2, 2);
        }
    }
	
	// Update is called once per frame
	void Update () {
        // On Android, KeyCode.Escape is the back button; it clears the scan lock and returns to
        // the main menu.
        if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
        {
            scanFlag = false;
            StartCoroutine(SceneMgr.Instance.ChangeScene("SceneMainMenu", false));
        }
    }

    public IEnumerator connetServer(string s)
    {
        // Only one check at a time: while a check is running or its result is pending, later scans
        // are ignored.
        if (scanFlag == true)
        {
            yield break;
        }
        scanFlag = true;
       
        if (!string.IsNullOrEmpty(s))
        {
            // Example: "A-123" splits into "A" and "123", and only "A" is compared. A code with no
            // '-' yields one element, the whole string.
            string[] code_type = s.Split('-');
            if (code_type[0] == AppConst.ActivatePackageType)
            {
                string long_url = string.Empty;
                // The whole scanned string, including its prefix, is sent as the sn parameter.
                long_url = AppConst.testScanPath + GlobalManager.deviceUniqueId + "&sn=" + s + "&product=" + AppConst.ProductType +
                "&channel=" + AppConst.Channel + "&country=" + BaiduIPLocation._instance.getCountry + "&province=" + BaiduIPLocation._instance.getProvince + "&city=" + BaiduIPLocation._instance.getCity;

                WWW getData = new WWW(long_url);

                // Yielding the WWW suspends the coroutine until the request finishes.
                yield return getData;

                if (getData.isDone)
                {
                    Debug.Log("getData.text=" + getData.text);
                    // A request error only logs and clears scanFlag, so the user can scan again
                    // without a box.
                    if (string.IsNullOrEmpty(getData.error))
                    {
                        JsonData message = JsonMapper.ToObject(getData.text);
                        // int.Parse throws if "_no" is not numeric, which ends the coroutine with
                        // scanFlag still set.
                        int resultMess = int.Parse(message["_no"].ToString());

                        // Each result branch uses the localized text from LanguageManager when it
                        // is non-empty and otherwise falls back to the built-in text. The rescan
                        // button calls OnButtonRescan.
                        if (resultMess == 4008)
                        {
                            Debug.Log("验证失败，产品产品类型有误 ");
                            string tip = "验证失败，产品产品类型有误";
                            string tip2 = LanguageManager.Instance.GetText("1009", LanguageManager.Instance.GetLanguage());
                            if (!string.IsNullOrEmpty(tip2))
                            {
                                tip = tip2;
                            }

                            this.gameObject.AddComponent<GUIMessageBoxManager>();
                            GUIMessageBoxManager.Instance.Show
                                (new Vector2(0, 0), new Vector2(1000, 300), tip, OnButtonRescan, 1);
                        }


                        if (resultMess == 4004)   //超出同一批二维码激活的次数
                        {
                            Debug.Log("验证失败，超出验证次数 ");
                            string tip = "二维码超出验证次数上限\n请更换新的二维码";
                            string tip2 = LanguageManager.Instance.GetText("1010", LanguageManager.Instance.GetLanguage());
                            if (!string.IsNullOrEmpty(tip2))
                            {
                                tip = tip2;
                            }

                            this.gameObject.AddComponent<GUIMessageBoxManager>();
                            GUIMessageBoxManager.Instance.Show
                                (new Vector2(0, 0), new Vector2(1000, 300), tip, OnButtonRescan, 1);
                        }
                        if (resultMess == 4002)   //二维码字符串不符
                        {
                            Debug.Log("验证失败，序列号不合法 ");
                            string tip = "这个二维码无效";
                            string tip2 = LanguageManager.Instance.GetText("1011", LanguageManager.Instance.GetLanguage());
                            if (!string.IsNullOrEmpty(tip2))
                            {
                                tip = tip2;
                            }

                            this.gameObject.AddComponent<GUIMessageBoxManager>();
                            GUIMessageBoxManager.Instance.Show
                                (new Vector2(0, 0), new Vector2(1000, 300), tip, OnButtonRescan, 1);
                        }

                        if (resultMess == 4006)  //已验证
                        {
                            Debug.Log("已验证 ");
                            // "_count" goes between the message and the unit text; for example, a
                            // count of 3 gives the message, then "3", then the unit.
                            int used_count = int.Parse(message["_count"].ToString());
                            GlobalManager.getUserActive = true;
                            GlobalManager.VerifyFlag = true;
                            // Saved under "VerifyFlag" plus the channel as 1, so each channel
                            // keeps its own flag.
                            PlayerPrefs.SetInt("VerifyFlag" + AppConst.Channel, GlobalManager.VerifyFlag ? 1 : 0);
                            string tip = "欢迎您回来,准备进入AR世界!\n还可以激活";
                            string tip2 = LanguageManager.Instance.GetText("1012", LanguageManager.Instance.GetLanguage());
                            if (!string.IsNullOrEmpty(tip2))
                            {
                                tip = tip2;
                            }

                            string 个 = "个设备";
                            string tip3 = LanguageManager.Instance.GetText("1025", LanguageManager.Instance.GetLanguage());
                            if (!string.IsNullOrEmpty(tip3))
                            {
                                个 = tip3;
                            }
                            this.gameObject.AddComponent<GUIMessageBoxManager>();
                            GUIMessageBoxManager.Instance.Show
                                (new Vector2(0, 0), new Vector2(1000, 300), tip + used_count + 个, 0);
                            // scanFlag stays set during the 2-second wait and is cleared by
                            // IntoGame.
                            Invoke("IntoGame", 2f);
                        }

                        if (resultMess == 1000)  //验证成功
                        {
                            Debug.Log("验证成功 ");
                            int used_count = int.Parse(message["_count"].ToString());
                            GlobalManager.getUserActive = true;
                            GlobalManager.VerifyFlag = true;
                            PlayerPrefs.SetInt("VerifyFlag" + AppConst.Channel, GlobalManager.VerifyFlag ? 1 : 0);
                            string tip = "恭喜您验证成功,准备进入AR世界!\n还可以激活";
                            string tip2 = LanguageManager.Instance.GetText("1013", LanguageManager.Instance.GetLanguage());
                            if (!string.IsNullOrEmpty(tip2))
                            {
                                tip = tip2;
                            }

                            string 个 = "个设备";
                            string tip3 = LanguageManager.Instance.GetText("1025", LanguageManager.Instance.GetLanguage());
                            if (!string.IsNullOrEmpty(tip3))
                            {
                                个 = tip3;
                            }
                            this.gameObject.AddComponent<GUIMessageBoxManager>();
                            GUIMessageBoxManager.Instance.Show
                                (new Vector2(0, 0), new Vector2(1000, 300), tip + used_count + 个, 0);
                            Invoke("IntoGame", 2f);
                        }
                    }
                    else
                    {
                        Debug.Log("getData.error=" + getData.error);
                        scanFlag = false;
                    }
                }
            }
            else  //不是激活码
            {
                // Reached when the prefix before '-' is not the activation type; the box lets the
                // user rescan.
                string tip = "请扫描正确的二维码";
                string tip2 = LanguageManager.Instance.GetText("1014", LanguageManager.Instance.GetLanguage());
                if (!string.IsNullOrEmpty(tip2))
                {
                    tip = tip2;
                }

                this.gameObject.AddComponent<GUIMessageBoxManager>();
                GUIMessageBoxManager.Instance.Show
                    (new Vector2(0, 0), new Vector2(1000, 300), tip, OnButtonRescan, 1);
            }
        }
    }

    /// <summary>
    /// Releases the scan lock before loading SceneGame.
    /// </summary>
    private void IntoGame()
    {
        scanFlag = false;       
        StartCoroutine(SceneMgr.Instance.ChangeScene("SceneGame", true));
    }

    /// <summary>
    /// Marks the device verified and saved exactly as a server success does, without contacting the
    /// server.
    /// </summary>
    private void OnIgnoreVerf()
    {
        GUIMessageBoxManager.Instance.Close();
        GlobalManager.getUserActive = true;
        GlobalManager.VerifyFlag = true;
        PlayerPrefs.SetInt("VerifyFlag" + AppConst.Channel, GlobalManager.VerifyFlag ? 1 : 0);
        Debug.Log("恭喜您验证成功,准备进入AR世界!");
        Invoke("IntoGame", 2f);
    }

    /// <summary>
    /// Closing with rescan releases scanFlag so the next connetServer call proceeds.
    /// </summary>
    private void OnButtonRescan()
    {
        GUIMessageBoxManager.Instance.Close();
        scanFlag = false;
    }

    /// <summary>
    /// The two offline-box buttons behave the same: both close the box and load the main menu.
    /// </summary>
    private void OnMessageButton1()
    {
        GUIMessageBoxManager.Instance.Close();
        StartCoroutine(SceneMgr.Instance.ChangeScene("SceneMainMenu", false));
    }

    private void OnMessageButton2()
    {
        GUIMessageBoxManager.Instance.Close();
        StartCoroutine(SceneMgr.Instance.ChangeScene("SceneMainMenu", false));
    }
}
