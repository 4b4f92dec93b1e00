/*
 * Empty TooltipBase subtype that TooltipManager instantiates for RightBottom anchors.
 */
using UnityEngine;

public class TooltipRightBottom : TooltipBase { }
