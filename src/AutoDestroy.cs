using UnityEngine;

/// <summary>
/// Hands its game object to ObjectPool.Destroy once the smoothed elapsed time exceeds LastTime,
/// counting from the last SetTime call.
/// </summary>
public class AutoDestroy : MonoBehaviour {
    public float LastTime = 0;               //自动销毁时间

    private float timer;
    private bool destroyed;

    public void SetTime(float time)
    {
        LastTime = time;
        destroyed = false;
        timer = 0f;
    }
    void Update()
    {
        timer += Time.smoothDeltaTime;
        // The flag allows only one destroy call per SetTime.
        if (timer > LastTime && !destroyed)
        {
            destroyed = true;
            ObjectPool.Destroy(gameObject);
        }
    }
}
