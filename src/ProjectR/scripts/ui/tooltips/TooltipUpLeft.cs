/*
 * Empty TooltipBase subtype that TooltipManager instantiates for UpLeft anchors.
 */
using UnityEngine;

public class TooltipUpLeft : TooltipBase { }
