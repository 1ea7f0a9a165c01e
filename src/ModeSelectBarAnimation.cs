/*
 * Slides the UI object named "ModeSelectBar" between its starting anchored x and a point 350 units
 * to the right. While popState is true it moves back toward the start. After 3 seconds without
 * mouse button or touch input, PopUp is called automatically to send it out. Another PopUp call
 * brings it back. IsPopDown reports whether it has fully reached the outer position.
 */
using UnityEngine;

public class ModeSelectBarAnimation : MonoBehaviour {

    private static ModeSelectBarAnimation _Instance;
    public static ModeSelectBarAnimation Instance
    {
        get { return _Instance; }
    }

    private GameObject modeSelectBarGo;
    private RectTransform rectTrans;
    private Vector2 popupPostion;
    private Vector2 popdownPostion;
    private Vector3 popDistance = new Vector3(3.5f, 0f, 0f);
    private float popSpeed = 30.3f;
    /// <summary>
    /// True means shown: the bar moves toward popupPostion.
    /// </summary>
    private bool popState = true;
    private float currentPosX;
    private bool popDown;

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
	void Start () {
        // If no active object has this name, the positions stay unset and FixedUpdate never moves
        // anything.
        modeSelectBarGo = GameObject.Find("ModeSelectBar");

        if (modeSelectBarGo != null)
        {
            rectTrans = modeSelectBarGo.transform as RectTransform;
            popupPostion = rectTrans.anchoredPosition;
            // Example: a start x of -100 gives an outer x of 250.
            popdownPostion = new Vector2(popupPostion.x + 350, popupPostion.y);

            currentPosX = popupPostion.x;
        }

        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            controlType = ControlType.touchControl;
        }
        else
        {
            controlType = ControlType.mouseControl;
        }
    }

    public bool IsPopDown()
    {
        return popDown;
    }

    public void PopUp()
    {
        showTime = 0;
        // Toggles rather than sets, so the same call both hides and shows the bar.
        popState = !popState;
    }

    public void FixedUpdate()
    {

        if (controlType == ControlType.mouseControl)
        {
            if (Input.GetMouseButton(0))
            {
                // Holding any input resets the idle timer each step, so the bar stays shown while
                // the user interacts.
                showTime = 0;
            }
        }
        else if (controlType == ControlType.touchControl)
        {
            if (Input.touchCount > 0)
            {
                showTime = 0;
            }
        }

        if (modeSelectBarGo != null)
        {
            if (popState)
            {
                // Inside FixedUpdate, Time.deltaTime is the fixed timestep, so this adds real
                // seconds of idle time.
                showTime += Time.deltaTime;
                if (showTime >= 3)
                {
                    PopUp();
                }
                // Cleared as soon as the bar is shown, even before it has slid back.
                popDown = false;
                // The speed is per fixed step, not per second: 350 / 30.3 is about 11.6, so the
                // bar needs 12 steps to cross.
                currentPosX -= popSpeed;
                if (currentPosX <= popupPostion.x)
                {
                    currentPosX = popupPostion.x;
                }
                rectTrans.anchoredPosition = new Vector2(currentPosX, rectTrans.anchoredPosition.y);
            }
            else
            {
                currentPosX += popSpeed;
                if (currentPosX >= popdownPostion.x)
                {
                    currentPosX = popdownPostion.x;
                    // popDown turns true only on the step where the position is clamped at the
                    // outer end.
                    popDown = true;
                }

                rectTrans.anchoredPosition = new Vector2(currentPosX, rectTrans.anchoredPosition.y);
            }
        }
    }
}
