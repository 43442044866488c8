/*
 * Maps a store ID type to its store name string; every value except the one handled throws
 * ArgumentOutOfRangeException.
 */
using System;

namespace NorroVel.Store
{
    public static class StoreProductIdExtensions
    {
        public static string ToStoreName(this StoreIdType idsType)
        {
            if (idsType == StoreIdType.Huawei)
            {
                return "HuaweiStore";
            }

            throw new ArgumentOutOfRangeException();
        }
    }
}
