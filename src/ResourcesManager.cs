/*
 * Runs the loading scene's resource pipeline as a singleton that lives across scenes. It downloads
 * a remote file list and compares its version and per-file MD5 hashes against the saved local
 * list. It reads a mode configuration XML to decide which packages are required, queues their
 * downloads (at most three at a time) and passes zip payloads to a background decompression queue.
 * When the download and decompression counters in SceneLoading reach their totals, it frees unused
 * assets and starts InitializeGame, which branches on GlobalManager.nextSceneName to load the main
 * menu, the verification scene, or the game scene with AssetBundles, EasyAR image targets and the
 * mode0 prefab. The SceneGame path of OnUpdateResource reads localFileDic, remoteFileDic, modeDic
 * and necessaryDownList, which only the main-menu pass of CheckUpdateResource fills.
 */
using AssetBundles;
using EasyAR;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Debug = UnityEngine.Debug;
using System.Text;
using loader;

public class ResourcesManager : UnityAllSceneSingleton<ResourcesManager>
{
    public static int wwwProgress = 0;

    private static ResourcesManager ins;

    /// <summary>
    /// Callback that TryToConnectWithWWW invokes once, with the first request that finished without
    /// an error; the request is passed on without being disposed.
    /// </summary>
    public delegate void WWWCallBack(WWW www);

    /// <summary>
    /// Receives the asset loaded by LoadFileFromAssetBundleAsync; the bundle is unloaded with
    /// Unload(false) right after the call, which leaves the loaded asset usable.
    /// </summary>
    public delegate void LoadFileFromAssetBundleAsyncCallBack(UnityEngine.Object obj);

    /// <summary>
    /// Decompression helper created anew in each OnUpdateResource run; WWWDownloadAssets pushes zip
    /// streams into it and IsUnCompressFinish stops its thread.
    /// </summary>
    private MyZipUtil zipUtil;
    /// <summary>
    /// Upper bound on the entries in downloadingDic that StartDownLoad checks before it starts
    /// another WWW; with 3, a fourth package waits until one download finishes, times out or fails.
    /// </summary>
    private static int MAX_DOWNLOAD_REQUEST = 3;
    /// <summary>
    /// Set when the local and remote list versions differ, when the local list is missing or
    /// unreadable, or by CheckOutLanguageFile2Dic. The SceneGame branch of CheckUpdateResource uses
    /// it to pick OnUpdateResource over OnNoUpdate, and InitializeGame clears it after the game
    /// scene has loaded.
    /// </summary>
    private bool updateResourceFlag = false;

    /// <summary>
    /// Keyed by relative file path. Each value holds belong, belong_size, md5 and size in that
    /// order, so index 2 is the hash and index 0 names the package the file is fetched in; index 0
    /// is empty when the file is downloaded by its own path.
    /// </summary>
    public Dictionary<string, List<string>> localFileDic = new Dictionary<string, List<string>>();
    /// <summary>
    /// Same layout as localFileDic, filled from the downloaded remote list. After the SceneGame MD5
    /// pass, localFileDic is pointed at this same dictionary.
    /// </summary>
    public Dictionary<string, List<string>> remoteFileDic = new Dictionary<string, List<string>>();

    private string webErrorStr = string.Empty;

    /// <summary>
    /// Key is the package or file name, value its expected size as a string. An entry is removed
    /// only after a successful download, so StartDownLoad keeps looping while any item is queued,
    /// running or being retried.
    /// </summary>
    private Dictionary<string, string> waitingDownloadDic = new Dictionary<string, string>();//等待下载
    /// <summary>
    /// Keyed by full URL rather than file name; its count is what MAX_DOWNLOAD_REQUEST limits.
    /// </summary>
    private Dictionary<string, string> downloadingDic = new Dictionary<string, string>();//下载中
    private Dictionary<string, string> downloadErrorDic = new Dictionary<string, string>();//下载失败
    private Dictionary<string, string> downloadCompleteDic = new Dictionary<string, string>();//下载成功

    /// <summary>
    /// Estimated bytes received per queued key, used by WWWDownloadAssets to detect a stalled
    /// download. Every queued key needs an entry here, because the indexer read there throws for a
    /// missing key.
    /// </summary>
    public Dictionary<string, long> wwwDownloadedSizeDic = new Dictionary<string, long>();//下载进度

    /// <summary>
    /// Holds paths of required files and bundles. A file missing on disk is downloaded only if its
    /// package name contains one of these strings.
    /// </summary>
    private List<string> necessaryDownList = new List<string>();
    /// <summary>
    /// Modes marked necessary in config.xml, or, when read from the server, modes whose prefab
    /// bundle is already on disk; AddLanguage2NecessaryDownList selects language files through this
    /// list.
    /// </summary>
    private List<string> necessaryDownModeList = new List<string>();//需要预先下载的模式
    /// <summary>
    /// Mode name to a list whose element 0 is the mode's prefab bundle path, followed by the paths
    /// of its files; GenerateModePrefab relies on index 0 being the prefab.
    /// </summary>
    public Dictionary<string, List<string>> modeDic = new Dictionary<string, List<string>>();
    /// <summary>
    /// Size strings kept parallel to modeDic: the size at index i belongs to the path at index i of
    /// the same mode.
    /// </summary>
    public Dictionary<string, List<string>> modeSizeDic = new Dictionary<string, List<string>>();
    /// <summary>
    /// Folder names under ImageTargets, one per target element of the image target list; its count
    /// sets how many folders DynamicCreateImageTarget walks and part of totalLoadCount.
    /// </summary>
    public List<string> imageTargetNamesList = new List<string>();

    /// <summary>
    /// downLoadList and downLoadListKey are parallel: the same index in both describes one queued
    /// item, a full URL and its key.
    /// </summary>
    private List<string> downLoadList = new List<string>();
    private List<string> downLoadListKey = new List<string>();//对应打包时的文件名

    /// <summary>
    /// Keyed by "folder_prefab" names; Add throws if two targets produce the same name.
    /// </summary>
    public Dictionary<string, EasyImageTargetBehaviour> imageTargetDic = new Dictionary<string, EasyImageTargetBehaviour>();

    /// <summary>
    /// Raised once per image-target folder by DynamicCreateImageTarget; InitializeGame waits until
    /// it equals imageTargetNamesList.Count.
    /// </summary>
    private int globeMakerCount = 0;//编辑与测试会用到

    private ResourcesManager() //防止外部用new
    {
    }

    public static void Init()
    {
        // Reads the inherited Instance accessor and keeps the reference in ins.
        ins = ResourcesManager.Instance;
    }

    private void  WebErrorProcess()
    {
    }


    public void AddLanguage2ModeDic(string lang)
    {
        foreach (KeyValuePair<string, string> item in LanguageManager.Instance.languageFileDic)
        {

        }

        foreach (KeyValuePair<string, List<string>> item in modeDic)
        {
            string key = item.Key;
            List<string> value = item.Value;

        }
    }
    /// <summary>
    /// 添加需要下载的模式中所包含的语言包文件
    /// </summary>
    public void AddLanguage2NecessaryDownList()
    {
        Debug.Log("添加需要下载的模式中所包含的语言包文件");
        // languageFileDic maps a language file path to the mode that lists it. A file is added
        // only if its mode was recorded by NoteNecessaryDownModeList, and paths already present
        // are skipped. For example, with lang/en mapped to mode2 and mode2 noted, lang/en is
        // appended once.
        foreach (KeyValuePair<string, string> item in LanguageManager.Instance.languageFileDic)
        {
            string file = item.Key;
            string mode = item.Value;
            if (necessaryDownModeList.Contains(mode) && !necessaryDownList.Contains(file))
            {
                necessaryDownList.Add(file);
            }
        }
        Debug.Log("现在necessaryDownList中有：" + necessaryDownList.Count + " 个");
        foreach (string f in necessaryDownList)
        {
            Debug.Log("necessaryDownList：" + f);
        }
    }
    /// <summary>
    /// Records a mode name once. GetModeConfig calls this for necessary modes after emptying the
    /// list at its start.
    /// </summary>
    public void NoteNecessaryDownModeList(string name)
    {
        if (!necessaryDownModeList.Contains(name))
        {
            necessaryDownModeList.Add(name);
        }
    }

    /// <summary>
    /// 检测已经下载的语言包，并存到字典里
    /// </summary>
    public void CheckOutLanguageFile2Dic(string lang)
    {
        // Makes the SceneGame branch of CheckUpdateResource run OnUpdateResource, where
        // AddLanguage2NecessaryDownList picks up the language files merged below.
        updateResourceFlag = true;

        string commonConfigXml = "config.xml";
        string dataPath = Util.PersistentDataPath;

        XmlDocument xml = new XmlDocument();
        // With no resolver, the parser does not fetch external DTDs or entities referenced by the
        // file.
        xml.XmlResolver = null;
        Debug.Log("本地加载" + commonConfigXml + " 这个文件");
        string fileConfigPath = dataPath + commonConfigXml;
        // Works only on the config.xml that GetModeConfig(true) saved. Without it, a message box
        // asks the user to reconnect and nothing is merged.
        if (File.Exists(fileConfigPath))
        {
            xml.Load(fileConfigPath);
            XmlNodeList xmlConfigNoteList = xml.SelectSingleNode("downloadlist").ChildNodes;
            foreach (XmlElement series in xmlConfigNoteList)
            {
                if (series.Name == "allmodes")
                {
                    foreach (XmlElement mode in series.ChildNodes)
                    {
                        if (mode.Name == "mode")
                        {
                            List<string> temp = new List<string>();
                            List<string> tempSize = new List<string>();
                            string modeName = mode.GetAttribute("name");
                            Debug.Log("------------" + modeName + "--------------");
                                     
                            // Extends the lists GetModeConfig already built instead of replacing
                            // them, so the mode's prefab stays at index 0.
                            modeDic.TryGetValue(modeName, out temp);
                            modeSizeDic.TryGetValue(modeName, out tempSize);
                            foreach (XmlElement file in mode.ChildNodes)
                            {
                                if (file.Name == "file")
                                {
                                    string path = file.GetAttribute("path");
                                    string incremental = file.GetAttribute("incremental");
                                    string language = file.GetAttribute("language");
                                    string file_size = file.GetAttribute("size");
                                    // Only incremental files whose language is now downloaded are
                                    // merged; languageFileDic records each file's mode so
                                    // AddLanguage2NecessaryDownList can pull it in later.
                                    if (LanguageManager.Instance.IsLanguageDownloaded(language) && incremental.Equals("true"))
                                    {
                                        Debug.Log("语言包：" + path + ".zip  大小：" + file_size);
                                        LanguageManager.Instance.languageFileDic[path] = modeName;
                                        // The size is appended only together with its path, which
                                        // keeps modeSizeDic aligned with modeDic by index.
                                        if (!temp.Contains(path))
                                        {
                                            temp.Add(path);
                                            tempSize.Add(file_size);
                                        }
                                    }
                                }
                            }
                            modeDic[modeName] = temp;
                            modeSizeDic[modeName] = tempSize;
                        }
                    }
                }
            }
            xml.Save(fileConfigPath);
            Debug.Log("保存修改后的" + commonConfigXml + "  成功");
        }
        else
        {
            Debug.Log("本地没有 " + fileConfigPath + " 这个文件，为什么会从本地加载？");
            gameObject.AddComponent<GUIMessageBoxManager>();
            GUIMessageBoxManager.Instance.Show(new Vector2(0, -Screen.height / 2), new Vector2(1000, 300), "本地文件错误，请联网重新下载", 1);
        }
        Debug.Log("2===modeDic.Count=" + modeDic.Count + ".....necessaryDownList.count=" + necessaryDownList.Count);
    }

    public IEnumerator GetModeConfig(bool from_remote)
    {
        string commonConfigXml = "config.xml";
        string dataPath = Util.PersistentDataPath;
        string url = Util.SourceWebUrl;

        // Empties every table this method builds, so each call rebuilds modes and necessary lists
        // from scratch; languageFileDic is cleared too but is not refilled here.
        modeDic.Clear();
        modeSizeDic.Clear();
        LanguageManager.Instance.languageFileDic.Clear();
        necessaryDownList.Clear();
        necessaryDownModeList.Clear();

        float startTime = Time.realtimeSinceStartup;

        XmlDocument xml = new XmlDocument();
        xml.XmlResolver = null;
        // The remote branch downloads config.xml from SourceWebUrl and caches it in persistent
        // data; the local branch reads that cache.
        if (from_remote)
        {
            Debug.Log("远程下载" + commonConfigXml + " 这个文件");
            string listUrl = url + commonConfigXml;
            WWW www = new WWW(listUrl);
            yield return www;
            // On failure a message box offers a button that returns to the main menu. The
            // coroutine ends with modeDic empty, which the callers test before going on.
            if (www.error != null)
            {
                Debug.Log("download commonConfigXml config.xml failed !!! www.error=" + www.error);
                gameObject.AddComponent<GUIMessageBoxManager>();
                GUIMessageBoxManager.Instance.Show(new Vector2(0, 0), new Vector2(1000, 300), "检测资源失败，请检查网络", delegate () { WWWerrorButton(); }, 1);
                yield break;
            }

            Stream stream = new MemoryStream(www.bytes);
            xml.Load(stream);
            // The root element is downloadlist; its children are either allmodes, holding mode
            // elements, or others, holding extra files.
            XmlNodeList xmlNodeList = xml.SelectSingleNode("downloadlist").ChildNodes;
            foreach (XmlElement series in xmlNodeList)
            {
                if (series.Name == "allmodes")
                {
                    foreach (XmlElement mode in series.ChildNodes)
                    {
                        if (mode.Name == "mode")
                        {
                            List<string> temp = new List<string>();
                            List<string> tempSize = new List<string>();
                            string modeName = mode.GetAttribute("name");
                            string prefabPath = mode.GetAttribute("prefab");
                            string necessaryStr = mode.GetAttribute("necessary");
                            string modeBundleSize = mode.GetAttribute("size");
                            // Index 0 of each mode's lists is the prefab bundle path and its size;
                            // GenerateModePrefab reads the path back from there.
                            temp.Add(prefabPath);
                            tempSize.Add(modeBundleSize);
                            foreach (XmlElement file in mode.ChildNodes)
                            {
                                if (file.Name == "file")
                                {
                                    string path = file.GetAttribute("path");
                                    string incremental = file.GetAttribute("incremental");
                                    string language = file.GetAttribute("language");
                                    string file_size = file.GetAttribute("size");
                                    // A file is kept if it is not incremental or its language pack
                                    // is already downloaded; a file marked incremental="true"
                                    // whose language is absent goes into neither list.
                                    if (incremental == "false" || LanguageManager.Instance.IsLanguageDownloaded(language))
                                    {
                                        temp.Add(path);
                                        tempSize.Add(file_size);
                                    }
                                }
                            }
                            // Dictionary.Add throws if the same mode name appears twice in the
                            // file.
                            modeDic.Add(modeName, temp);
                            modeSizeDic.Add(modeName, tempSize);
                            // A mode counts as necessary when the file flags it so or when its
                            // prefab bundle already exists locally, so a mode downloaded earlier
                            // has all its files added to necessaryDownList as well.
                            if (necessaryStr == "true" || File.Exists(Util.PersistentDataPath + prefabPath))
                            {
                                NoteNecessaryDownModeList(modeName);

                                foreach (string f in temp)
                                {
                                    if (!necessaryDownList.Contains(f))
                                    {
                                        necessaryDownList.Add(f);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (series.Name == "others")
                {
                    foreach (XmlElement file in series.ChildNodes)
                    {
                        if (file.Name == "file")
                        {
                            string path = file.GetAttribute("path");
                            if (!necessaryDownList.Contains(path))
                            {
                                necessaryDownList.Add(path);
                            }
                        }
                    }
                }
            }

            Debug.Log("远程下载" + commonConfigXml + "  成功" + modeDic.Count);
            string filesXmlPath = dataPath + commonConfigXml;
            // Caches the downloaded config so the local branch and CheckOutLanguageFile2Dic can
            // read it later.
            xml.Save(filesXmlPath);
            www.Dispose();
        }
        else
        {
            Debug.Log("本地加载" + commonConfigXml + " 这个文件");
            string fileConfigPath = dataPath + commonConfigXml;
            if (File.Exists(fileConfigPath))
            {
                xml.Load(fileConfigPath);
                XmlNodeList xmlConfigNoteList = xml.SelectSingleNode("downloadlist").ChildNodes;
                foreach (XmlElement series in xmlConfigNoteList)
                {
                    if (series.Name == "allmodes")
                    {
                        foreach (XmlElement mode in series.ChildNodes)
                        {
                            if (mode.Name == "mode")
                            {
                                List<string> temp = new List<string>();
                                List<string> tempSize = new List<string>();
                                string modeName = mode.GetAttribute("name");
                                string prefabPath = mode.GetAttribute("prefab");
                                string necessaryStr = mode.GetAttribute("necessary");
                                string modeBundleSize = mode.GetAttribute("size");
                                temp.Add(prefabPath);
                                tempSize.Add(modeBundleSize);

                                foreach (XmlElement file in mode.ChildNodes)
                                {
                                    if (file.Name == "file")
                                    {
                                        string path = file.GetAttribute("path");
                                        string incremental = file.GetAttribute("incremental");
                                        string language = file.GetAttribute("language");
                                        string file_size = file.GetAttribute("size");
                                        if (incremental == "false" || LanguageManager.Instance.IsLanguageDownloaded(language))
                                        {
                                            temp.Add(path);
                                            tempSize.Add(file_size);
                                        }
                                    }
                                }
                                modeDic.Add(modeName, temp);
                                modeSizeDic.Add(modeName, tempSize);
                                // Unlike the remote branch, only the necessary attribute marks a
                                // mode here; a prefab already on disk does not.
                                if (necessaryStr == "true")
                                {
                                    NoteNecessaryDownModeList(modeName);

                                    foreach (string f in temp)
                                    {
                                        if (!necessaryDownList.Contains(f))
                                        {
                                            necessaryDownList.Add(f);
                                        }
                                    }
                                }

                            }
                        }
                    }
                    else if (series.Name == "others")
                    {
                        foreach (XmlElement file in series.ChildNodes)
                        {
                            if (file.Name == "file")
                            {
                                string path = file.GetAttribute("path");
                                if (!necessaryDownList.Contains(path))
                                {
                                    necessaryDownList.Add(path);
                                }
                            }
                        }
                    }
                }
                Debug.Log("本地加载" + commonConfigXml + "  成功");
            }
            else
            {
                Debug.Log("本地没有 " + fileConfigPath + " 这个文件，为什么会从本地加载？");
                gameObject.AddComponent<GUIMessageBoxManager>();
                // The button's handler sends the user back to the main menu, where firstInMain
                // makes a full update check run again.
                GUIMessageBoxManager.Instance.Show(new Vector2(0, -Screen.height / 2), new Vector2(1000, 300), "本地文件错误，请联网重新下载", delegate () { WWWerrorButton(); }, 1);
            }
        }
        float elapsedTime = Time.realtimeSinceStartup - startTime;
        Debug.Log("下载模式配置文件 用时 :" + elapsedTime + " seconds");


        Debug.Log("1===modeDic.Count=" + modeDic.Count + "....necessaryDownList.count=" + necessaryDownList.Count);
        foreach (string f in necessaryDownList)
        {
            Debug.Log("necessaryDownList 中有:" + f);
        }
        Debug.Log("需要下载的模式=======" + necessaryDownModeList.Count);
        foreach (string item in necessaryDownModeList)
        {
            Debug.Log("mode:" + item);
        }
    }

    public void WWWerrorButton()
    {
        // Setting firstInMain makes the next main-menu load run the full update check. The message
        // box component is then removed, the loading scene unloaded and the main menu loaded.
        GlobalManager.firstInMain = true;
        GUIMessageBoxManager.Instance.Close();
        DestroyObject(gameObject.GetComponent<GUIMessageBoxManager>());
        SceneMgr.Instance.UnloadLastScene("SceneLoading");
        StartCoroutine(SceneMgr.Instance.ChangeScene("SceneMainMenu", true));
    }

    public IEnumerator TryToConnectWithWWW(string url, int times, WWWCallBack callback)
    {
        bool wwwConfigError = false;
        string errorStr = string.Empty;
        // Each pass waits for one complete request. times is decremented in the condition, so
        // times=3 allows exactly three attempts.
        while (times-- > 0)
        {
            WWW www = new WWW(url);
            while (!www.isDone){
                yield return new WaitForEndOfFrame();
            }
            // A failed request is disposed and the next attempt starts at once, with no delay
            // between attempts.
            if (www.error != null)
            {
                errorStr = www.error;
                Debug.Log("download remote file failed !!! error=" + errorStr + ",,,times=" + times + ",,,f_url=" + url);
                wwwConfigError = true;
                www.Dispose();
                www = null;
            }
            else
            {
                // Setting times to 0 and breaking out skips the code below, so webErrorStr is left
                // unchanged on success.
                callback(www);
                times = 0;
                wwwConfigError = false;
                yield break;
            }
        }

        // webErrorStr is set only after every attempt failed; it is the second signal, besides the
        // callback, that the polling callers wait for.
        if (wwwConfigError)
        {
            webErrorStr = errorStr;
        }

    }

    /// <summary>
    /// 无 资源更新，进入游戏
    /// </summary>
    /// <returns></returns>
    public IEnumerator OnNoUpdate()
    {
        // The main menu takes the same OnUpdateResource path, because that branch does not depend
        // on the file comparison.
        if(GlobalManager.nextSceneName == "SceneMainMenu")
        {
            StartCoroutine(OnUpdateResource());
        }
        else if (GlobalManager.nextSceneName == "SceneVerification")
        {
            
        }
        else if (GlobalManager.nextSceneName == "SceneGame")
        {
            SceneLoading.loadingstate = SceneLoading.LoadingState.downloading;

            string dataPath = Util.PersistentDataPath;

            // Reads the version attribute of the saved local list; version="1.2" gives
            // ResourcesVersion v1_2, which later forms part of download URLs.
            string localFilesXmlPath = dataPath + AppConst.localFilesXml;
            string localVersion = "0.0";
            if (File.Exists(localFilesXmlPath))
            {
                XmlDocument local_xml = new XmlDocument();
                local_xml.Load(localFilesXmlPath);
                XmlNode local_xml_node = local_xml.SelectSingleNode("files");
                for (int i = 0; i < local_xml_node.Attributes.Count; i++)
                {
                    if (local_xml_node.Attributes[i].Name == "version")
                    {
                        localVersion = local_xml_node.Attributes[i].Value;
                    }
                }
                AppConst.ResourcesVersion = "v" + localVersion.Replace(".", "_");
            }

            // Loads the modes from the cached config without network access. An empty modeDic
            // means the cache was missing and a message box is already shown.
            yield return StartCoroutine(GetModeConfig(false));
            if (modeDic.Count == 0)
            {
                yield break;
            }

            SceneLoading.finishDownloadCount = 0;
            SceneLoading.finishUnCompressCount = 0;
            SceneLoading.finishDownloadSize = 0;


            // Totals are set to 1 before going straight to LoadFromLocal, without any download or
            // comparison.
            SceneLoading.totalDownloadCount = 1;
            SceneLoading.totalUnCompressCount = 1;
            SceneLoading.totalDownloadSize = 1;
            yield return new WaitForEndOfFrame();

            LoadFromLocal();
        }
        yield return new WaitForEndOfFrame();
    }

    public IEnumerator CheckUpdateResource()
    {
        if (GlobalManager.nextSceneName == "SceneMainMenu")
        {
            // Only a main-menu load with firstInMain set runs the check. Later loads set their
            // counters to 1 and load locally at once.
            if(GlobalManager.firstInMain)
            {
                GlobalManager.firstInMain = false;
            }
            else
            {
                SceneLoading.totalDownloadCount = 1;
                SceneLoading.totalUnCompressCount = 1;
                SceneLoading.finishLoadCount = 1;
                SceneLoading.totalLoadCount = 1;
                LoadFromLocal();
                yield break;
            }

            SceneLoading.loadingstate = SceneLoading.LoadingState.checkupdate;

            updateResourceFlag = false;
            Debug.Log("资源更新检测 开始");

            string dataPath = Util.PersistentDataPath;
            string url = Util.SourceWebUrl;

            // The error string and both file tables are reset so nothing from an earlier check
            // leaks into this one.
            webErrorStr = string.Empty;
            localFileDic.Clear();
            remoteFileDic.Clear();
            // remoteFilesXml is the cached copy of the last downloaded list and localFilesXml the
            // list describing files already present; the former is promoted to the latter below.
            string sourceFilesXmlPath = dataPath + AppConst.remoteFilesXml;
            string localFilesXmlPath = dataPath + AppConst.localFilesXml;
            string remoteFilesXmlUrl = url + AppConst.remoteFilesXml;
            // The defaults differ, so a comparison in which neither list supplies a version still
            // reports an update.
            string localVersion = "0.0";
            string remoteVersion = "1.0";


            float startTime = Time.realtimeSinceStartup;
            int retryCount = 3;
            WWW www = null;

            // The callback only captures the WWW; the loop below polls each frame until it arrives
            // or until webErrorStr is set after three failed attempts.
            StartCoroutine(TryToConnectWithWWW(remoteFilesXmlUrl, retryCount, delegate (WWW www1)
            {
                www = www1;
            }));

            while (www == null && (string.IsNullOrEmpty(webErrorStr)))
            {
                yield return new WaitForEndOfFrame();
            }

            float elapsedTime = Time.realtimeSinceStartup - startTime;
            Debug.Log("下载列表文件 用时 :" + elapsedTime + " seconds");

            startTime = Time.realtimeSinceStartup;

            // Offline case: with a local list, its version is applied and OnNoUpdate continues
            // with the cached files; without one, a message box offers to return to the main menu.
            if (!string.IsNullOrEmpty(webErrorStr))
            {
                if (File.Exists(localFilesXmlPath))
                {
                    XmlDocument local_xml = new XmlDocument();
                    local_xml.Load(localFilesXmlPath);
                    XmlNode local_xml_node = local_xml.SelectSingleNode("files");
                    for (int i = 0; i < local_xml_node.Attributes.Count; i++)
                    {
                        if (local_xml_node.Attributes[i].Name == "version")
                        {
                            localVersion = local_xml_node.Attributes[i].Value;
                        }
                    }
                    AppConst.ResourcesVersion = "v" + localVersion.Replace(".", "_");

                    StartCoroutine(OnNoUpdate());


                }
                else
                {
                    gameObject.AddComponent<GUIMessageBoxManager>();
                    GUIMessageBoxManager.Instance.Show(
                             new Vector2(0, 0),
                             new Vector2(1000, 300),
                             "检测资源失败，请检查网络",
                             delegate ()
                             {
                                 WWWerrorButton();
                             }
                             , 1);
                }

                Debug.Log("资源更新检测 结束  联网失败");
                yield break;
            }


            float parseStartTime = Time.realtimeSinceStartup;
            XmlDocument remote_xml = new XmlDocument();
            remote_xml.XmlResolver = null;
            Stream stream = new MemoryStream(www.bytes);
            remote_xml.Load(stream);
            XmlNode remote_xml_node = remote_xml.SelectSingleNode("files");

            // Reads the remote version and the audit attribute, which is stored in
            // GlobalManager.auditFlag.
            for (int i = 0; i < remote_xml_node.Attributes.Count; i++)
            {
                if (remote_xml_node.Attributes[i].Name == "version")
                {
                    remoteVersion = remote_xml_node.Attributes[i].Value;
                }
                else if(remote_xml_node.Attributes[i].Name == "audit")
                {
                    GlobalManager.auditFlag = remote_xml_node.Attributes[i].Value;
                }
            }
            float parseElapsedTime = Time.realtimeSinceStartup - parseStartTime;
            Debug.Log("创建远程XML对象 用时 :" + parseElapsedTime + " seconds");

            // A cached remote list here was saved by an earlier check and never promoted by
            // OnUpdateResource. It becomes the local list, but its version is overwritten with
            // localVersion, still "0.0" at this point, so the comparison below reports an update.
            if (File.Exists(sourceFilesXmlPath))
            {
                File.Copy(sourceFilesXmlPath, localFilesXmlPath, true);
                File.Delete(sourceFilesXmlPath);
                XmlDocument local_xml = new XmlDocument();
                local_xml.Load(localFilesXmlPath);
                XmlNode local_xml_node = local_xml.SelectSingleNode("files");
                for (int i = 0; i < local_xml_node.Attributes.Count; i++)
                {
                    if (local_xml_node.Attributes[i].Name == "version")
                    {
                        local_xml_node.Attributes[i].Value = localVersion;
                    }
                }
                local_xml.Save(localFilesXmlPath);
            }

            if (File.Exists(localFilesXmlPath))
            {
                Debug.Log("资源更新检测   新旧资源版本号比较");
                try
                {
                    // Parsing runs inside try so that a malformed local list sends control to the
                    // catch below instead of ending the coroutine.
                    XmlDocument local_xml = new XmlDocument();
                    local_xml.Load(localFilesXmlPath);
                    XmlNode local_xml_node = local_xml.SelectSingleNode("files");
                    for (int i = 0; i < local_xml_node.Attributes.Count; i++)
                    {
                        if (local_xml_node.Attributes[i].Name == "version")
                        {
                            localVersion = local_xml_node.Attributes[i].Value;
                        }
                    }
                    Debug.Log(localVersion + "/" + remoteVersion);
                    XmlNodeList fileList = local_xml_node.ChildNodes;
                    string key = string.Empty;
                    // Each file element becomes localFileDic[path] = [belong, belong_size, md5,
                    // size]; a repeated path makes Add throw, which also lands in the catch.
                    foreach (XmlElement file in fileList)
                    {
                        if (file.Name == "file")
                        {
                            List<string> tempList = new List<string>();
                            key = file.GetAttribute("path");
                            tempList.Add(file.GetAttribute("belong"));
                            tempList.Add(file.GetAttribute("belong_size"));
                            tempList.Add(file.GetAttribute("md5"));
                            tempList.Add(file.GetAttribute("size"));
                            localFileDic.Add(key, tempList);
                        }
                    }
                    // The local list is deleted once read; the SceneGame pass of OnUpdateResource
                    // recreates it from the cached remote list after its downloads finish.
                    File.Delete(localFilesXmlPath);

                    // Any difference counts, not only a newer remote version: "1.2" against "1.1"
                    // and "1.1" against "1.2" both set the flag.
                    if (localVersion != remoteVersion)
                    {
                        updateResourceFlag = true;
                    }
                    else
                    {
                        Debug.Log(localVersion + "/" + remoteVersion);
                        Debug.Log("资源更新检测   资源版本号相同 不用更新");
                        updateResourceFlag = false;
                    }
                }
                catch (Exception e)
                {
                    // A corrupt or unreadable local list is deleted and treated as needing an
                    // update.
                    Debug.Log("1 err  :" + localFilesXmlPath + ",e:" + e);
                    File.Delete(localFilesXmlPath);
                    updateResourceFlag = true;
                }
            }
            else
            {
                Debug.Log("资源更新检测 没有发现旧的资源 重新下载");
                updateResourceFlag = true;
            }
            elapsedTime = Time.realtimeSinceStartup - startTime;
            Debug.Log("判断列表文件 用时 :" + elapsedTime + " seconds");

            // The remote version names the server folder used as the download base, so "2.0"
            // becomes v2_0.
            AppConst.ResourcesVersion = "v" + remoteVersion.Replace(".", "_");

            Debug.Log("资源更新检测 结束");

            XmlNodeList remoteFileList = remote_xml_node.ChildNodes;
            // Fills remoteFileDic with the same four-field layout as localFileDic.
            foreach (XmlElement file in remoteFileList)
            {
                if (file.Name == "file")
                {
                    List<string> tempList = new List<string>();
                    string remoteKey = file.GetAttribute("path");
                    tempList.Add(file.GetAttribute("belong"));
                    tempList.Add(file.GetAttribute("belong_size"));
                    tempList.Add(file.GetAttribute("md5"));
                    tempList.Add(file.GetAttribute("size"));
                    remoteFileDic.Add(remoteKey, tempList);
                }
            }

            // Saved for later: it is promoted to the local list after a completed SceneGame
            // update, or at the next check as described above.
            remote_xml.Save(sourceFilesXmlPath);

            if (stream != null)
            {
                stream.Close();
                stream.Dispose();
            }

            Debug.Log("update_flag  :" + updateResourceFlag + ":" + sourceFilesXmlPath);
            

            // Re-reads config.xml from the server so the modes match the new list. An empty
            // modeDic means that download failed, and its message box handles recovery.
            yield return StartCoroutine(GetModeConfig(true));
            if (modeDic.Count == 0)//这句是必须得有的
            {
                yield break;
            }

            Debug.Log("读取到模式数量为：" + modeDic.Count);

            // For the main menu this runs only the activation check and the image-target download;
            // the MD5 comparison waits for the SceneGame pass.
            StartCoroutine(OnUpdateResource());
        }
        else if(GlobalManager.nextSceneName == "SceneVerification")
        {
            // The verification scene needs no downloads; counters set to 1 let progress appear
            // complete.
            SceneLoading.totalDownloadCount = 1;
            SceneLoading.totalUnCompressCount = 1;
            SceneLoading.finishLoadCount = 1;
            SceneLoading.totalLoadCount = 1;
            StartCoroutine(OnUpdateResource());
        }
        else if (GlobalManager.nextSceneName == "SceneGame")
        {
            // This branch does no network work of its own; it relies on updateResourceFlag and the
            // file tables left by the main-menu check.
            if (updateResourceFlag)
            {
                StartCoroutine(OnUpdateResource());
            }
            else
            {
                StartCoroutine(OnNoUpdate());
            }
        }
    }

    /// <summary>
    /// 清空下载队列
    /// </summary>
    public void ClearDownloadQueue()
    {
        // Both lists are cleared together so their indices stay paired.
        downLoadList.Clear();
        downLoadListKey.Clear();
    }

    /// <summary>
    /// 添加下载项
    /// </summary>
    /// <param name="key">文件名</param>
    /// <param name="fullUrl">Url地址</param>
    public void AddItemDownloadQueue(string key, string fullUrl)
    {
        // Appends to the tail of both lists, so a URL re-queued after a timeout or error goes to
        // the back.
        downLoadList.Add(fullUrl);
        downLoadListKey.Add(key);
    }

    /// <summary>
    /// 获得队列第一个需要下载文件
    /// </summary>
    /// <param name="key">文件名</param>
    /// <param name="url">Url地址</param>
    public void GetFirstFromDownloadQueue(out string key, out string url)
    {
        // The caller must ensure the queue is not empty, since index 0 of an empty list throws;
        // StartDownLoad checks the count first.
        key = downLoadListKey[0];
        url = downLoadList[0];
    }

    /// <summary>
    /// 删除队列中的第一个
    /// </summary>
    public void RemoveFirstFromDownloadQueue()
    {
        downLoadList.RemoveAt(0);
        downLoadListKey.RemoveAt(0);
    }

    /// <summary>
    /// 删除队列中的指定项
    /// </summary>
    public void RemoveItemFromDownloadQueue(string key, string url)
    {
        // Removes by value rather than position. List.Remove returns false without throwing when
        // the value is absent, as it is when StartDownLoad has already dequeued the item.
        downLoadList.Remove(url);
        downLoadListKey.Remove(key);
    }

    public int GetDownloadQueueCount()
    {
        return downLoadList.Count;
    }

    public IEnumerator OnUpdateResource()
    {
        Debug.Log("OnUpdateResource()");

        // A new decompression helper is made for each run; WWWDownloadAssets and
        // IsUnCompressFinish work on this instance.
        zipUtil = new MyZipUtil();
        zipUtil.ClearQueue();

        //下载资源,前面做好计数。
        wwwDownloadedSizeDic.Clear();
        ClearDownloadQueue();
        //需要下载的内容
        waitingDownloadDic.Clear();
        //正在下载的内容
        downloadingDic.Clear();
        // All download bookkeeping is reset so counts from an earlier run do not affect this one.
        downloadErrorDic.Clear();
        downloadCompleteDic.Clear();
        SceneLoading.loadingstate = SceneLoading.LoadingState.downloading;

		if (GlobalManager.nextSceneName == "SceneMainMenu")
        {
            // The stored activation result is read first; the PlayerPrefs key is VerifyFlag plus
            // the channel, and 1 means verified.
            GlobalManager.VerifyFlag = PlayerPrefs.GetInt("VerifyFlag" + AppConst.Channel, 0) == 1 ? true : false;
            Debug.Log("检测验证结果...");
            bool uselocal = false;
            // Offline devices and devices with a stored successful result skip the server query;
            // otherwise up to three queries are tried.
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Debug.Log("NetworkReachability.NotReachable...");
                uselocal = true;
            }
            else if (GlobalManager.VerifyFlag)
            {
                Debug.Log("本地存在验证成功记录！");
                uselocal =  true;
            }
            else
            {

                int i = 0;
                while (i < 3)
                {
                    Debug.Log("others plantform");
                    // The query URL carries the device id, the platform and the product type.
                    using (var www = new WWW(AppConst.testDataPath + GlobalManager.deviceUniqueId + "&platform=android&product=" + AppConst.ProductType))
                    {
                        while (!www.isDone)
                        {
                            yield return new WaitForEndOfFrame();
                        }
                        if (www.isDone)
                        {
                            Debug.Log("url:" + www.url);
                            if (string.IsNullOrEmpty(www.error))
                            {
                                JsonData data = JsonMapper.ToObject(www.text);
                                Debug.Log("====www.text:" + www.text);

                                // The UserActivate field of the JSON reply becomes VerifyFlag, is
                                // stored in PlayerPrefs and ends the retries.
                                bool ua = data[AppConst.UserActivate].ValueAsBoolean();
                                GlobalManager.VerifyFlag = ua;
                                PlayerPrefs.SetInt("VerifyFlag" + AppConst.Channel, GlobalManager.VerifyFlag ? 1 : 0);
                                GlobalManager.getUserActive = ua;
                                www.Dispose();
                                uselocal = false;
                                break;

                            }
                            else
                            {
                                Debug.Log("CheckUserActivate() 网络发生错误: " + www.error);
                                // On a network error the stored value is restored and the next
                                // attempt starts; if all three fail, uselocal stays true.
                                GlobalManager.VerifyFlag = PlayerPrefs.GetInt("VerifyFlag" + AppConst.Channel, 0) == 1 ? true : false;
                                uselocal = true;
                            }
                        }
                        www.Dispose();

                    }
                    i++;
                }

            }
            // Records whether the activation state came from storage rather than from a successful
            // query.
            GlobalManager.UseLocalResult = uselocal;


            {
            //下载图片识别库
            imageTargetNamesList.Clear();//测试时，需要清空

            // Targets not flagged remote are fetched from StreamingAssets/ImageTargets; remote
            // ones come from the ImageTargets folder on the server.
            string root_path = Util.GetStreamingAssetsPath() + "/ImageTargets";//编辑与测试会用到
            string remote_path = Util.SourceWebUrl + "ImageTargets";//真实的远程地址

            // Zip packages unpack into ImageTargets/<fname> under persistent data; backslashes are
            // replaced so the paths use forward slashes.
            string targetPath = Path.Combine(Util.PersistentDataPath, "ImageTargets").Replace("\\", "/");
            string imageTargetsXmlLocal = targetPath + "/" + AppConst.imageTargetsXml;
            if (!Directory.Exists(targetPath))
            {
                Directory.CreateDirectory(targetPath);
            }

            string imageTargetsXmlUrl = remote_path + "/" + AppConst.imageTargetsXml;
            int retryCount = 3;
            WWW www = null;
            webErrorStr = string.Empty;
            StartCoroutine(TryToConnectWithWWW(imageTargetsXmlUrl, retryCount, delegate (WWW www1)
            {
                www = www1;
            }));

            // Waits until the callback delivers the list or all three attempts have failed.
            while (www == null && string.IsNullOrEmpty(webErrorStr))
            {
                yield return new WaitForEndOfFrame();
            }

            if (www == null || www.isDone)
            {
                // Without the remote list, target names come from the copy saved by an earlier
                // run. Nothing is downloaded, so the method goes straight on to LoadFromLocal.
                if (www == null || www.error != null)
                {
                    //读取本地的表格
                    if (File.Exists(imageTargetsXmlLocal))
                    {
                        XmlDocument xml = new XmlDocument();
                        xml.Load(imageTargetsXmlLocal);
                        string fileName = "imagetargets";
                        XmlNodeList xmlNoteList = xml.SelectSingleNode(fileName).ChildNodes;
                        foreach (XmlElement series in xmlNoteList)
                        {
                            if (series.Name == "target")
                            {
                                string fname = series.GetAttribute("fname");
                                imageTargetNamesList.Add(fname);
                            }
                        }
                    }
                    else
                    {
                        Debug.Log("加载识别图列表失败！！");
                    }
                }
                else
                {
                    XmlDocument remote_xml = new XmlDocument();
                    remote_xml.XmlResolver = null;
                    Stream stream = new MemoryStream(www.bytes);
                    remote_xml.Load(stream);
                    string fileName = "imagetargets";
                    XmlNodeList xmlNodeList = remote_xml.SelectSingleNode(fileName).ChildNodes;
                    foreach (XmlElement series in xmlNodeList)
                    {
                        if (series.Name == "target")
                        {
                            // fname is both the zip's base name and the folder it unpacks into;
                            // remote="true" switches the source from StreamingAssets to the
                            // server.
                            string fname = series.GetAttribute("fname");//图像识别装载的文件夹名
                            string remote = series.GetAttribute("remote");
                            string file_name = fname + ".zip";//图像识别的压缩文件名

                            string packagePath = Path.Combine(targetPath, fname).Replace("\\", "/");
                            string localPath = Path.Combine(root_path, file_name).Trim().Replace("\\", "/");
                            imageTargetNamesList.Add(fname);
                            if (remote == "true")
                            {
                                localPath = Path.Combine(remote_path, file_name).Trim().Replace("\\", "/");
                            }
                            // The only check is whether the unpacked folder exists; no version or
                            // hash is compared for image targets.
                            if (!Directory.Exists(packagePath))
                            {
                                // The size stored is "0", so WWWDownloadAssets estimates zero
                                // progress throughout and its stall timer measures total download
                                // time: a target zip still downloading after 60 seconds is
                                // re-queued.
                                waitingDownloadDic.Add(file_name, "0");
                                AddItemDownloadQueue(file_name, localPath);
                                wwwDownloadedSizeDic.Add(file_name, 0);
                                // Each queued zip raises both totals, so the wait below lasts
                                // until it is downloaded and unpacked.
                                SceneLoading.totalDownloadCount++;
                                if (file_name.EndsWith(".zip"))
                                {
                                    SceneLoading.totalUnCompressCount++;
                                }
                                Debug.Log("waitingDownloadDic.Add:" + file_name + ",,,downLoadList.Add:" + localPath);
                            }
                        }
                    }

                    // The new list replaces the local copy used as the fallback when the device is
                    // offline.
                    remote_xml.Save(imageTargetsXmlLocal);
                    //从remote_path去下载图片识别库

                    StartCoroutine(StartDownLoad(targetPath));
                    // The zip library's default code page is set before decompression starts, so
                    // entry names are decoded with it.
                    ZipConstants.DefaultCodePage = Encoding.GetEncoding(936).CodePage;//设置解压时的编码
                    //开启解压线程
                    
                    zipUtil.StartUnCompressThread();
                    //判断下载完成且解压完成
                    while (!IsUnCompressFinish() || !IsDownFinish())
                    {
                        //下载解压完成
                        yield return new WaitForEndOfFrame();
                    }
                }

            }
            }
            
            
        }
        else if (GlobalManager.nextSceneName == "SceneVerification")
        {
        }
        else if (GlobalManager.nextSceneName == "SceneGame")
        {
            float startTime = Time.realtimeSinceStartup;
            // Counters start at zero here, unlike the main-menu path; each queued package raises
            // the totals below.
            SceneLoading.finishDownloadCount = 0;
            SceneLoading.finishUnCompressCount = 0;
            SceneLoading.finishDownloadSize = 0;

            // With nothing to download both totals stay 0, so IsDownFinish and IsUnCompressFinish
            // are true at once and loading continues.
            SceneLoading.totalDownloadCount = 0;
            SceneLoading.totalUnCompressCount = 0;
            SceneLoading.totalDownloadSize = 0;

            ZipConstants.DefaultCodePage = Encoding.GetEncoding(936).CodePage;//设置解压时的编码

            string dataPath = Util.PersistentDataPath;
            // Download URLs are SourceWebUrl plus the version folder, such as v2_0, plus the
            // package name.
            string url = Util.SourceWebUrl + AppConst.ResourcesVersion;

            // Adds the language files of necessary modes to necessaryDownList before the
            // comparison.
            AddLanguage2NecessaryDownList();

            Debug.Log("比较单个文件的新旧md5");
            Debug.Log("localFileDic.Count：" + localFileDic.Count);
            foreach (KeyValuePair<string, List<string>> remote_file in remoteFileDic)
            {
                string rf_key = remote_file.Key;
                List<string> rf_list = remote_file.Value;
                // Entries with an empty path are skipped.
                if (string.IsNullOrEmpty(rf_key))
                {
                    continue;
                }

                // The target directory is created for every listed file, even when nothing is
                // downloaded for it.
                string localFile = (dataPath + rf_key).Trim();
                string path = Path.GetDirectoryName(localFile);
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                List<string> localflist;
                // A file is compared by MD5 only if it exists on disk and in the old list. A
                // changed hash is downloaded whatever its mode, while a missing file is fetched
                // only for entries in necessaryDownList.
                if (File.Exists(localFile) && localFileDic.TryGetValue(rf_key, out localflist))
                {
                    string md5 = rf_list[2];
                    string md5_old = localflist[2];
                    if (md5 != md5_old)
                    {
                        string pk_name = string.Empty;
                        string pk_size = string.Empty;
                        long temp_pk_size = 0L;
                        // With belong empty, the file is downloaded by its own path and its own
                        // size.
                        if (rf_list[0] == string.Empty)
                        {
                            pk_name = rf_key;
                            pk_size = rf_list[3];
                            temp_pk_size = long.Parse(rf_list[3]);
                            
                        }
                        else
                        {
                            // Otherwise the package is the path up to the last occurrence of
                            // belong, plus belong and .zip, sized by belong_size;
                            // models/mode3/tex/a.png with belong mode3 gives models/mode3.zip.
                            pk_name = rf_key.Substring(0, rf_key.LastIndexOf(rf_list[0])) + rf_list[0] + ".zip";
                            pk_size = rf_list[1];
                            temp_pk_size = long.Parse(rf_list[1]);
                            
                        }

                        // Many files share one package, so the package is queued and its size
                        // counted only once.
                        if (!waitingDownloadDic.ContainsKey(pk_name))
                        {
                            Debug.Log("MD5与本地文件不同:" + localFile + ",去下载文件:" + pk_name);
                            waitingDownloadDic.Add(pk_name, pk_size);
                            SceneLoading.totalDownloadSize += temp_pk_size;
                        }
                    }
                }
                else
                {
                    string pk_name = string.Empty;
                    string pk_size = string.Empty;
                    long temp_pk_size = 0L;
                    if (rf_list[0] == string.Empty)
                    {
                        pk_name = rf_key;
                        pk_size = rf_list[3];
                        temp_pk_size = long.Parse(rf_list[3]);
                        
                    }
                    else
                    {
                        pk_name = rf_key.Substring(0, rf_key.LastIndexOf(rf_list[0])) + rf_list[0] + ".zip";
                        pk_size = rf_list[1];
                        temp_pk_size = long.Parse(rf_list[1]);
                        
                    }

                    if (!waitingDownloadDic.ContainsKey(pk_name))
                    {
                        for (int i = 0; i < necessaryDownList.Count; ++i)
                        {
                            // Matching is by substring, so an entry such as models/mode3 matches
                            // the package models/mode3.zip; a missing file of a non-necessary mode
                            // waits until its mode becomes necessary.
                            if (pk_name.Contains(necessaryDownList[i]))//对必要下载的起作用
                            {
                                Debug.Log("不存在:" + localFile + ",去下载文件:" + pk_name);
                                waitingDownloadDic.Add(pk_name, pk_size);
                                SceneLoading.totalDownloadSize += temp_pk_size;
                                break;
                            }
                        }
                    }
                }
            }
            // localFileDic now refers to the same dictionary object as remoteFileDic, describing
            // the files as they will be after this update.
            localFileDic = remoteFileDic;
            float elapsedTime = Time.realtimeSinceStartup - startTime;

			Debug.Log("< 文件md5比较 总时间 :" + elapsedTime + " 秒 >");

            Debug.Log("check md5 and create download list succes!   需下载的文件总大小：" + SceneLoading.totalDownloadSize);

            startTime = Time.realtimeSinceStartup;
            //通过waitingDownloadDic字典初始化下载队列，开始后台线程下载，保存完整路径
            foreach (KeyValuePair<string, string> pair in waitingDownloadDic)
            {
                // Each waiting package becomes a queue item with a full URL, a zero progress entry
                // and one count; zip packages also count toward decompression.
                string localPath = Path.Combine(url, pair.Key).Trim();
                AddItemDownloadQueue(pair.Key, localPath);
                wwwDownloadedSizeDic.Add(pair.Key, 0);
                SceneLoading.totalDownloadCount++;
                if (pair.Key.EndsWith(".zip"))
                {
                    SceneLoading.totalUnCompressCount++;
                }
            }

            Debug.Log("SceneLoading.totalDownloadCount=" + SceneLoading.totalDownloadCount + ",SceneLoading.totalUnCompressCount=" + SceneLoading.totalUnCompressCount);

            // StartDownLoad runs alongside this coroutine and the decompression thread; completion
            // is judged only from the SceneLoading counters.
            StartCoroutine(StartDownLoad(dataPath));

            zipUtil.StartUnCompressThread();
            //判断下载完成且解压完成
            while (!IsUnCompressFinish() || !IsDownFinish())
            {
                //下载解压完成
                yield return new WaitForEndOfFrame();
            }
            elapsedTime = Time.realtimeSinceStartup - startTime;

            Debug.Log("< 下载解压总时间 :" + elapsedTime + " 秒 >");

            //缓存远程文件 重命名成本地文件
            string sourceFile = Util.PersistentDataPath + AppConst.remoteFilesXml;
            string localFilesXmlPath = Util.PersistentDataPath + AppConst.localFilesXml;
            // The cached remote list becomes the local list only after all downloads and
            // decompression finish, so an interrupted update is repeated at the next check.
            if (File.Exists(sourceFile))
            {
                File.Copy(sourceFile, localFilesXmlPath, true);
                File.Delete(sourceFile);
            }

        }

        // Runs for every branch before loading continues.
        Resources.UnloadUnusedAssets();
        GC.Collect();

        yield return new WaitForEndOfFrame();
        LoadFromLocal();
        

    }


    /// <summary>
    /// 开始从远端资源服务器下载资源
    /// </summary>
    private IEnumerator StartDownLoad(string localPath)
    {
        // Loops while any package is still waiting, including ones in progress, since entries
        // leave waitingDownloadDic only on success. At most one download starts per frame, and
        // only while fewer than MAX_DOWNLOAD_REQUEST are running; with five queued items, three
        // start over three frames and the rest start as slots free up.
        while (waitingDownloadDic.Count > 0)
        {
            if (downloadingDic.Count < MAX_DOWNLOAD_REQUEST && GetDownloadQueueCount() > 0)
            {
                string url, file;
                GetFirstFromDownloadQueue(out file,out url);
                string path = Path.Combine(localPath, file).Trim();
                string filesize = waitingDownloadDic[file];
                // If the head URL is already downloading, the item stays at the head and nothing
                // starts this frame.
                if (!downloadingDic.ContainsKey(url))
                {
                    downloadingDic.Add(url, waitingDownloadDic[file]);
                    RemoveFirstFromDownloadQueue();
                    BeginDownload(url, path, filesize, file);
                }
            }
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForEndOfFrame();
    }

    public bool IsDownFinish()
    {
        // Uses >= rather than ==, so a count that passes its total still counts as finished.
        return SceneLoading.finishDownloadCount >= SceneLoading.totalDownloadCount;
    }

    /// <summary>
    /// 解压结束
    /// </summary>
    public bool IsUnCompressFinish()
    {
        // Stops the decompression thread once the unpacked count reaches its total; the wait loops
        // call this every frame.
        bool upzipFinish = SceneLoading.finishUnCompressCount >= SceneLoading.totalUnCompressCount;
        if (upzipFinish)
        {
            zipUtil.StopUnCompressThread();
        }
        return upzipFinish;
    }

    private void BeginDownload(string url, string file, string file_size, string keyInList)
    {
        // Each download runs in its own coroutine, so up to MAX_DOWNLOAD_REQUEST run at once.
        StartCoroutine(WWWDownloadAssets(url, file, file_size, keyInList));
    }

    /// <summary>
    /// 下载资源 增加超时 和 重试机制
    /// 
    /// </summary>
    private IEnumerator WWWDownloadAssets(string url, string dataPath, string file_size, string keyInList)
    {
        float startTime = Time.realtimeSinceStartup;
        float elapsedTime = 0f;
        float timeOut = 0f;
        using (WWW www = new WWW(url))
        {
            Debug.Log("开始WWW下载: f_url=" + url);
            while (!www.isDone)
            {
                long size = (long)(long.Parse(file_size) * (www.progress));
                // An estimate unchanged since the last frame lets the stall time grow, and any
                // movement resets startTime. After 60 seconds without change the item returns to
                // the end of the queue and leaves downloadingDic, freeing a slot, while
                // waitingDownloadDic keeps it so StartDownLoad continues.
                if (wwwDownloadedSizeDic[keyInList] == size)
                {
                    timeOut = Time.realtimeSinceStartup - startTime;
                    if (timeOut >= 60)
                    {
                        Debug.Log(keyInList + " timeOut>=60.0 s :" + timeOut);

                        AddItemDownloadQueue(keyInList, url);//这里的url是完整的路径呀
                        downloadingDic.Remove(url);
                        yield break;
                    }
                }
                else
                {
                    startTime = Time.realtimeSinceStartup;
                }

                wwwDownloadedSizeDic[keyInList] = size;
                yield return new WaitForEndOfFrame();
            }

            if (www.isDone)
            {
                if (string.IsNullOrEmpty(www.error))
                {
                    elapsedTime = Time.realtimeSinceStartup - startTime;
                    Debug.Log("下载成功:" + url + "  保存到 :" + dataPath + "  cost :" + elapsedTime + " seconds");
                   
                    // Zips go to the decompression queue as in-memory streams together with the
                    // target folder path (.zip removed); other files are written straight to disk.
                    if (url.EndsWith(".zip"))
                    {
                        //流读入压缩包 一个个文件解压出来　写到指定目录
                        zipUtil.AddToQueue(dataPath.Replace(".zip", string.Empty), new MemoryStream(www.bytes));
                    }
                    else
                    {
                        File.WriteAllBytes(dataPath, www.bytes);
                    }

                    // finishDownloadCount rises only here, on success. Failures and timeouts
                    // re-queue the item instead, so a file that never succeeds keeps IsDownFinish
                    // false.
                    RemoveItemFromDownloadQueue(keyInList, url);
                    waitingDownloadDic.Remove(keyInList);
                    downloadingDic.Remove(url);
                    SceneLoading.finishDownloadCount++;
                }
                else
                {
                    // A failed request goes to the back of the queue and frees its slot, so it is
                    // retried without limit.
                    Debug.LogError("www err=" + www.error + " f_url=" + url);
                    AddItemDownloadQueue(keyInList, url);
                    downloadingDic.Remove(url);
                }
            }
            www.Dispose();
        }
    }

    private void LoadFromLocal()
    {
        // Switches the loading screen to its load-game state and starts InitializeGame; every
        // update path ends here.
        SceneLoading.loadingstate = SceneLoading.LoadingState.loadgame;
        StartCoroutine(InitializeGame());
    }
    /// <summary>
    /// 输入是绝对路径
    /// </summary>
    /// <param name="marksDirectory"></param>
    /// <returns></returns>
    public Dictionary<string, string> GetDirectoryName_FileDic(string marksDirectory)
    {
        // A missing folder yields an empty dictionary, so DynamicCreateImageTarget creates no
        // targets for it.
        if (!Directory.Exists(marksDirectory))
        {
            return new Dictionary<string, string>();
        }
        return GetAllImagesFiles(marksDirectory);
    }

    private Dictionary<string, string> GetAllImagesFiles(string path)
    {
        Dictionary<string, string> imagesFiles = new Dictionary<string, string>();

        // Only top-level files are read, and extensions are compared case-sensitively, so .JPG is
        // skipped.
        string[] record = Directory.GetFiles(path);
        foreach (string pic in record)
        {
            if (Path.GetExtension(pic) == ".jpg" || Path.GetExtension(pic) == ".bmp" || Path.GetExtension(pic) == ".png")
            {
                // Keyed by file name without extension, which DynamicCreateImageTarget uses as the
                // prefab name; a.jpg and a.png in one folder make Add throw.
                imagesFiles.Add(Path.GetFileNameWithoutExtension(pic), pic);
            }
        }
        return imagesFiles;
    }
    /// <summary>
    /// 清空目标图像，同EasyAR不兼容
    /// </summary>
    /// <param name="marksDirectory"></param>
    public void ClearTexture(string marksDirectory)
    {
        // Deletes every image file GetAllImagesFiles finds at the top level of the folder.
        Dictionary<string, string> imagesFiles = GetAllImagesFiles(marksDirectory);
        foreach (var item in imagesFiles)
        {
            File.Delete(item.Value);
        }
    }

    private IEnumerator DynamicCreateImageTarget()
    {
        Debug.Log("DynamicCreateImageTarget Start !!");
        // Everything created here is parented under this new easyar_temp object.
        GameObject easyar_parentGO = new GameObject("easyar_temp");
        globeMakerCount = 0;
        imageTargetDic.Clear();
        {
            //创建一个GameObject,并命名
            string easyar_name = "EasyAR_Startup";
            string easyar_path = "Prefabs/" + easyar_name;
            // Loads the EasyAR startup prefab from Resources, polling each frame until the request
            // completes.
            ResourceRequest request = Resources.LoadAsync<GameObject>(easyar_path);
            while (!request.isDone)
            {
                yield return 0;
            }
            GameObject easyar_go = Instantiate(request.asset) as GameObject;
            if (easyar_go == null)
            {
                Debug.LogError("从Resources文件夹中创建游戏对象失败，path=" + easyar_path);
            }
            else
            {
                easyar_go.name = easyar_name;
                easyar_go.transform.parent = easyar_parentGO.transform;
            }
        }
        // This startup step is one of the 2 + folder-count steps InitializeGame sets as
        // totalLoadCount; each folder below adds one more, and InitializeGame adds the last.
        SceneLoading.finishLoadCount++;
        {
            GameObject easyar_imagetargets = new GameObject("imagetargets_temp");
            easyar_imagetargets.transform.SetParent(easyar_parentGO.transform);

            //禁用
            for (int i = 0; i < ARBuilder.Instance.ImageTrackerBehaviours.Count; i++)
            {
                // Trackers are stopped while targets are bound and restarted at the end.
                ImageTrackerBaseBehaviour t = ARBuilder.Instance.ImageTrackerBehaviours[i];
                t.StopTrack();
            }
            // The first AR camera behaviour has reality rendering turned off.
            ARCameraBaseBehaviour augmenter = ARBuilder.Instance.ARCameraBehaviours[0];
            augmenter.RenderReality = false;

            string imagetargetPrefabPath = "Prefabs/ImageTargets/";
            string imagetargetMakerPath = Util.PersistentDataPath + "ImageTargets/";

            for (int j = 0; j < imageTargetNamesList.Count; j++)
            {
                string types = imageTargetNamesList[j];//识别图文件夹
                string makers_path = imagetargetMakerPath + types + "/";
                // Each image file in a downloaded target folder pairs with a Resources prefab of
                // the same name under Prefabs/ImageTargets.
                Dictionary<string, string> imageTargetName_FileDic = GetDirectoryName_FileDic(makers_path);
                int trackerIndex = 0;

                Debug.Log("创建文件夹makers_path=" + makers_path + "下的makers ,共有" + imageTargetName_FileDic.Count + "个");

                foreach (KeyValuePair<string, string> obj in imageTargetName_FileDic)
                {
                    string prefab_name = obj.Key;
                    string prefab_path = imagetargetPrefabPath + prefab_name;
                    ResourceRequest request = Resources.LoadAsync<GameObject>(prefab_path);
                    while (!request.isDone)
                    {
                        yield return new WaitForEndOfFrame();
                    }
                    // A missing prefab is logged and skipped; the remaining files of the folder
                    // still load.
                    GameObject imagetarget = request.asset != null ? Instantiate(request.asset) as GameObject : null;
                    if (imagetarget == null)
                    {
                        Debug.LogError("从Resources文件夹中创建游戏对象失败，path=" + prefab_path);
                    }
                    else
                    {
                        // Targets are spread round-robin over the trackers, restarting at 0 for
                        // each folder; with two trackers, the first, third and fifth targets of a
                        // folder bind to tracker 0 and the others to tracker 1.
                        ImageTrackerBaseBehaviour tracker = ARBuilder.Instance.ImageTrackerBehaviours[trackerIndex];
                        trackerIndex++;
                        if (trackerIndex >= ARBuilder.Instance.ImageTrackerBehaviours.Count)
                        {
                            trackerIndex = 0;
                        }

                        imagetarget.name = types + "_" + prefab_name;
                        imagetarget.transform.SetParent(easyar_imagetargets.transform);

                        EasyImageTargetBehaviour easyImageTarget = imagetarget.GetComponent<EasyImageTargetBehaviour>();
                        if (null == easyImageTarget)
                        {
                            easyImageTarget = imagetarget.AddComponent<EasyImageTargetBehaviour>();
                        }
                        easyImageTarget.Name = imagetarget.name;
                        easyImageTarget.Path = obj.Value;
                        // Absolute storage because Path holds the full file-system path of the
                        // image.
                        easyImageTarget.Storage = StorageType.Absolute;
                        easyImageTarget.Bind(tracker);
                        imageTargetDic.Add(easyImageTarget.Name, easyImageTarget);
                    }
                }

                // Counted per folder even if none of its targets loaded, so InitializeGame's wait
                // ends after the last folder.
                globeMakerCount++;
                SceneLoading.finishLoadCount++;
                yield return new WaitForEndOfFrame();
            }

        }

        // Restarts every tracker stopped above, now with its new targets bound.
        for (int i = 0; i < ARBuilder.Instance.ImageTrackerBehaviours.Count; i++)
        {
            ImageTrackerBaseBehaviour t = ARBuilder.Instance.ImageTrackerBehaviours[i];
            t.StartTrack();
        }
    }

    /// <summary>
    /// 进入游戏主场景，加载ScenManager中的资源
    /// </summary>
    protected IEnumerator InitializeGame()
    {
        Debug.Log("所有资源文件下载完成，可以开始创建游戏物体");

        string nextSceneName = GlobalManager.nextSceneName;
        if (nextSceneName == "SceneMainMenu")
        {
            SceneLoading.totalLoadCount = 1;
            GlobalManager.newVersionUpdate = false;
            {
                // Only the major parts are compared: build 1.9 against remote 2.0 sets
                // newVersionUpdate, while 1.2 against 1.9 does not.
                string buildMajor = AppConst.BuildVersion.Split(new char[] { '.' })[0];
                string remoteBuildMajor = AppConst.RemoteBuildVersion.Split(new char[] { '.' })[0];
                if (int.Parse(buildMajor) < int.Parse(remoteBuildMajor))
                {
                    GlobalManager.newVersionUpdate = true;
                }
            }
            SceneLoading.finishLoadCount++;
            // The menu loads additively first; the loading scene is unloaded after it.
            yield return SceneManager.LoadSceneAsync("SceneMainMenu", LoadSceneMode.Additive);
            SceneMgr.Instance.UnloadLastScene("SceneLoading");
            GlobalManager.currentSceneName = GlobalManager.nextSceneName;
            GC.Collect();
            GC.Collect(1);
            yield break;
        }
        else if (nextSceneName == "SceneVerification")
        {
            SceneLoading.totalLoadCount = 1;
            SceneLoading.finishLoadCount++;

            // SceneMgr changes to the verification scene before the loading scene is unloaded.
            yield return StartCoroutine(SceneMgr.Instance.ChangeScene(GlobalManager.nextSceneName, false));
            SceneMgr.Instance.UnloadLastScene("SceneLoading");
            GlobalManager.currentSceneName = GlobalManager.nextSceneName;
            Resources.UnloadUnusedAssets();
            GC.Collect();
            GC.Collect(1);
            yield break;
        }
        else if (nextSceneName == "SceneGame")
        {
            //初始化AssetBundle
            AssetBundleLoadManifestOperation request = AssetBundleManager.Initialize();
            // A null operation means there is nothing to wait for.
            if (request != null)
            {
                yield return StartCoroutine(request);
            }

            // Two fixed steps, the EasyAR startup and the mode0 prefab, plus one step per
            // image-target folder.
            SceneLoading.totalLoadCount = 2 + imageTargetNamesList.Count;

            //动态创建图像，追踪Easy_ImageTarget
            StartCoroutine(DynamicCreateImageTarget());
            // DynamicCreateImageTarget runs as its own coroutine; this loop waits until it has
            // finished every folder.
            while (globeMakerCount < imageTargetNamesList.Count)
            {
                yield return new WaitForEndOfFrame();
            }
            //加载地球
            {
                GameObject parentGo = new GameObject("earth_temp");
                // The mode0 prefab is instantiated under earth_temp before the game scene loads.
                yield return StartCoroutine(GenerateModePrefab("mode0", parentGo));
            }
            // Saves the finished state for mode0 through GlobalManager once its prefab step has
            // run.
            GlobalManager.Instance.SaveFinishState("mode0");//加载完地球模式狗增加计数器

            SceneLoading.finishLoadCount++;

            float startTime = Time.realtimeSinceStartup;
            yield return SceneManager.LoadSceneAsync(GlobalManager.nextSceneName, LoadSceneMode.Additive);
            float elapsedTime = Time.realtimeSinceStartup - startTime;
            Debug.Log("ChangeScene(SceneGame) Finished loading  " + elapsedTime + " seconds");
            SceneMgr.Instance.UnloadLastScene("SceneLoading");
            GlobalManager.currentSceneName = GlobalManager.nextSceneName;
            Resources.UnloadUnusedAssets();
            GC.Collect();
            GC.Collect(1);

            // Cleared so a later SceneGame load goes through OnNoUpdate unless another check sets
            // the flag again.
            updateResourceFlag = false;
        }
    }
    /// <summary>
    /// AssetBundle初始化+依赖关系初始化
    /// </summary>
    public IEnumerator AssetBundleInit()
    {
        // Same manifest initialization as in InitializeGame, available on its own; a null
        // operation is not waited on.
        AssetBundleLoadManifestOperation request = AssetBundleManager.Initialize();
        if (request != null)
        {
            yield return StartCoroutine(request);
        }

    }
    public IEnumerator GenerateModePrefab(string mode_name, GameObject parentGo)
    {
        List<string> mode_list = new List<string>();
        // Nothing is created when the mode is unknown or its prefab bundle, index 0 of the mode
        // list, is not in persistent data.
        if (modeDic.ContainsKey(mode_name))
        {
            mode_list = modeDic[mode_name];
            if (File.Exists(Util.PersistentDataPath + mode_list[0]))
            {
                string assetbundle_name = mode_list[0];
                // The asset name is the part after the last slash; bundles/mode0/earth gives
                // earth.
                string asset_name = assetbundle_name.Substring(assetbundle_name.LastIndexOf("/") + 1);
                yield return StartCoroutine(InstantiateGameObjectAsync(assetbundle_name, asset_name, parentGo, mode_name));
            }
        }
    }

    public IEnumerator InstantiateGameObjectAsync(string assetBundleName, string assetName, GameObject parent, string go_name = "GameObject")
    {
        // A null request means the load could not be started; nothing is created or unloaded.
        AssetBundleLoadAssetOperation request = AssetBundleManager.LoadAssetAsync(assetBundleName, assetName, typeof(GameObject));
        if (request == null)
        {

            Debug.Log("request == null ?? ");
            yield break;
        }
        yield return StartCoroutine(request);

        GameObject prefab = request.GetAsset<GameObject>();
        if (prefab != null)
        {
            GameObject go = GameObject.Instantiate(prefab);
            // The default parameter value acts as a marker meaning no name was given, in which
            // case the asset name is used.
            if (go_name == "GameObject")
            {
                go.name = assetName;
            }
            else
            {
                go.name = go_name;
            }


            go.transform.parent = parent.transform;
        }
        // The bundle is unloaded through AssetBundleManager after each call, even when the prefab
        // was not found.
        UnloadAssetBundle(assetBundleName);
    }

    public string GetRuntimePlatformFolder()
    {
        // Any platform other than Android and iOS gets Windows.
        string platformFolder = "Windows";
        if (Application.platform == RuntimePlatform.Android)
        {
            platformFolder = "Android";
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            platformFolder = "iOS";
        }
        else if (Application.platform == RuntimePlatform.WindowsEditor)
        {
            platformFolder = "Windows";
        }
        return platformFolder;
    }


    /// <summary>
    /// 卸载单个AssetBundle
    /// </summary>
    public void UnloadAssetBundle(string assetBundleName)
    {
        AssetBundleManager.UnloadAssetBundle(assetBundleName);
    }


    public T LoadFileFromAssetBundle<T>(string assetBundleName, string assetName) where T : UnityEngine.Object
    {
        float startTime = Time.realtimeSinceStartup;

        // Returns null when the bundle file is not in persistent data.
        if (!File.Exists(Util.PersistentDataPath + assetBundleName))
        {
            Debug.Log("File : " + Util.PersistentDataPath + assetBundleName + " not found! ");
            return null;
        }

        // Loads the bundle synchronously, reads one asset, then Unload(false) frees the bundle
        // while keeping the returned asset alive.
        AssetBundle ab = AssetBundle.LoadFromFile(Util.PersistentDataPath + assetBundleName);
        T asset = ab.LoadAsset<T>(assetName);

        ab.Unload(false);

        float elapsedTime = Time.realtimeSinceStartup - startTime;

        Debug.Log("Finished LoadFileFromAssetBundle assetName:" + assetName + " in " + elapsedTime + " seconds");
        return asset;
    }

    public IEnumerator LoadFileFromAssetBundleAsync<T>(string assetBundleName, string assetName, LoadFileFromAssetBundleAsyncCallBack callback) where T : UnityEngine.Object
    {
        if (!File.Exists(Util.PersistentDataPath + assetBundleName))
        {
            Debug.Log("File : " + Util.PersistentDataPath + assetBundleName + " not found! ");
            yield break;
        }

        // Asynchronous counterpart: the bundle and then the asset are loaded across frames, the
        // callback runs only if given, and the bundle is unloaded with Unload(false) after it.
        AssetBundleCreateRequest assetRequest = AssetBundle.LoadFromFileAsync(Util.PersistentDataPath + assetBundleName);
        yield return assetRequest;
        AssetBundle ab  = assetRequest.assetBundle;
        AssetBundleRequest request = ab.LoadAssetAsync<T>(assetName);
        yield return request;

        T asset = request.asset as T;
        if (callback != null)
        {
            callback(asset);
        }
        ab.Unload(false);

    }
}
