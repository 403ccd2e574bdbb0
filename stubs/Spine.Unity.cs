// Stand-in for the Spine runtime for Unity (namespace Spine.Unity): the SkeletonAnimation component
// and the [SpineAnimation] field attribute. It keeps the animation name, loop and speed; it
// draws and animates nothing.
using System;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        public bool loop;
        public float timeScale = 1f;

        private string _animationName;

        public string AnimationName
        {
            get { return _animationName; }
            set { _animationName = value; }
        }
    }

    // Marks a string field as naming an animation of the skeleton; only for the editor.
    [AttributeUsage(AttributeTargets.Field)]
    public class SpineAnimationAttribute : Attribute
    {
        public SpineAnimationAttribute(string startsWith = "", string dataField = "", bool includeNone = true)
        {
        }
    }
}
