using UnityEngine;

namespace NorroVel.Ads
{
    /// <summary>
    /// Banner placeholder with no behaviour of its own.
    /// </summary>
    public class MockupAdsBanner : MonoBehaviour
    {
    }
}
