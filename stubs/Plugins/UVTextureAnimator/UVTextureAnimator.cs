// Stand-in for the effect pack's UVTextureAnimator (a sprite-sheet animation on a material): PlayEx restarts
// the sheet from its first frame; the frame shown is kept, nothing is drawn.
using UnityEngine;

public class UVTextureAnimator : MonoBehaviour
{
    public int Rows = 4;
    public int Columns = 4;
    public float Fps = 20;

    /// <summary>Frame shown now.</summary>
    public int CurrentFrame;

    private float m_time;
    private bool m_playing;

    public void PlayEx()
    {
        m_time = 0f;
        CurrentFrame = 0;
        m_playing = true;
    }

    void Update()
    {
        if (!m_playing)
            return;
        m_time += Time.deltaTime;
        int frame = Mathf.FloorToInt(m_time * Fps);
        if (frame >= Rows * Columns)
        {
            m_playing = false;
            frame = Rows * Columns - 1;
        }
        CurrentFrame = frame;
    }
}
