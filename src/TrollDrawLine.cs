/*
 * Draws a closed circle of 60 local-space points on the object's XZ plane through a LineRenderer,
 * which Awake finds or adds. Update redraws only when radius differs from the last drawn value,
 * which starts at -1 so the first frame draws.
 */
using System;
using UnityEngine;

/// <summary>
/// 在自身局部XZ平面上画半径为radius的圆(轨道线)
/// </summary>
public class TrollDrawLine : MonoBehaviour
{
    public float radius;

    private const int PointCount = 60;
    private float drawnRadius = -1f;
    private LineRenderer lineRenderer;

    void Awake()
    {
        lineRenderer = GetComponent<LineRenderer>();
        if (lineRenderer == null)
        {
            lineRenderer = gameObject.AddComponent<LineRenderer>();
        }
    }

    void Update()
    {
        if (radius != drawnRadius)
        {
            DrawCircle();
        }
    }

    private void DrawCircle()
    {
        drawnRadius = radius;
        lineRenderer.useWorldSpace = false;
        lineRenderer.positionCount = PointCount;
        //最后一个点与第一个点重合，使圆闭合
        for (int i = 0; i < PointCount; i++)
        {
            // Dividing by 59 rather than 60 gives steps of 2π/59, so i = 59 lands on 2π.
            float angle = 2f * MathF.PI * i / (PointCount - 1);
            lineRenderer.SetPosition(i, new Vector3(radius * MathF.Cos(angle), 0f, radius * MathF.Sin(angle)));
        }
    }
}
