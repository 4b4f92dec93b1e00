/*
 * Empty TooltipBase subtype that TooltipManager instantiates for RightTop anchors.
 */
using UnityEngine;

public class TooltipRightTop : TooltipBase { }
