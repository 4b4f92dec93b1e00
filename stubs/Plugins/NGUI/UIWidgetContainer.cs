// Stand-in for NGUI's UIWidgetContainer: the common base of NGUI's interactive and layout components (buttons, toggles, grids, tables, progress bars).
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}
