/*
 * In debug builds only, shifts the object's local position by m_offset once on Awake.
 */
using UnityEngine;

public class DebugOffset : MonoBehaviour
{
    [SerializeField]
    private Vector3 m_offset = Vector3.zero;

    private void Awake()
    {
        if (Debug.isDebugBuild)
        {
            this.transform.localPosition += m_offset;
        }
    }
}
