/*
 * Holds longitude and latitude floats set in the inspector.
 */
using UnityEngine;

public class TargetData : MonoBehaviour
{
    [Header("经度")]
    public float longitude;
    [Header("纬度")]
    public float latitude;


    void Start()
    {

    }
}
