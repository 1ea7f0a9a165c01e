/*
 * Declares an empty MonoBehaviour with only a public parameterless constructor.
 */
using UnityEngine;

public class GetIdentertyControl : MonoBehaviour {

    public GetIdentertyControl() { }
}
