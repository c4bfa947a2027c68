/*
 * Once a second, turns shadow casting on for every child renderer while this object's position
 * lies inside the main camera's view, and off otherwise. This runs only at high quality and only
 * if SetLocal was not called before Start, because Start checks both once.
 */
using UnityEngine;

public class CtiPlayerInCamera : MonoBehaviour 
{
    Renderer[] meshRenderers;
    int iCount;
    bool bLocal;

	public CtiPlayerInCamera()
	{
	
	}
	
	public void SetLocal()
	{
		bLocal = true;	
	}

	void Start () 
	{
		if(HighQuality()&&!bLocal)
		{
	        meshRenderers = GetComponentsInChildren<Renderer>();
		    if(meshRenderers!=null && meshRenderers.Length > 0)
		    {
                iCount = meshRenderers.Length;
                // A random first delay of up to one second spreads these checks across frames.
                InvokeRepeating("UpdateShadowCast", Random.Range(0.0f, 1.0f), 1.0f);
		    }
		}
	}
    private bool HighQuality()
    {
        return Singleton<GameSettings>.instance.Quality == EQuality.High;
    }
    private bool CheckInCamera()
    {
        if(Camera.main == null)
        {
            return false;
        }

        Vector3 tPos = Camera.main.WorldToViewportPoint(this.transform.position);

        // A positive z means in front of the camera, so a viewport point of (0.5, 0.5, 10) casts
        // shadows and (1.2, 0.5, 10) does not.
        return (tPos.z > 0 && tPos.x > 0 && tPos.x < 1 && tPos.y > 0 && tPos.y < 1);
    }

    void UpdateShadowCast()
    {
        if (CheckInCamera())
        {
            CastShadow(true);
        }
        else
        {
            CastShadow(false);
        }
    }

    void CastShadow(bool bOpen)
    {
        for (int i = 0; i < iCount; ++i)
        {
            meshRenderers[i].shadowCastingMode = bOpen ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }
}
