/*
 * Empty TooltipBase subtype that TooltipManager instantiates for DownRight anchors.
 */
using UnityEngine;

public class TooltipDownRight : TooltipBase { }
