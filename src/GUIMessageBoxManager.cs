/*
 * Draws a single message box in immediate-mode GUI. Show stores the box rectangle, text, button
 * count and callbacks and sets Showing; OnGUI then draws it in every GUI pass until Close is
 * called. Pressing a button first closes the box and then runs that button's callback. Instance
 * points at the object that ran Awake last.
 */
using System;
using UnityEngine;

/// <summary>
/// 消息框：在屏幕中心偏移position处显示文字，type为按钮个数(0、1、2)
/// </summary>
public class GUIMessageBoxManager : MonoBehaviour
{
    public static GUIMessageBoxManager Instance { get; private set; }

    public string Message { get; private set; }
    public bool Showing { get; private set; }

    private Rect boxRect;
    private int buttonType;
    private Action onButton1;
    private Action onButton2;

    void Awake()
    {
        Instance = this;
    }

    public void Show(Vector2 position, Vector2 size, string text, int type)
    {
        Show(position, size, text, null, null, type);
    }

    public void Show(Vector2 position, Vector2 size, string text, Action onButton, int type)
    {
        Show(position, size, text, onButton, null, type);
    }

    public void Show(Vector2 position, Vector2 size, string text, Action onButton1, Action onButton2, int type)
    {
        // The rectangle is centred on the screen centre moved by position, e.g. a 1920 x 1080
        // screen, position (0, 0) and size (800, 400) gives x = 560, y = 340.
        boxRect = new Rect(Screen.width / 2 + position.x - size.x / 2, Screen.height / 2 + position.y - size.y / 2, size.x, size.y);
        Message = text;
        buttonType = type;
        this.onButton1 = onButton1;
        this.onButton2 = onButton2;
        Showing = true;
    }

    public void Close()
    {
        Showing = false;
    }

    void OnGUI()
    {
        if (!Showing)
        {
            return;
        }
        GUI.Box(boxRect, string.Empty);
        // The text is inset 20 pixels and leaves 100 pixels at the bottom for the buttons, which
        // are 60 pixels high and start 70 pixels above the bottom edge.
        GUI.Label(new Rect(boxRect.x + 20, boxRect.y + 20, boxRect.width - 40, boxRect.height - 100), Message);
        float buttonY = boxRect.y + boxRect.height - 70;
        // A type other than 1 or 2, such as 0, draws no button, so the box stays until something
        // calls Close.
        if (buttonType == 1)
        {
            if (GUI.Button(new Rect(boxRect.x + boxRect.width / 2 - 100, buttonY, 200, 60), "确定"))
            {
                OnButton(onButton1);
            }
        }
        else if (buttonType == 2)
        {
            // With two buttons, each 200-pixel button is centred on a quarter point of the box:
            // the first at a quarter, the second at three quarters.
            if (GUI.Button(new Rect(boxRect.x + boxRect.width / 4 - 100, buttonY, 200, 60), "确定"))
            {
                OnButton(onButton1);
            }
            if (GUI.Button(new Rect(boxRect.x + boxRect.width * 3 / 4 - 100, buttonY, 200, 60), "取消"))
            {
                OnButton(onButton2);
            }
        }
    }

    private void OnButton(Action action)
    {
        // Close runs before the callback, so a callback that calls Show again leaves the new box
        // showing.
        Close();
        if (action != null)
        {
            action();
        }
    }
}
