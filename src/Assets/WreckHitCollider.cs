/*
 * Destroys its GameObject once Timer, counted down each frame, drops below zero.
 */
using UnityEngine;

public class WreckHitCollider : MonoBehaviour
{
    public float Timer = 2f;

    private void Update()
    {
        Timer -= Time.deltaTime;

        if (Timer < 0)
        {
            Destroy(gameObject);
        }
    }
}
