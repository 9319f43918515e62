/*
 * Destroys any object that collides with the object holding this component.
 */
using UnityEngine;

public class RemoveRubble : MonoBehaviour
{
    public void OnCollisionEnter(Collision col)
    {
        Destroy(col.gameObject);
    }
}
