using UnityEngine;


/// <summary>
/// ENGLISH is 0 and later languages count up; insert new ones only at the end.
/// </summary>
public enum LANGUAGE
{
    ENGLISH, 	// 0
    KOREAN,
    JAPANES,
    CHINES_SIMPLIFED, 	// 中国 简化
    CHINES_TRADITINAL, 	// 中国 繁体
    RUSIAN,
    GERMAN,
    SPANISH,
    FRENCH,
    ITANLIAN,
    PORTUGUESE, 	// 포루투칼
    THAI, 		// 태국
    VIETNAMESE, 	// 베트남
    INDONESIA,
    MALAYSIA,
    SWEDISH,
    DANISH,
    NORWEGIAN,
}
