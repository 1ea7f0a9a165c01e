using UnityEngine;
using UnityEngine.UI;

public class CloudScroll : MonoBehaviour
{

    /// <summary>
    /// -150/75 = -2 units per second along local right.
    /// </summary>
    private float mSpeed = -150f / 75;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        transform.Translate(Vector3.right * Time.deltaTime * mSpeed);
        // Past x = -11 the cloud jumps to 11, looping over a 22-unit span.
        if(transform.position.x <= -11)
        {
            transform.position = new Vector3(11, transform.position.y, transform.position.z);
        }
	}
}
