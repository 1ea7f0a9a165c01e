/*
 * Drives the earth–moon scene. At start it indexes the bodies under the model's Sphere01 node by
 * name, sizes the two orbit lines and wires the earth and moon buttons. Each frame it turns the
 * moon around the earth, orbits and spins the earth around the sun, aims the sun light and
 * particles, and steps the popup sprite animation. A button press opens a popup that loads
 * description text and audio from asset bundles, records each bundle path and hides the 3D scene.
 * Closing it stops the audio, unloads the recorded bundles and shows the scene again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
public class GameManagerEarthMoon : GameManagerBase {
        /// <summary>
        /// Set in Awake to the instance that last woke; null before that.
        /// </summary>
        private static GameManagerEarthMoon _Instance;

        public static GameManagerEarthMoon Instance
        {
            get { return _Instance; }
        }

        /// <summary>
        /// Keyed by object name and filled by InitSolarSystem with the active direct children of
        /// Sphere01; the per-frame updates look bodies up here by name.
        /// </summary>
        public Dictionary<string, Transform> SolarSystemDic = new Dictionary<string, Transform>();
        /// <summary>
        /// Holds the earth and moon found under the top-level earth; the moon motion is skipped
        /// while either key is missing.
        /// </summary>
        public Dictionary<string, Transform> EarthMoonSystemDic = new Dictionary<string, Transform>();
        private GameObject currentSolarSystemLookAtGo = null;
        public GameObject earthMoonBtn = null;
        public Shader lightshader = null;
        /// <summary>
        /// Seconds since the last sprite change; reset to zero each time it passes 0.2.
        /// </summary>
        private float time;
        private int animationFrame = 0;
        /// <summary>
        /// Sprite numbers shown in order, one every 0.2 s, so one pass over the 15 entries takes
        /// about 3 s before animationFrame wraps to 0.
        /// </summary>
        private int[] frameList = new int[] { 1, 2, 3, 4, 5, 6, 7, 6, 7, 6, 8, 9, 10, 11, 12 };
        private EarthDataPath earthDataPath;
        private GameObject popUpAudioGo;
        private PopUpWindowAudio popUpWindowAudio;
        private GameObject soundAudioBtn;
        /// <summary>
        /// Set to 0 wherever it is assigned, so only the first description and audio entries are
        /// read.
        /// </summary>
        private int descriptionIndex;
        /// <summary>
        /// The popup sprite object being animated; non-null only while a popup opened by
        /// ShowPopUpWindow2 is showing.
        /// </summary>
        private GameObject animation;
        /// <summary>
        /// Bundle paths loaded for the open popup, mapped to asset names; ClearPopUpWindow unloads
        /// every key and then empties it.
        /// </summary>
        private Dictionary<string, string> popupWindowRemoveableABDic = new Dictionary<string, string>();
        void Awake() {
            _Instance = this;
        }

        /// <summary>
        /// Called from GameManagerBase.Start; InitButton needs earthMoonBtn assigned with earth_btn
        /// and moon_btn children.
        /// </summary>
        override protected void ChildStart() {
            InitSolarSystem();
            InitButton();
        }

        /// <summary>
        /// Before InitSolarSystem fills the dictionaries the three motion updates find nothing and
        /// do nothing, and the popup step does nothing while no animation is set.
        /// </summary>
        void Update() {
            UpdateMoonRevolutionAndAutogiration();
            UpdateRevolution();
            UpdateAutogiration();
            updatePopupWindow();
        }

        /// <summary>
        /// Earth's world position and rotation taken in InitSolarSystem before any motion, restored
        /// by ResetEarthPos.
        /// </summary>
        private Vector3 earth_pos_bak;
        private Quaternion earth_rotation_bak;
        /// <summary>
        /// Leaves the previous target unchanged if no top-level earth was registered.
        /// </summary>
        public void SetLookAtEarth() {
            Transform _trans = null;
            if (SolarSystemDic.TryGetValue("earth", out _trans)) {
                currentSolarSystemLookAtGo = _trans.gameObject;
            }
        }

        public GameObject GetLookAtGo() {
            return currentSolarSystemLookAtGo;
        }

        public bool isLookAtGoNull() {
            return currentSolarSystemLookAtGo == null;
        }

        public void ClearLookAtGo() {
            currentSolarSystemLookAtGo = null;
        }

        public void IntoSolarSystem() {
            
        }

        public void LeaveSolarSystem() {
            ClearLookAtGo();
            ShowSolarSystemMenu(false);
            // Dropping the reference means InitLineEarthMoonSystem finds the line object by name
            // again next time.
            earthMoonSystemLine = null;
        }

        public void InitSolarSystem() {
            // Find returns null when the model is missing, and the null check below then skips it.
            Transform solarSystem = earthRoot.transform.Find(AppConst.ModeName_EarthMoon + "/Sphere01");
            if (solarSystem != null) {
                // GetComponentsInChildren returns Sphere01 itself first, which is why the loop
                // starts at index 1.
                Transform[] children = solarSystem.GetComponentsInChildren<Transform>();

                // Fresh dictionaries let a repeated call rebuild from scratch instead of failing
                // on keys that already exist.
                SolarSystemDic = new Dictionary<string, Transform>();
                EarthMoonSystemDic = new Dictionary<string, Transform>();
                for (int i = 1; i < children.Length; i++) {
                    Transform t = children[i];
                    if (!t.gameObject.activeSelf) {
                        continue;
                    }
                    // Only direct children of Sphere01 are registered; two direct children with
                    // the same name make Add throw.
                    if (t.parent == solarSystem.transform) {
                        SolarSystemDic.Add(t.name, t);
                        if (t.name == "earth") {
                            earth_pos_bak = t.position;
                            earth_rotation_bak = t.rotation;
                            // The list starts with the earth itself, so the top-level earth takes
                            // the earth key and any moon below it the moon key; a second
                            // descendant named earth or moon would make Add throw.
                            Transform[] sub_children = t.GetComponentsInChildren<Transform>();
                            for (int j = 0; j < sub_children.Length; j++) {
                                if (sub_children[j].name == "earth" || sub_children[j].name == "moon") {
                                    EarthMoonSystemDic.Add(sub_children[j].name, sub_children[j]);
                                }
                            }
                        }
                    }
                }
                InitLineSolarSystem();
                InitLineEarthMoonSystem();
                // Clearing the flag makes UpdateMoonRevolutionAndAutogiration attach the
                // earth–moon line to the earth again on the following frames.
                awakeFlag = false;
            }
        }

        /// <summary>
        /// Places center_point1 on the sun and sets its TrollDrawLine radius to the distance
        /// between the point's and the earth's local positions, so the ring passes through the
        /// earth; a point at the origin and an earth at (30,0,40) give radius 50.
        /// </summary>
        private void InitLineSolarSystem() {
            Transform _trans = null;
            if (SolarSystemDic.TryGetValue("sun", out _trans)) {
                // Requires center_point1 to exist under the model root whenever a sun is
                // registered.
                GameObject cpSolarSystem = earthRoot.transform.Find(AppConst.ModeName_EarthMoon + "/center_point1").gameObject;
                cpSolarSystem.transform.position = _trans.position;

                Transform _trans_earth = null;
                if (SolarSystemDic.TryGetValue("earth", out _trans_earth)) {
                    float _radius = Vector3.Distance(cpSolarSystem.transform.localPosition, _trans_earth.transform.localPosition);
                    TrollDrawLine tdl = cpSolarSystem.GetComponent<TrollDrawLine>();
                    if (tdl != null) {
                        tdl.radius = _radius;
                    }
                }
            }
        }

        private GameObject earthMoonSystemLine = null;
        private bool awakeFlag = false;
        /// <summary>
        /// Sizes the earth–moon ring the same way, using center_point2 and the moon's distance from
        /// it.
        /// </summary>
        private void InitLineEarthMoonSystem() {
            Transform _trans = null;
            if (EarthMoonSystemDic.TryGetValue("earth", out _trans)) {
                // Looks under the model root first and then under the earth, because once the line
                // is active it is reparented to the earth.
                earthMoonSystemLine = (earthRoot.transform.Find(AppConst.ModeName_EarthMoon + "/center_point2") ?? _trans.Find("center_point2")).gameObject;
                
                Transform _trans_moon = null;
                if (EarthMoonSystemDic.TryGetValue("moon", out _trans_moon)) {
                    float _radius = Vector3.Distance(earthMoonSystemLine.transform.localPosition, _trans_moon.transform.localPosition);
                    TrollDrawLine tdl = earthMoonSystemLine.GetComponent<TrollDrawLine>();
                    if (tdl != null) {
                        tdl.radius = _radius;
                    }
                }
            }
        }

        private void HandleEarthMoonLine() {
        }

        /// <summary>
        /// Puts the earth back where InitSolarSystem found it, undoing the orbit and spin built up
        /// since.
        /// </summary>
        public void ResetEarthPos() {
            Transform _trans = null;
            if (SolarSystemDic.TryGetValue("earth", out _trans)) {
                _trans.position = earth_pos_bak;

                _trans.rotation = earth_rotation_bak;
            }
        }

        public void ShowSolarSystemMenu(bool show) {
        }

        public void SelectedSolarSystemOnBar(GameObject go) {
        }

        /// <summary>
        /// Both buttons share one handler, which tells them apart by comparing the clicked object.
        /// </summary>
        public void InitButton() {
            GameObject go = earthMoonBtn.transform.Find("earth_btn").gameObject;
            EventTriggerListener.Get(go).onClick = OnButtonClick;
            go = earthMoonBtn.transform.Find("moon_btn").gameObject;
            EventTriggerListener.Get(go).onClick = OnButtonClick;
        }

        public void HideButton() {
            earthMoonBtn.SetActive(false);
        }

        public void ShowButton() {
            earthMoonBtn.SetActive(true);
        }

        /// <summary>
        /// earth_btn opens popup 2 and moon_btn popup 1; the number selects the animation2 or
        /// animation1 child of the popup panel.
        /// </summary>
        private void OnButtonClick(GameObject go) {
            if (go == this.earthMoonBtn.transform.Find("earth_btn").gameObject) {
                Debug.Log(" earth_btn OnClick()");
                ShowPopUpWindow2(2, true);
            }
            else if (go == this.earthMoonBtn.transform.Find("moon_btn").gameObject) {
                Debug.Log(" moon_btn OnClick()");
                ShowPopUpWindow2(1, true);
            }
        }

        public void InitSolarSystemBar() {
          
        }

        public delegate void SendGameObjectEventHandler (List<GameObject> goList);
        /// <summary>
        /// 传递实体
        /// </summary>
        public event SendGameObjectEventHandler SendGameObject;

        public void OnSendGameObject(List<GameObject> goList) {
        }

        private void CleanSolarSystemMenu() {
        }
        
        public void UpdateMoonRevolutionAndAutogiration() {
            // Retries every frame until the line's TrollDrawLine is active and enabled. Only then
            // is center_point2 parented to the earth, tilted 90° about X and given unit scale so
            // the ring moves with the earth, and the flag set so this block stops running.
            if (awakeFlag == false) {
                Transform _trans_earth = null;
                if (EarthMoonSystemDic.TryGetValue("earth", out _trans_earth)) {
                    GameObject cpEarthMoonSystem = (earthRoot.transform.Find(AppConst.ModeName_EarthMoon + "/center_point2") ?? _trans_earth.Find("center_point2")).gameObject;

                    Transform _trans_moon = null;
                    if (EarthMoonSystemDic.TryGetValue("moon", out _trans_moon)) {
                        float _radius = Vector3.Distance(cpEarthMoonSystem.transform.localPosition, _trans_moon.transform.localPosition);
                        TrollDrawLine tdl = cpEarthMoonSystem.GetComponent<TrollDrawLine>();
                        if (tdl != null) {
                            tdl.radius = _radius;
                            if (tdl.isActiveAndEnabled) {
                                awakeFlag = true;
                                cpEarthMoonSystem.transform.SetParent(_trans_earth);
                                cpEarthMoonSystem.transform.localRotation = Quaternion.Euler(90, 0, 0);
                                cpEarthMoonSystem.transform.localScale = Vector3.one;
                            }
                        }
                    }
                }
            }
            Transform _trans = null;
            if (SolarSystemDic.TryGetValue("sun", out _trans)) {
                Transform _trans_earth = null;
                if (EarthMoonSystemDic.TryGetValue("earth", out _trans_earth)) {
                    Vector3 target = _trans_earth.position;
                    Transform _trans_moon = null;
                    if (EarthMoonSystemDic.TryGetValue("moon", out _trans_moon)) {
                        // Each second the moon turns 10° about its own Y axis and moves 30° around
                        // the earth about the earth's forward axis; both angles are negative and
                        // scaled by frame time, so the speed does not depend on frame rate.
                        _trans_moon.Rotate(0f, -10f * Time.deltaTime, 0, Space.Self);
                        _trans_moon.RotateAround(target, _trans_earth.forward, -30f * Time.deltaTime);
                    }
                    // Requires a sun_light child of the sun; it is turned toward the earth each
                    // frame so the lit side follows the earth's orbit.
                    Transform _trans_light = _trans.Find("sun_light");
                    _trans_light.LookAt(target);
                }

                // Turns every particle system under the sun toward the camera object each frame.
                ParticleSystem[] particleSystems = _trans.GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem pSystem in particleSystems) {
                    pSystem.transform.LookAt(earthCameraGo.transform);
                }
            }
        }

        public void UpdateRevolution() {
            Transform _trans = null;
            if (SolarSystemDic.TryGetValue("sun", out _trans)) {
                Vector3 target = _trans.position;
                Transform _trans_earth = null;
                if (SolarSystemDic.TryGetValue("earth", out _trans_earth)) {
                    // Earth orbits the sun's position at 10° per second about the sun's forward
                    // axis, one full orbit in 36 s.
                    _trans_earth.RotateAround(target, _trans.forward, -10f * Time.deltaTime);
                }
            }
        }

        public void UpdateAutogiration() {
            Transform _trans = null;
            if (SolarSystemDic.TryGetValue("sun", out _trans)) {
                Transform _trans_earth = null;
                if (SolarSystemDic.TryGetValue("earth", out _trans_earth)) {
                    // Earth spins 15° per second about its own Z axis, one turn every 24 s; the
                    // sun lookup only gates it.
                    _trans_earth.Rotate(0f, 0f, -15f * Time.deltaTime, Space.Self);
                }
            }
        }

        public void updateSolarSystem() {
        }

        /// <summary>
        /// The name selects animation 1 or 2. Every 0.2 s the next frameList entry is loaded from
        /// Resources and the image resized to it; for animation2 at step 6 this loads
        /// ui/earthmoon_animation/2/7.
        /// </summary>
        public void updatePopupWindow() {
            if (animation != null) {
                int index = 1;
                if (animation.name == "animation2") {
                    index = 2;
                }
                time += Time.deltaTime;
                if (time > 0.2f) {
                    time = 0f;
                    Image _image = animation.transform.GetComponent<Image>();
                    // Returning here leaves time at zero, so the Image lookup is tried again after
                    // another 0.2 s.
                    if (_image == null) {
                        return;
                    }
                    // The type passed is the current sprite's runtime type, so the image must
                    // already hold a sprite.
                    _image.sprite = Resources.Load("ui/earthmoon_animation/" + index + "/" + frameList[animationFrame], _image.sprite.GetType()) as Sprite;
                    _image.SetNativeSize();
                    animationFrame++;
                    if (animationFrame >= frameList.Length) {
                        animationFrame = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Shows or hides the child image named On, found even among inactive children; with
        /// several matches the last one is used. Such a child must exist once soundAudioBtn is set.
        /// </summary>
        public void SoundBtnManager(bool show) {
            if (soundAudioBtn == null) {
                return;
            }
            GameObject playSoundBtn = null;
            Image[] imgs = soundAudioBtn.transform.GetComponentsInChildren<Image>(true);
            foreach (var item in imgs) {
                if (item.name == "On") {
                    playSoundBtn = item.gameObject;
                }
            }
            if (show) {
                playSoundBtn.SetActive(true);
            }
            else {
                playSoundBtn.SetActive(false);
            }
        }

        /// <summary>
        /// Starts the clip when nothing is playing, otherwise stops it.
        /// </summary>
        private void OnManualAudioButtonClick(AudioClip ac) {
            if (!popUpWindowAudio.IsPlaying()) {
                Debug.Log("play");
                 popUpWindowAudio.PlayAsyncAudio(ac);
            }
            else {
                Debug.Log("stop");
                popUpWindowAudio.StopAudioClip();
            }
        }

        private void RemoveManualAudioButtonListener(GameObject soundBtn) {
            Button _manualAudioButton = soundBtn.GetComponent<Button>();
            _manualAudioButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// With show false the button is left as it is, and a null clip hides it. Otherwise the
        /// clip is prepared and played straight away, the On image shown, and a listener added that
        /// toggles this clip; ClearPopUpWindow removes that listener.
        /// </summary>
        private void SetManualAudioButton(AudioClip ac, GameObject soundBtn, bool show) {
            if (soundBtn == null || popUpWindowAudio == null) {
                return;
            }
            if (!show) {
                return;
            }

            if (ac == null) {
                soundBtn.SetActive(false);
                return;
            }
            popUpWindowAudio.PreferAudio(ac);
            popUpWindowAudio.PlayAsyncAudio(ac);
            SoundBtnManager(true);
            soundBtn.SetActive(true);
            soundBtn.GetComponent<Button>().onClick.AddListener(() => OnManualAudioButtonClick(ac));
        }

        public void ShowPopUpWindow2(int btn_index, bool flag) {
            // Requires Canvas/PopUpPanel2 with a TextScrollView child under guiRoot.
            GameObject popUpWindow = guiRoot.transform.Find("Canvas/PopUpPanel2").gameObject;
            GameObject popUpScrollView = popUpWindow.transform.Find("TextScrollView").gameObject;
            // The audio object of any earlier popup is destroyed before a new one is made, so one
            // PopUpWindowAudio is live at a time.
            UnityEngine.Object.DestroyImmediate(popUpAudioGo);
            popUpAudioGo = new GameObject("popUpAudioGo");
            popUpAudioGo.transform.SetParent(popUpWindow.transform);
            // The new object has no PopUpWindowAudio yet, so one is added here and
            // popUpWindowAudio points at it.
            if (popUpAudioGo.GetComponent<PopUpWindowAudio>() == null) {
                popUpWindowAudio = popUpAudioGo.AddComponent<PopUpWindowAudio>();
            }
            soundAudioBtn = popUpWindow.transform.Find("TextScrollView/Button_Sound").gameObject;
            // Sound button and text view start hidden and are shown only when their content loads.
            soundAudioBtn.SetActive(false);
            popUpScrollView.SetActive(false);
            if (flag) {
                //popUp
                animation = popUpWindow.transform.Find("animation" + btn_index).gameObject;
                popUpWindow.SetActive(true);


                // Without an EarthDataPath on the animation nothing is loaded, but the 3D scene is
                // still hidden below.
                earthDataPath = animation.GetComponent<EarthDataPath>();
                if (earthDataPath != null) {

                    // Runs before any path on earthDataPath is read.
                    LanguageManager.Instance.OperateEarthData(earthDataPath);

                    string originFilePath = earthDataPath.signAudioPath;
                    if (originFilePath.Length > 0) {
                        
                        // Turns an asset path into a bundle path and an asset name:
                        // Assets/Audio/Earth.mp3 becomes audio/earth and earth. Splitting on '.'
                        // keeps only the text before the first dot, so a dot in a folder name cuts
                        // the path there.
                        originFilePath = originFilePath.Replace("Assets/", string.Empty);
                        string[] filePathArr = originFilePath.Split(new char[] { '.' });
                        string lowerFilePath = filePathArr[0].ToLowerInvariant();
                        string fileName = lowerFilePath.Substring(lowerFilePath.LastIndexOf("/") + 1);

                        popUpWindowAudio.AddAsyncAudioList(lowerFilePath, fileName);

                        // Each bundle path is recorded once so that ClearPopUpWindow can unload
                        // it.
                        if (!popupWindowRemoveableABDic.ContainsKey(lowerFilePath)) {
                            popupWindowRemoveableABDic.Add(lowerFilePath, fileName);
                        }
                    }

                    animation.SetActive(true);

                    descriptionIndex = 0;
                    // Only the first description entry is used, and audioPath must have an entry
                    // at that same index.
                    if (earthDataPath.descriptionPath.Count > 0) {
                        
                        // the text of the description.
                        string filePath = earthDataPath.descriptionPath[descriptionIndex];
                        if (filePath.Length > 0) {
                            filePath = filePath.Replace("Assets/", string.Empty);
                            string[] filePathArr = filePath.Split(new char[] { '.' });
                            string lowerFilePath = filePathArr[0].ToLowerInvariant();
                            string fileName = lowerFilePath.Substring(lowerFilePath.LastIndexOf("/") + 1);

                            // Loaded synchronously; a null result leaves the text view hidden.
                            TextAsset _textAsset = ResourcesManager.Instance.LoadFileFromAssetBundle<TextAsset>(lowerFilePath, fileName);

                            if (!popupWindowRemoveableABDic.ContainsKey(lowerFilePath)) {
                                popupWindowRemoveableABDic.Add(lowerFilePath, fileName);
                            }

                            if (_textAsset != null) {
                                popUpScrollView.SetActive(true);
                                Scrollbar sb = popUpScrollView.transform.GetComponentInChildren<Scrollbar>();
                                if (sb != null && sb.isActiveAndEnabled) {
                                    // A value of 1 scrolls the text back to the top for each new
                                    // popup.
                                    sb.value = 1f;
                                }
                                Transform popUpTextContent = popUpScrollView.transform.Find("Viewport/Content");
                                Text popUpText = popUpTextContent.GetComponent<Text>();
                                popUpText.text = _textAsset.text;
                            }
                        }
                        // end the text of the description.

                        // sound data.
                        filePath = earthDataPath.audioPath[descriptionIndex];
                        if (filePath.Length > 0) {
                            filePath = filePath.Replace("Assets/", string.Empty);
                            string[] filePathArr = filePath.Split(new char[] { '.' });
                            string lowerFilePath = filePathArr[0].ToLowerInvariant();
                            string fileName = lowerFilePath.Substring(lowerFilePath.LastIndexOf("/") + 1);
                            // Loaded asynchronously; the callback sets up and plays the clip when
                            // it arrives, which can be after this method has returned.
                            StartCoroutine(ResourcesManager.Instance.LoadFileFromAssetBundleAsync<AudioClip>(lowerFilePath, fileName, (UnityEngine.Object audioClip) => {
                                SetManualAudioButton(audioClip as AudioClip, soundAudioBtn, true);
                            }));
                            if (!popupWindowRemoveableABDic.ContainsKey(lowerFilePath)) {
                                popupWindowRemoveableABDic.Add(lowerFilePath, fileName);
                            }

                        }
                        else {
                            // Passes show false, so the sound button keeps the hidden state set
                            // above.
                            SetManualAudioButton(null, soundAudioBtn, false);
                        }
                        // end sound data.
                    }
                }
                // The 3D scene stays hidden while the popup is open and is shown again when it
                // closes.
                earthRoot.SetActive(false);
            }
            else {
                // Audio and bundles are released before the popup UI is reset.
                ClearPopUpWindow();

                descriptionIndex = 0;
                earthDataPath = null;
                popUpScrollView.SetActive(false);
                if (animation != null) {
                    animation.SetActive(false);
                    animation = null;
                }
                popUpWindow.SetActive(false);
                earthRoot.SetActive(true);
            }

        }

        /// <summary>
        /// Requires an earlier opened popup, since soundAudioBtn and popUpWindowAudio are used
        /// directly. Audio is stopped and cleared before its objects are destroyed, then every
        /// recorded bundle is unloaded, the record emptied, unused assets unloaded and a garbage
        /// collection run.
        /// </summary>
        public void ClearPopUpWindow() {
            SoundBtnManager(false);
            RemoveManualAudioButtonListener(soundAudioBtn);
            popUpWindowAudio.StopAudioClip();
            popUpWindowAudio.Clear();
            UnityEngine.Object.DestroyImmediate(popUpAudioGo);
            popUpAudioGo = null;
            UnityEngine.Object.DestroyImmediate(popUpWindowAudio);
            popUpWindowAudio = null;

            foreach (KeyValuePair<string, string> kv in popupWindowRemoveableABDic) {
                string filePath = kv.Key;
                ResourcesManager.Instance.UnloadAssetBundle(filePath);
            }
            popupWindowRemoveableABDic.Clear();
            Resources.UnloadUnusedAssets();
            GC.Collect();

        }
}
