/*
 * Revives every toy through the toy manager whenever a collider on the player layer enters this
 * object's trigger.
 */
using UnityEngine;

public class ReviveToys : MonoBehaviour
{
    public Collider TriggerArea;

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == ObjectLayer.kPlayer)
        {
            ToyManager.GetInstance().ReviveAllToys();
        }
    }
}
