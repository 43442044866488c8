/*
 * Wires a keypad of ten digit buttons and one extra button to callbacks supplied later. Awake
 * attaches fixed listeners that read the current delegates at click time. Initialize can therefore
 * swap the callbacks without touching the buttons, and clicks before Initialize do nothing.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.UIControll
{
	public class UiKeyBoard : MonoBehaviour
	{
		[SerializeField] private Button _b0;
		[SerializeField] private Button _b1;
		[SerializeField] private Button _b2;
		[SerializeField] private Button _b3;
		[SerializeField] private Button _b4;
		[SerializeField] private Button _b5;
		[SerializeField] private Button _b6;
		[SerializeField] private Button _b7;
		[SerializeField] private Button _b8;
		[SerializeField] private Button _b9;
		[SerializeField] private Button _bAll;
		[SerializeField] private TMP_Text _textBtnAll;

		private Action<int> _action;
		private Action _actionAll;

		private void Awake()
		{
			// Each lambda passes its own button's digit, so _b7 reports 7.
			_b0.onClick.AddListener(() => { _action?.Invoke(0); });
			_b1.onClick.AddListener(() => { _action?.Invoke(1); });
			_b2.onClick.AddListener(() => { _action?.Invoke(2); });
			_b3.onClick.AddListener(() => { _action?.Invoke(3); });
			_b4.onClick.AddListener(() => { _action?.Invoke(4); });
			_b5.onClick.AddListener(() => { _action?.Invoke(5); });
			_b6.onClick.AddListener(() => { _action?.Invoke(6); });
			_b7.onClick.AddListener(() => { _action?.Invoke(7); });
			_b8.onClick.AddListener(() => { _action?.Invoke(8); });
			_b9.onClick.AddListener(() => { _action?.Invoke(9); });
			_bAll.onClick.AddListener(() => { _actionAll?.Invoke(); });
		}

		public void Initialize(Action<int> action, Action actionAll, bool isClear)
		{
			_action = action;
			_actionAll = actionAll;
			// Only true changes the label; false leaves whatever text the button already has,
			// including CLR from an earlier call.
			if (isClear)
			{
				_textBtnAll.text = "CLR";
			}
		}

		private void OnDestroy()
		{
			// Removes every listener on each button, not only the ones added in Awake.
			_b0.onClick.RemoveAllListeners();
			_b1.onClick.RemoveAllListeners();
			_b2.onClick.RemoveAllListeners();
			_b3.onClick.RemoveAllListeners();
			_b4.onClick.RemoveAllListeners();
			_b5.onClick.RemoveAllListeners();
			_b6.onClick.RemoveAllListeners();
			_b7.onClick.RemoveAllListeners();
			_b8.onClick.RemoveAllListeners();
			_b9.onClick.RemoveAllListeners();
			_bAll.onClick.RemoveAllListeners();
		}
	}
}
