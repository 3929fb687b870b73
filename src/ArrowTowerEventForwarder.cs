/*
 * Forwards a FireProjectile call made on this object to the scripts on target through Unity's
 * SendMessage.
 */
using Assets.Src;
using Assets.Src.Towers;
using UnityEngine;

public class ArrowTowerEventForwarder : MonoBehaviour
{
    public GameObject target;

    private void FireProjectile()
    {
        target.SendMessage(nameof(Arrow.FireProjectile));
    }
}
