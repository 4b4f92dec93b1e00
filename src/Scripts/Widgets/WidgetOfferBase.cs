/*
 * Base for offer widgets, with no-op confirm and pooling hooks.
 */
using UnityEngine;

public class WidgetOfferBase : MonoBehaviour
{
	public virtual void on_confirm() { }
	public virtual void pool_resources() { }
}
