/*
 * Forwards 2D trigger enter, exit and stay callbacks to inspector-assigned UnityEvents, ignoring
 * which collider caused them. Stay fires on each physics step while the overlap lasts.
 */
using UnityEngine;
using UnityEngine.Events;

namespace NorroVel.Tools
{
    public class TriggerCollider2D : MonoBehaviour
    {
        public UnityEvent _onTriggerEnter;
        public UnityEvent _onTriggerExit;
        public UnityEvent _onTriggerStay;

        private void OnTriggerEnter2D(Collider2D other)
        {
            _onTriggerEnter?.Invoke();
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            _onTriggerExit?.Invoke();
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            _onTriggerStay?.Invoke();
        }
    }
}
