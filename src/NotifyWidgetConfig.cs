/*
 * Holds inspector-set options for a notify widget and contains no logic of its own.
 */
using UnityEngine;

public class NotifyWidgetConfig : MonoBehaviour
{
    public bool usePrioritySort = false;
    public bool interrupt = false;
    public int capacity = 1;
    public float notifyInterval = 1f;
    public bool useConstTime = true;
    public float visibleTime = 1f;
}
