/*
 * MonoBehaviour that LegalManager creates for IDFA requests; its checks report that no request is
 * needed because IDFARequested is always true.
 */
using System;
using UnityEngine;

namespace NorroVel.Legal
{
    public class IdfaHelper : MonoBehaviour
    {
        public static event Action OnIdfaRequested;

        /// <summary>
        /// Short-circuits to false while IDFARequested is true.
        /// </summary>
        public static bool IDFANeed => !IDFARequested && IDFANeedRequest();
        
        public bool ATTSuccess => true;

        static bool IDFARequested => true;
        
        static bool IDFANeedRequest()
        { 
            return false;
        }

        public void RequestIDFA()
        {
        }
    }
}
