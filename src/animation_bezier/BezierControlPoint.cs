using UnityEngine;

public class BezierControlPoint : MonoBehaviour
{
   /// An animation of the target's position to be used as a Bezier control point.
   /// See AnimationBezier for documentation.
   [SerializeField] [HideInInspector] BezierPath m_bezier_path;
   /// <summary>
   /// Serialized but hidden in the inspector, so it is assigned only through this property.
   /// </summary>
   public BezierPath BezierPath{ get{ return m_bezier_path; } set{ m_bezier_path = value; } }
}
