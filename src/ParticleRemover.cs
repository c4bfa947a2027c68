using UnityEngine;

/// <summary>Removes a one-shot effect object once none of its particle systems plays any more.</summary>
public class ParticleRemover : MonoBehaviour
{
    private ParticleSystem[] m_systems;

    void Start()
    {
        m_systems = GetComponentsInChildren<ParticleSystem>();
    }

    void Update()
    {
        if (m_systems == null || m_systems.Length == 0)
        {
            return;
        }
        for (int i = 0; i < m_systems.Length; ++i)
        {
            if (m_systems[i] != null && m_systems[i].isPlaying)
            {
                return;
            }
        }
        Destroy(gameObject);
    }
}
