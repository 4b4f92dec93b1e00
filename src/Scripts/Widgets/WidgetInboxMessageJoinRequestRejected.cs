/*
 * Join-request-rejected rows use the base inbox row unchanged.
 */
using UnityEngine;

public class WidgetInboxMessageJoinRequestRejected : WidgetInboxMessageBase { }
