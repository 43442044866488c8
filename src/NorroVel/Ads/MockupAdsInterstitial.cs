using System;
using PurrNet;
using UnityEngine;
using UnityEngine.UI;

namespace NorroVel.Ads
{
    /// <summary>
    /// Mock interstitial screen. The close button invokes the callback, then removes the object.
    /// </summary>
    public class MockupAdsInterstitial : MonoBehaviour
    {
        [SerializeField] private Button _closeButton;
        
        private String _placement;
        private Action _closeCallback;
        private void Awake() {
            // Added in Awake and removed in OnDestroy, so the listener lives exactly as long as
            // the object.
            _closeButton.onClick.AddListener(OnClose);
        }

        private void OnDestroy() {
            _closeButton.onClick.RemoveListener(OnClose);
        }

        public void Initialize(string placement, Action closeCallback) {
            _placement = placement;
            _closeCallback = closeCallback;
        }


        private void OnClose() {
            _closeCallback?.Invoke();
            
            // Destroyed 0.1 seconds after the callback has already run.
            UnityProxy.Destroy(gameObject, 0.1f);
        }
    }
}
