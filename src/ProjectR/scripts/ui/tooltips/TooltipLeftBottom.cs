/*
 * Empty TooltipBase subtype that TooltipManager instantiates for LeftBottom anchors.
 */
using UnityEngine;

public class TooltipLeftBottom : TooltipBase { }
