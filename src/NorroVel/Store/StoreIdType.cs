/*
 * Serializable byte-backed store identifiers with fixed codes 0 to 2.
 */
using System;

namespace NorroVel.Store
{
    [Serializable]
    public enum StoreIdType : byte
    {
        GooglePlay = 0,
        AppStore = 1,
        Huawei = 2
    }
}
