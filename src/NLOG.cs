/*
 * Gives callers a static Nlog entry taking class, method and optional text.
 */
using UnityEngine;

public static class NLOG
{
    public static void Nlog(string className, string method, string str = "")
    {
    }
}
