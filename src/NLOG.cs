using UnityEngine;

public static class NLOG
{
    public static void Nlog(string cla, string method, string str = "")
    {
    }
}
