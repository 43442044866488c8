using Client.Store;
using NorroVel.Store;
using UnityEngine;
using Xunit;

namespace Program.Tests.Client
{
    // Until the store is up, the game's purchase controller shows the last known price (else the product's default) and keeps ads and premium as last saved.
    [Collection("Engine")]
    public class StoreOfflineTests : ClientPrefsFolder
    {
        private const string Premium = "premiumsub";

        [Fact]
        public void Before_the_store_is_up_prices_and_owned_state_come_from_what_was_saved()
        {
            var store = new IapController(new MockupIapPlatform());
            Assert.False(store.IsInitialized);

            Assert.Equal("$4.99", store.GetPriceString(Premium));
            Assert.Equal(4.99f, store.GetPriceNum(Premium));
            Assert.Equal(string.Empty, store.GetPriceString("unknown"));
            Assert.False(store.IsNoAds);
            Assert.False(store.IsSubscribed);

            PlayerPrefs.SetString("last_price_premiumsub", "4,99 €");
            PlayerPrefs.SetInt("purchase_no_ads", 1);
            PlayerPrefs.SetInt("purchase_subscription", 1);

            Assert.Equal("4,99 €", store.GetPriceString(Premium));
            Assert.True(store.IsNoAds);
            Assert.True(store.IsSubscribed);
        }
    }
}
