/*
 * Asset type, created from the Unity Create menu, that holds the specification, vendor list and
 * policy version numbers, a last-updated value and the array of purposes.
 */
using Bratalix.Tcf.Models.Components.VendorList;
using UnityEngine;

namespace NorroVel.Tcf.Models
{
    [CreateAssetMenu(fileName = "TcfConfig", menuName = "3rdNorroVel/Modules/TcfConfig", order = 0)]
    public class TcfScriptable : ScriptableObject
    {
        public int GvlSpecificationVersion;
        public int VendorListVersion;
        public int TcfPolicyVersion;
        public long LastUpdated;
        public Purpose[] Purposes;
    }
}
