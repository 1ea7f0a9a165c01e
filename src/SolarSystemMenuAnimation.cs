/*
 * Menu that PopUp raises and PopDown lowers. Start records the current position as the raised one
 * and moves the menu 1 unit down. While popState is true, FixedUpdate eases it toward the raised
 * position. While it is false, FixedUpdate snaps it to the lowered position and deactivates the
 * GameObject. Because popState starts false, the first FixedUpdate hides the menu unless PopUp was
 * called first. A deactivated object gets no FixedUpdate, so it moves again only after being
 * reactivated.
 */
using UnityEngine;

public class SolarSystemMenuAnimation : MonoBehaviour
{

    private static SolarSystemMenuAnimation _Instance;
    public static SolarSystemMenuAnimation Instance
    {
        get { return _Instance; }
    }

    private Vector3 popupPostion;
    private Vector3 popdownPostion;
    /// <summary>
    /// Only the y part is used, giving the 1-unit drop.
    /// </summary>
    private Vector3 popDistance = new Vector3(0f, 1, 0f);
    /// <summary>
    /// Used as a Lerp fraction, so each step covers 30% of the remaining distance.
    /// </summary>
    private float popSpeed = 0.3f;
    private bool popState = false;

    private float showTime;

    public enum ControlType
    {
        mouseControl,
        touchControl
    }
    private ControlType controlType;

    void Awake()
    {
        _Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        popupPostion = transform.position;
        popdownPostion = new Vector3(transform.position.x, transform.position.y - popDistance.y, transform.position.z);
        transform.position = popdownPostion;

        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            controlType = ControlType.touchControl;
        }
        else
        {
            controlType = ControlType.mouseControl;
        }
    }

    public void PopUp()
    {
        showTime = 0;
        popState = true;
        Debug.Log("SolarSystemMenuAnimation PopUp ()");
    }

    /// <summary>
    /// 弹回。
    /// </summary>
    public void PopDown()
    {
        showTime = 0;
        popState = false;
        Debug.Log("SolarSystemMenuAnimation PopDown ()");
    }

    public void FixedUpdate()
    {
        if (popState)
        {
            // Example: a gap of 1 becomes 0.7, then 0.49. It shrinks each step but never reaches
            // exactly zero.
            transform.position = Vector3.Lerp(transform.position, popupPostion, popSpeed);
        }
        else
        {
            transform.position = popdownPostion;
            // Deactivating stops further FixedUpdate calls, so this runs once per hide.
            gameObject.SetActive(false);  
        }
    }
}
