/*
 * Holds the Google Play Games achievement ID strings as named constants; being const, each value
 * is copied into calling code when that code is compiled.
 */
using GooglePlayGames.BasicApi;
using UnityEngine;

public static class GPGSIds
{
    public const string achievement_4 = "YOUR_ACHIEVEMENT_4_ID";
    public const string achievement_5 = "YOUR_ACHIEVEMENT_5_ID";
    public const string achievement_6 = "YOUR_ACHIEVEMENT_6_ID";
    public const string achievement_7 = "YOUR_ACHIEVEMENT_7_ID";
    public const string achievement_2 = "YOUR_ACHIEVEMENT_2_ID";
    public const string achievement_3 = "YOUR_ACHIEVEMENT_3_ID";
    public const string achievement = "YOUR_ACHIEVEMENT_ID";
}
