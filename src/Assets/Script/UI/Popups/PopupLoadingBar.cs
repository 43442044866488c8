/*
 * Loading popup whose three animated dots and percentage text are shown or hidden together, with
 * the text showing an integer percent.
 */
using TMPro;
using UnityEngine;
using NorroVel.Windows;


namespace Assets.Script.UI.Popups
{
    class PopupLoadingBar : BaseWindow
    {
        private const string _progressFormat = "{0}%";
        
        [SerializeField] private GameObject _firstAnimatedPoint;
        [SerializeField] private GameObject _secondAnimatedPoint;
        [SerializeField] private GameObject _thirdAnimatedPoint;
        [SerializeField] private TextMeshProUGUI _progressBar;

        public void SetProgressVisible(bool value)
        {
            // Each reference is optional, and unassigned ones are skipped.
            if(_firstAnimatedPoint)
            {
                _firstAnimatedPoint.SetActive(value);
            }
            
            if(_secondAnimatedPoint)
            {
                _secondAnimatedPoint.SetActive(value);
            }
            
            if(_thirdAnimatedPoint)
            {
                _thirdAnimatedPoint.SetActive(value);
            }
            
            if(_progressBar)
            {
                _progressBar.gameObject.SetActive(value);
            }
        }
        
        public void SetProgress(int value)
        {
            if(_progressBar)
            {
                // The value is printed as given, without clamping, so 42 becomes 42%.
                _progressBar.text = string.Format(_progressFormat, value);
            }
        }
    }
}
