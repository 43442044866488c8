// Stand-in for PurrNet's NetworkAnimator: sets Animator parameters on the controlling side and
// syncs them to the others. In one process the Animator is shared, so the calls go straight to it.
using UnityEngine;

namespace PurrNet
{
    public class NetworkAnimator : NetworkIdentity
    {
        [SerializeField] private Animator _animator;

        private Animator animator
        {
            get
            {
                if (_animator == null)
                    _animator = GetComponent<Animator>();
                return _animator;
            }
        }

        public bool applyRootMotion
        {
            get => animator != null && animator.applyRootMotion;
            set
            {
                if (animator != null)
                    animator.applyRootMotion = value;
            }
        }

        public void SetBool(int hash, bool value) => animator?.SetBool(hash, value);

        public void SetFloat(int hash, float value) => animator?.SetFloat(hash, value);

        public void SetTrigger(int hash) => animator?.SetTrigger(hash);

        public void ResetTrigger(int hash) => animator?.ResetTrigger(hash);
    }
}
