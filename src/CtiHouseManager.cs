/*
 * Spreads house level-of-detail updates across frames based on each house's horizontal distance
 * from the main camera. Houses register through AddBoundSphere into two lists that share an index.
 * Start picks squared-distance limits from the quality setting, then BeginCull repeatedly calls
 * CullHouse, which checks a fixed-size batch of houses round-robin and gives each wrapper a level.
 * UnInit stops the repeating call and clears both lists.
 */
using System.Collections.Generic;
using UnityEngine;
using Chiji.Util;

public class CtiHouseManager : MonoSingleton<CtiHouseManager>
{
    public enum E_LOD
    {
        E_LOD1,
        E_LOD2,
        E_LOD_COUNT
    }
    public class HouseBoundingSphere
    {
        public Vector3 mPos = new Vector3();
        public float mfRadius = 1.0f;
        public HouseBoundingSphere(Vector3 v, float fRadius)
        {
            mPos = v;
            mfRadius = fRadius;
        }
    }
    private Transform mCamera = null;
    /// <summary>
    /// Caches the main camera's transform on first success and returns null until a main camera
    /// exists.
    /// </summary>
    private Transform GetCamera()
    {
        if (null != mCamera)
        {
            return mCamera;
        }
        if (null != Camera.main)
            mCamera = Camera.main.transform;
        return mCamera;
    }

    private List<HouseBoundingSphere> mHouseBounds = new List<HouseBoundingSphere>();
    private List<CtiHouseWrapper> mHouseWrappers = new List<CtiHouseWrapper>();
    /// <summary>
    /// Squared XZ distances for the near and far limits. The defaults (200 and 600 units) stay in
    /// force for any quality other than the three handled below.
    /// </summary>
    private float[] mfDistance = new float[2] { 40000.0f, 200.0f * 200.0f * 9.0f };
    /// <summary>
    /// Applied to the squared distance, so it shifts each limit by 10 squared units, not 10 units.
    /// </summary>
    public float mfTorlence = 10.0f;
    private int miHousesCount = 0;
    private int miHouseIndex = 0;
    private const int miIteratorNum = 13;
    protected override void Init()
    {
        GetCamera();
        mHouseBounds.Clear();
        mHouseWrappers.Clear();
        base.Init();
    }
    public void AddBoundSphere(CtiHouseWrapper houseWrapper, HouseBoundingSphere houseBound)
    {
        mHouseWrappers.Add(houseWrapper);
        mHouseBounds.Add(houseBound);
    }

    void Start()
    {
        QualitySetting();
        BeginCull();
    }
    private void QualitySetting()
    {
        EQuality e = Singleton<GameSettings>.instance.Quality;
        if (e == EQuality.Heigh)
        {
            mfDistance[0] = 200.0f * 200.0f;
            mfDistance[1] = 500.0f * 500.0f;
        }
        else if (e == EQuality.Middle)
        {
            mfDistance[0] = 150.0f * 150.0f;
            mfDistance[1] = 450.0f * 450.0f;
        }
        else if (e == EQuality.Low)
        {
            mfDistance[0] = 150.0f * 150.0f;
            mfDistance[1] = 360.0f * 360.0f;
        }
    }
    public void BeginCull()
    {
        // The count is captured here, so houses registered after this call are not visited until
        // BeginCull runs again.
        miHousesCount = mHouseBounds.Count;
        InvokeRepeating("CullHouse", 0.10f, 0.03f);
    }
    public void EndCull()
    {
        CancelInvoke();
    }
    private void CullHouse()
    {
        if (null == GetCamera())
        {
            return;
        }
        // Visits 13 consecutive indices per call, wrapping at the end, so with fewer than 13
        // houses some are visited more than once in the same call.
        for (int i = 0; i < miIteratorNum; ++i)
        {
            int nIndex = (miHouseIndex + i) % miHousesCount;
            HandleCullHouse(nIndex);
        }
        // Example: with 30 houses, the start index goes 0, 13, 26, then 9.
        miHouseIndex = (miHouseIndex + miIteratorNum) % miHousesCount;
    }

    private void HandleCullHouse(int idx)
    {
        if (null == mCamera)
        {
            return;
        }
        HouseBoundingSphere circle = mHouseBounds[idx];
        float x = circle.mPos.x - mCamera.position.x;
        float z = circle.mPos.z - mCamera.position.z;
        float f = x * x + z * z;
        // With High quality the near limit is 40000. Then f below 39990 gives LOD1, f between
        // 40010 and 249990 gives LOD2, and any other value gives E_LOD_COUNT, which the wrapper
        // treats as hidden.
        if (f < mfDistance[0] - mfTorlence)
        {
            mHouseWrappers[idx].SetLod(E_LOD.E_LOD1);
        }
        else if (f > mfDistance[0] + mfTorlence && f < mfDistance[1] - mfTorlence)
        {
            mHouseWrappers[idx].SetLod(E_LOD.E_LOD2);
        }
        else
        {
            mHouseWrappers[idx].SetLod( E_LOD.E_LOD_COUNT );
        }
    }
    protected override void UnInit()
    {
        EndCull();
        mHouseBounds.Clear();
        mHouseWrappers.Clear();
        base.UnInit();
    }
}
