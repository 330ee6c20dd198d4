using UnityEngine;

/// <summary>
/// Component whose Start and OnClick handlers have empty bodies.
/// </summary>
public class PlayerButton : MonoBehaviour {
    void Start ()
    {

    }

    private void OnClick ()
    {
    }
}
