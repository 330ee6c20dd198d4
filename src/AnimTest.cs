/*
 * Plays the walk_test clip on the attached legacy Animation component when the object starts.
 */
using UnityEngine;

public class AnimTest : MonoBehaviour {

    void Start ()
    {
        GetComponent<Animation>().Play("walk_test");
    }
    void Update ()
    {
    }
}
