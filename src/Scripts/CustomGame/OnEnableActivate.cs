/*
 * Each time the object is enabled, every group in m_data is deactivated at once and then
 * reactivated after that group's own delay.
 */
using UnityEngine;


public class OnEnableActivate : MonoBehaviour
{
    [System.Serializable]
    private class OnEnableActivateData
    {
        public GameObject[] m_objects;
        public float m_delay;
    }

    [SerializeField] private OnEnableActivateData[] m_data; 

    private void OnEnable()
    {
        for(int i = 0; i < m_data.Length; i++)
        {
            // A new local per iteration, so each delayed call activates its own group.
            OnEnableActivateData data = m_data[i];
            NGUITools.SetActive(data.m_objects, false);
            GameHelper.wait_to_call(this,() =>
                {
                    NGUITools.SetActive(data.m_objects, true);
                },data.m_delay);
        }
    }
    
}
