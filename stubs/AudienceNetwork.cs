// Stand-in for the Facebook Audience Network plugin (namespace AudienceNetwork): the AdChoices
// view component, which shows nothing.
using UnityEngine;

namespace AudienceNetwork
{
    public class AdChoices : MonoBehaviour
    {
    }
}
