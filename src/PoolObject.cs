/*
 * Lets a pooled object raise an event when it is reused and hand itself back to the pool manager.
 */
using UnityEngine;

public class PoolObject : MonoBehaviour
{
    public void Reactivated()
    {
        this.OnReactivated?.Invoke();
    }

    public void Finish()
    {
        PoolManager.Instance.ReturnObjectToQueue(this.gameObject);
    }

    public delegate void OnReactivatedDelegate();

    public event OnReactivatedDelegate OnReactivated;
}
