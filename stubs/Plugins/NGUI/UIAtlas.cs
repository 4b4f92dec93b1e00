// Stand-in for NGUI's UIAtlas: the texture atlas that UISprites name their sprites in; it holds no sprites here, since nothing is drawn.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}
