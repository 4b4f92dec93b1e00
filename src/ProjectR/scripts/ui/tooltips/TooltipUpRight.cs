/*
 * Empty TooltipBase subtype that TooltipManager instantiates for UpRight anchors.
 */
using UnityEngine;

public class TooltipUpRight : TooltipBase { }
