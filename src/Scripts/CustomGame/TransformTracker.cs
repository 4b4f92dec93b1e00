/*
 * Each frame, keeps this object over Target on screen, and deactivates itself once Target is gone.
 */
using UnityEngine;

public class TransformTracker : MonoBehaviour
{
    public Transform Transform { get; private set; }
    public Transform Target { get; set; }

    void Update()
    {
        if (Target == null)
        {
            NGUITools.SetActive(this.gameObject, false);
            return;
        }
        Vector3 pos = Main.Camera.WorldToScreenPoint(Target.position);
        // Maps the main camera's screen point back through the NGUI camera. The Vector2 cast sets
        // z to 0.
        Transform.position = (Vector2)UICamera.mainCamera.ScreenToWorldPoint(pos);
    }

    void Awake()
    {
        Transform = this.transform;
    }
}
