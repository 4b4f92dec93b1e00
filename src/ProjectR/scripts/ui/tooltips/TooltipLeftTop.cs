/*
 * Empty TooltipBase subtype that TooltipManager instantiates for LeftTop anchors.
 */
using UnityEngine;

public class TooltipLeftTop : TooltipBase { }
