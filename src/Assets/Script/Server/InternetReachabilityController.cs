/*
 * Watches network reachability and offers a lost-connection error popup. Subscribing records the
 * current Application.internetReachability and starts a coroutine. Every 2 seconds, the coroutine
 * compares the stored value with the live one and notifies the handlers only when it differs.
 * Unsubscribing stops that coroutine and removes the handler. Only NotReachable counts as offline,
 * for both the IsShowNeeded check and the popup helpers.
 */
using System;
using System.Collections;
using Assets.Script.UI.Popups;
using Client.VContainer;
using NorroVel.Windows;
using UnityEngine;
using WindowsManager = NorroVel.Windows.WindowsManager;

namespace Assets.Script.Server
{
    public class InternetReachabilityController : MonoHelper
    {
        private Action<NetworkReachability> InternetStatusChanged;

        private NetworkReachability _currentNetworkReachabilityStatus;
        private Coroutine _checkInternetStatusCoroutine;

        private void OnInternetStatusChanged(NetworkReachability status)
        {
            InternetStatusChanged?.Invoke(status);
        }

        private IEnumerator CheckInternetStatus()
        {
            while (true)
            {
                // The wait comes before the first comparison, so a change is reported up to 2
                // seconds late.
                yield return new WaitForSeconds(2f);

                if (_currentNetworkReachabilityStatus != Application.internetReachability)
                {
                    _currentNetworkReachabilityStatus = Application.internetReachability;
                    OnInternetStatusChanged(_currentNetworkReachabilityStatus);
                }
            }
        }

        public void SubscribeToInternetStatusChange(Action<NetworkReachability> action)
        {
            // The baseline is captured here, so the first notification reports a real change
            // rather than the starting state.
            _currentNetworkReachabilityStatus = Application.internetReachability;
            InternetStatusChanged += action;
            _checkInternetStatusCoroutine = StartCoroutine(CheckInternetStatus());
        }

        public void UnsubscribeFromInternetStatusChange(Action<NetworkReachability> action)
        {
            if(_checkInternetStatusCoroutine != null)
                StopCoroutine(_checkInternetStatusCoroutine);
            if(InternetStatusChanged != null)
                InternetStatusChanged -= action;
        }

        /// <summary>
        /// Carrier-data and local-area reachability both count as connected.
        /// </summary>
        public bool IsShowNeeded => Application.internetReachability == NetworkReachability.NotReachable;

        public BaseWindow ShowPopup()
        {
            var popup = WindowsManager.Open<PopupMessage>();
            popup.InitPopup(PopupMessage.TypeMessage.Error, ConstantsMess.MessLostInternet, 
                ConstantsMess.MessLostInternetTitle);
            return popup;
        }
        
        /// <summary>
        /// Returns null when online, so callers can tell whether a popup was opened.
        /// </summary>
        public BaseWindow ShowPopupIfNeeded()
        {
            if (IsShowNeeded)
            {
                var popup = WindowsManager.Open<PopupMessage>();
                popup.InitPopup(PopupMessage.TypeMessage.Error, ConstantsMess.MessLostInternet, 
                    ConstantsMess.MessLostInternetTitle);
                return popup;
            }

            return null;
        }
    }
}
