using System.Collections;
using UnityEngine;

/// <summary>
/// Helpers shared by the scripts.
/// </summary>
public static class Utilities
{
    public delegate void TaskCompletedCallBack();

    /// <summary>
    /// A coroutine that waits the given seconds, then calls back.
    /// </summary>
    public static IEnumerator SetTimeout(float seconds, TaskCompletedCallBack callback)
    {
        yield return new WaitForSeconds(seconds);
        callback();
    }
}
