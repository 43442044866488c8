/*
 * Drives the rewarded-ad prefab: Awake wires the close and reward buttons, OnDestroy unwires them,
 * and Initialize stores the callbacks the platform supplies. Pressing reward updates the status
 * text and runs the reward callback. Pressing close runs the close callback and then destroys the
 * prefab.
 */
using System;
using PurrNet;
using UnityEngine;
using UnityEngine.UI;

namespace NorroVel.Ads
{
    public class MockupAdsReward : MonoBehaviour
    {
        [SerializeField] private Button _closeButton;
        [SerializeField] private Button _rewardButton;
        [SerializeField] private Text _statusText;
        
        private string _placement;
        private Action _rewardCallback;
        private Action _closeCallback;
        
        private void Awake()
        {
            _closeButton.onClick.AddListener(OnClose);
            _rewardButton.onClick.AddListener(OnRewarded);
        }

        private void OnDestroy()
        {
            _closeButton.onClick.RemoveListener(OnClose);
            _rewardButton.onClick.RemoveListener(OnRewarded);
        }
        
        /// <summary>
        /// Must be called right after instantiation; until then both callbacks are null and the
        /// buttons invoke nothing.
        /// </summary>
        public void Initialize(string placement, Action closeCallback, Action rewardCallback)
        {
            _placement = placement;
            _rewardCallback = rewardCallback;
            _closeCallback = closeCallback;
        }

        private void OnRewarded()
        {
            _statusText.text = "Reward granted.";
            // Disabling the button limits the reward callback to one run per instance.
            _rewardButton.interactable = false;
            _rewardCallback?.Invoke();
        }
        
        private void OnClose()
        {
            _closeCallback?.Invoke();
            // The close callback runs before destruction, which is delayed by 0.1 seconds.
            UnityProxy.Destroy(gameObject, 0.1f);
        }
    }
}
