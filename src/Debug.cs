/*
 * Replaces UnityEngine.Debug with a Log that puts the local timestamp first.
 */
using System;
using UnityEngine;

public class Debug
{
    public static void Log(System.Object obj)
    {
        UnityEngine.Debug.Log("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] " + obj);
    }
}
