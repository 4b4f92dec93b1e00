/*
 * Empty TooltipBase subtype that TooltipManager instantiates for DownLeft anchors.
 */
using UnityEngine;

public class TooltipDownLeft : TooltipBase { }
