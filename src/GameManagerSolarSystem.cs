/*
 * Drives the solar-system scene. At start it indexes the planets under the model's Sphere01 node
 * by name, sizes one orbit line per entry, sends the planet list to SendGameObject subscribers and
 * opens the menu bar with the first entry selected. Each frame updateSolarSystem spins and orbits
 * the registered bodies around Sphere01, moves the earth's children around the earth and turns the
 * sun's particles toward the camera. Freedom_Mode is cleared whenever the look-at target is not
 * the sun.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
public class GameManagerSolarSystem : GameManagerBase {
        /// <summary>
        /// Set in Awake to the instance that last woke.
        /// </summary>
        private static GameManagerSolarSystem _Instance;

        public static GameManagerSolarSystem Instance {
            get { return _Instance; }
        }

        public Dictionary<string, Transform> SolarSystemDic = new Dictionary<string, Transform>();
        public Dictionary<string, Transform> EarthMoonSystemDic = new Dictionary<string, Transform>();

        private GameObject currentSolarSystemLookAtGo = null;

        #region 自由运转模式
        /// <summary>
        /// Cleared each frame while the look-at target is not the sun, so it stays true across
        /// frames only while looking at the sun.
        /// </summary>
        private bool _freedom_mode = false;
        public bool Freedom_Mode {
            get { return _freedom_mode; }
            set { _freedom_mode = value; }
        }
        #endregion

        void Awake() {
            _Instance = this;
        }

        /// <summary>
        /// Bar setup runs second because it reads the SolarSystemDic that InitSolarSystem fills.
        /// </summary>
        protected override void ChildStart() {
            InitSolarSystem();
            InitSolarSystemBar();
        }

        void Update() {
            updateSolarSystem();
        }

        public bool isLookingAtSun() {
            Transform sun = null;
            if (SolarSystemDic.TryGetValue("sun", out sun)) {
                return currentSolarSystemLookAtGo == sun.gameObject;
            }

            return false;
        }

        public void SetLookAtSun() {
            Transform sun = null;
            if (SolarSystemDic.TryGetValue("sun", out sun)) {
                currentSolarSystemLookAtGo = sun.gameObject;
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
        }

        public void InitSolarSystem() {
            GameObject solarSystem = earthRoot.transform.Find(AppConst.ModeName_SolarSystem + "/Sphere01")?.gameObject;
            if (solarSystem != null) {
                Transform[] children = solarSystem.GetComponentsInChildren<Transform>();
                SolarSystemDic = new Dictionary<string, Transform>();
                EarthMoonSystemDic = new Dictionary<string, Transform>();
                for (int i = 1; i < children.Length; i++) {
                    Transform t = children[i];
                    if (!t.gameObject.activeSelf) {
                        continue;
                    }
          
                    // The list starts with t itself. An active object that has children is
                    // registered by name at any depth; a childless one only if it is a direct
                    // child of Sphere01. Duplicate names make Add throw.
                    Transform[] sub_children = t.GetComponentsInChildren<Transform>();
                    if (sub_children.Length > 1) {
                        Transform t1 = sub_children[0];
                        SolarSystemDic.Add(t1.name, t1);

                        // Every descendant of earth, such as a moon, goes into EarthMoonSystemDic
                        // and orbits the earth in updateSolarSystem.
                        if (t1.name == "earth") {
                            for (int j = 1; j < sub_children.Length; j++) {
                                EarthMoonSystemDic.Add(sub_children[j].name, sub_children[j]);
                            }
                        }
                    } 
                    else if (t.parent == solarSystem.transform) {
                        SolarSystemDic.Add(t.name, t);

                    }
                   
                }
                InitLine();
            }
        }

        /// <summary>
        /// Pairs each entry, in the dictionary's enumeration order, with center_point1,
        /// center_point2 and so on, each of which must exist. The radius is the distance between
        /// the point's and the planet's local positions, and a TrollDrawLine is added where none
        /// exists.
        /// </summary>
        private void InitLine() {
            int i = 0;
            foreach (KeyValuePair<string, Transform> kv in SolarSystemDic) {
                GameObject cpSolarSystem = earthRoot.transform.Find(AppConst.ModeName_SolarSystem + "/center_point" + (i + 1)).gameObject;
                Transform _trans = kv.Value;

                float _radius = Vector3.Distance(cpSolarSystem.transform.localPosition, _trans.localPosition);
                TrollDrawLine tdl = cpSolarSystem.GetComponent<TrollDrawLine>();
                if (tdl != null) {

                    tdl.radius = _radius;
                } else {
                    tdl = cpSolarSystem.AddComponent<TrollDrawLine>();
                    tdl.radius = _radius;
                }
                i++;
            }
        }

        public void ShowSolarSystemMenu(bool show) {
            GameObject solarSystemMenuPanel = guiRoot.transform.Find("Canvas/SolarSystemMenuPanel").gameObject;
            GameObject bar = solarSystemMenuPanel.transform.Find("bar").gameObject;
            if (show) {
                SolarSystemMenuAnimation.Instance.PopUp();
            } else if(bar.activeSelf){
                SolarSystemMenuAnimation.Instance.PopDown();
            }
        }

        /// <summary>
        /// Matches by name; a null or unmatched object leaves the target unchanged.
        /// </summary>
        public void SelectedSolarSystemOnBar(GameObject go) {
            if (go != null) {
                foreach (KeyValuePair<string, Transform> kv in SolarSystemDic) {
                    Transform _trans = kv.Value;
                    if (_trans.gameObject.name == go.name) {
                        currentSolarSystemLookAtGo = _trans.gameObject;
                    }
                }
            }
        }

        public void InitSolarSystemBar() {
            GameObject solarSystemMenuPanel = guiRoot.transform.Find("Canvas/SolarSystemMenuPanel").gameObject;
            GameObject bar = solarSystemMenuPanel.transform.Find("bar").gameObject;

            GameObject solarSystem = earthRoot.transform.Find(AppConst.ModeName_SolarSystem + "/Sphere01")?.gameObject;
            if (solarSystem != null) {
                List<GameObject> goList = new List<GameObject>();
                foreach (KeyValuePair<string, Transform> kv in SolarSystemDic) {
                    Transform _trans = kv.Value;
                    GameObject go = _trans.gameObject;
                    goList.Add(go);
                }
                // Subscribers get the list before the first entry is selected; the list needs at
                // least one planet.
                OnSendGameObject(goList);

                SelectedSolarSystemOnBar(goList[0]);
                bar.SetActive(true);
                ShowSolarSystemMenu(true);
            } else {
                Debug.LogError(AppConst.ModeName_SolarSystem + "/Sphere01 not found!");
            }
        }

        public delegate void SendGameObjectEventHandler(List<GameObject> goList);
        /// <summary>
        /// 传递
        /// </summary>
        public event SendGameObjectEventHandler SendGameObject;

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        public void OnSendGameObject(List<GameObject> goList) {
            if (SendGameObject != null) {
                SendGameObject(goList);
            }
        }
      
        private void CleanSolarSystemMenu() {
        }

        public void UpdateRevolution() {
            
        }

        public void updateSolarSystem() {
            GameObject solarSystem = earthRoot.transform.Find(AppConst.ModeName_SolarSystem + "/Sphere01")?.gameObject;
            if (solarSystem != null) {
                Transform _trans = solarSystem.transform;
                Vector3 target = _trans.position;
                Vector3 earth_position = target;
                // Orbit speed drops 5° per second per dictionary position: entry 0 turns 50°/s,
                // entry 3 turns 35°/s, entry 10 stands still and later entries turn the other way.
                float LOCAL_DISTANCE = 50f;
                int i = 0;
                foreach (KeyValuePair<string, Transform> kv in SolarSystemDic) {
                    Transform _planet_trans = kv.Value;
                    // Every body but the sun spins 100°/s about its local Z, with venus turning
                    // the opposite way to the rest.
                    if (_planet_trans.name != "sun") {
                        float rotate_speed = 100f;
                        if (_planet_trans.name == "venus")
                            _planet_trans.Rotate(0f, 0f, rotate_speed * Time.deltaTime, Space.Self);
                        else
                            _planet_trans.Rotate(0f, 0f, -rotate_speed * Time.deltaTime, Space.Self);
                    }

                    // Each body, the sun included, orbits Sphere01's position about its own
                    // parent's forward axis.
                    _planet_trans.RotateAround(target, _planet_trans.parent.forward, -(LOCAL_DISTANCE - i * 1f / 10f * LOCAL_DISTANCE) * Time.deltaTime);
                    if (_planet_trans.name == "earth") {
                        // Taken after the earth has moved this frame; with no earth, its children
                        // orbit Sphere01's position instead.
                        earth_position = _planet_trans.position;
                    }
                    i++;
                }
                foreach (KeyValuePair<string, Transform> kv in EarthMoonSystemDic) {
                    Transform _planet_trans = kv.Value;
                    _planet_trans.RotateAround(earth_position, _planet_trans.parent.forward, -100f * Time.deltaTime);
                }
                // Requires a sun child directly under Sphere01.
                ParticleSystem[] particleSystems = solarSystem.transform.Find("sun").GetComponentsInChildren<ParticleSystem>();
                foreach (ParticleSystem pSystem in particleSystems) {
                    pSystem.transform.LookAt(earthCameraGo.transform);
                }
                if (!isLookingAtSun()) {
                    Freedom_Mode = false;
                }
            }
        }
        
    }
