/*
 * Registers the premium subscription as the only store product, with one id for all three stores
 * and tied to the no-ads function, and reacts to its purchase. On success it reads the
 * subscription's expiration from the platform and, if that lies in the future, sends it as Unix
 * seconds to the hero identity; the null-conditional chain skips this when there is no game,
 * player or hero.
 */
using Assets.Script.DataManagers;
using NorroVel.Store;
using NorroVel.Tools;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Client.Store
{
    public class IapController : ABaseIapController
    {
        /// <summary>
        /// Static, so every instance hands the same list to the base constructor.
        /// </summary>
        private static readonly List<StoreProductBuilder> _products = new()
        {
            new StoreProductBuilder(GameConstants.Products.SubscriptionKey, StoreProductType.Subscription,
                new Dictionary<StoreIdType, string>
                {
                    { StoreIdType.AppStore, "com.example.app.premiumsub" },
                    { StoreIdType.GooglePlay, "com.example.app.premiumsub" },
                    { StoreIdType.Huawei, "com.example.app.premiumsub" }
                }, 4.99f, storeProductFuncType: ProductFunctionType.NoAds)
        };

        public IapController(IIapPlatform platform) : base(platform, _products)
        {
        }

        protected override void OnSuccessPurchaseCustomProduct(StoreProduct product)
        {
            if (product?.ProductDefinition?.id == GameConstants.Products.SubscriptionKey)
            {
                var expirationDate = StoreManager.Platform.GetExpirationDate(GameConstants.Products.SubscriptionKey);
                // An expiration that is not after the current UTC time sends nothing.
                if (expirationDate > DateTime.UtcNow)
                    Game.GameManager.I?.PlayerStatus?.HeroIdentity?.RequestPremiumSubscriptionSync(new DateTimeOffset(expirationDate).ToUnixTimeSeconds());
            }

            CoroutineManager.StartCoroutineStatic(OnSuccessPurchaseCustomProductAwait(product));
        }

        private IEnumerator OnSuccessPurchaseCustomProductAwait(StoreProduct product)
        {
            yield return null;
        }
    }
}
