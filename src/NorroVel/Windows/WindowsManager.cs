/*
 * Keeps one stack of open windows per layer, creates and caches window instances from a config,
 * and builds their show and hide animations as DOTween sequences. The open methods give a window a
 * sorting order above its layer's current top and push it. The close, close-all and replace
 * methods pop or remove windows, dispose them and can reveal the window beneath. Popup and Hint
 * windows get a dimming shadow canvas kept one sorting order under the top window. Closing also
 * updates the ad banner from the topmost window. The last show and hide sequence of each layer is
 * kept so a close-all can complete them first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using NorroVel.Ads;
using NorroVel.Tools;
using NorroVel.Tools.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace NorroVel.Windows
{
	/// <summary>
	/// Windows are parented under the canvas of their layer's config, so a layer must appear in
	/// _windowLayerConfigs before any window of that layer is created.
	/// </summary>
	public class WindowsManager : MonoBehaviour
	{
		/// <summary>
		/// Source of window prefabs, looked up by type name; when null, GetWindow, Close&lt;T&gt;
		/// and CloseFast&lt;T&gt; find nothing.
		/// </summary>
		[SerializeField] private WindowsConfig _windowsConfig;
		/// <summary>
		/// Applied to every layer canvas in Awake; ScreenSpaceCamera also binds each canvas to a
		/// camera.
		/// </summary>
		[SerializeField] private RenderMode _renderMode;
		[SerializeField] private WindowLayerConfig[] _windowLayerConfigs;
		
		[Header("Pop-ups shadow:")]
		[SerializeField] private Canvas _shadowCanvas;
		[SerializeField] private Graphic _shadow;
		[SerializeField] private GraphicRaycaster _shadowRaycaster;
		/// <summary>
		/// Target alpha of the popup and hint shadow when shown; fast opens and closes replace the
		/// fade duration below with zero.
		/// </summary>
		[SerializeField] private float _shadowAlphaValue = 1;
		[SerializeField] private float _shadowAnimationDuration = 0.5f;
		
		[Header("Hints shadow:")]
		[SerializeField] private Canvas _hintShadowCanvas;
		[SerializeField] private Graphic _hintShadow;
		[SerializeField] private GraphicRaycaster _hintShadowRaycaster;
		
		/// <summary>
		/// Filled in Awake; indexing it with a layer that had no config throws
		/// KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<WindowLayersEnum, WindowLayerConfig> _windowLayerConfigsDict = new();
		/// <summary>
		/// Keyed by the type name of T in GetWindow, so one instance per window type is reused
		/// until DisposeWindow removes it.
		/// </summary>
		private readonly Dictionary<string, BaseWindow> _cacheWindows = new();
		/// <summary>
		/// Fullscreen and Popup stacks exist from the start, which is why the close-all methods for
		/// them index directly; other layers get a stack the first time a window opens there.
		/// </summary>
		private readonly Dictionary<WindowLayersEnum, Stack<BaseWindow>> _windows = new()
		{
			{WindowLayersEnum.Fullscreen, new Stack<BaseWindow>()},
			{WindowLayersEnum.Popup, new Stack<BaseWindow>()},
		};
		/// <summary>
		/// Only the latest sequence per layer is kept; each open or close overwrites it, and the
		/// close-all methods complete it, with callbacks, before tearing the layer down.
		/// </summary>
		private Dictionary<WindowLayersEnum, Sequence> _windowShowTweens = new();
		private Dictionary<WindowLayersEnum, Sequence> _windowHideTweens = new();
		
		/// <summary>
		/// Checked by Open (unless overridden), OpenCustom and OpenFast; the close methods and
		/// Replace ignore it.
		/// </summary>
		private bool _isGameplayWindowOpeningBlocked;

		public GraphicRaycaster GetCanvasGraphicRaycaster(WindowLayersEnum windowLayer)
		{
			// Throws KeyNotFoundException for a layer with no config.
			return _windowLayerConfigsDict[windowLayer].Canvas.GetComponent<GraphicRaycaster>();
		}

		public Canvas GetCanvas(WindowLayersEnum windowLayer)
		{
			return _windowLayerConfigsDict[windowLayer].Canvas;
		}

		public void SetTopCurrentWindow(WindowLayersEnum windowLayer, BaseWindow baseWindow)
		{
			// Only the transform's sibling order changes, so the window draws after its siblings
			// under the same parent; the stack and SortingOrder stay as they are.
			baseWindow.transform.SetAsLastSibling();
		}

		/// <summary>
		/// The callback runs after the instance is fetched or created but before any show tween is
		/// built, so it can set data the show uses. The window is returned even if opening was
		/// blocked.
		/// </summary>
		public T OpenCustom<T> (bool hideLastWindow = false, Action<T> callbackBeforeShow = null) where T : BaseWindow
		{
			T window = GetWindow<T>();
			callbackBeforeShow?.Invoke(window);
			OpenCustom(window, hideLastWindow);
			
			return window;
		}
		
		/// <summary>
		/// Works like Open, except the current top stays visible unless hideLastWindow is set, and
		/// the blocking flag cannot be overridden.
		/// </summary>
		public Sequence OpenCustom(BaseWindow window, bool hideLastWindow = false)
		{
			if (_isGameplayWindowOpeningBlocked)
			{
				return DOTween.Sequence();
			}

			if (!_windows.ContainsKey(window.WindowLayersEnum))
			{
				_windows.Add(window.WindowLayersEnum, new Stack<BaseWindow>());
			}
			
			Stack<BaseWindow> windows = _windows[window.WindowLayersEnum];
			Sequence windowShowSequence = DOTween.Sequence();

			// Opening the window that is already on top does nothing and returns an empty
			// sequence.
			if (windows.Count > 0 && window == windows.Peek())
			{
				return windowShowSequence;
			}

			windowShowSequence.AppendCallback(() => {
				DisableInterations();
			});

			if (windows.Count > 0 & hideLastWindow)
			{
				// Hide is appended, so the Joins below start with it: the new window and the
				// shadow animate in while the old top animates out. Without a hide they join at
				// the start.
				windowShowSequence.Append(Hide(windows.Peek()));
			}

			if (UsesShadow(window.WindowLayersEnum))
			{
				// Shadowed layers skip one order for the shadow. With a Popup MinSortingOrder of
				// 100 and an empty stack, the window gets 102 and the shadow 101. The next popup
				// gets 104, and the shadow moves to 103.
				window.SortingOrder = GetCurrentSortingOrder(window.WindowLayersEnum) + 2;
				windowShowSequence.Join(ActivateShadow(window.WindowLayersEnum, true, false, window.SortingOrder));
			}
			else
			{
				// Non-shadowed layers step by one: Fullscreen with MinSortingOrder 0 gives 1, then
				// 2.
				window.SortingOrder = GetCurrentSortingOrder(window.WindowLayersEnum) + 1;
			}

			// Pushed while the sequence is built, not when it plays, so IsOpened and TopWindow see
			// the window at once.
			windows.Push(window);

			windowShowSequence.Join(Show(window));
			windowShowSequence.AppendCallback(EnableInterations);
			
			// Stored so the close-all methods can complete this show before closing the layer.
			_windowShowTweens.TryAdd(window.WindowLayersEnum, null);
			_windowShowTweens[window.WindowLayersEnum] = windowShowSequence;
			
			return windowShowSequence;
		}
		
		/// <summary>
		/// Raised with true in this class: OnOpenWindow after a window's show finishes,
		/// OnCloseWindow after a closed window is disposed.
		/// </summary>
		public event Action<bool> OnOpenWindow;
		public event Action<bool> OnCloseWindow;

		/// <summary>
		/// Returns the top window's order, never less than the layer minimum. A Popup top at 104
		/// with minimum 100 gives 104; an empty or missing stack gives 100.
		/// </summary>
		private int GetCurrentSortingOrder(WindowLayersEnum windowLayer)
		{
			int minSortingOrder = _windowLayerConfigsDict[windowLayer].MinSortingOrder;
			
			if (!_windows.TryGetValue(windowLayer, out Stack<BaseWindow> windows) || windows.Count < 1)
			{
				return minSortingOrder;
			}

			int widowSortingOrder = windows.Peek().SortingOrder;

			if (widowSortingOrder <= minSortingOrder)
			{
				return minSortingOrder;
			}
			else
			{
				return widowSortingOrder;
			}
		}
		
		#region Lifecycle

		private void Awake()
		{
			// Shadows start disabled and, below, fully transparent, so the first ActivateShadow
			// fades them in from zero.
			_shadowCanvas.enabled = false;
			_shadowRaycaster.enabled = false;
			if (_hintShadowCanvas != null)
			{
				_hintShadowCanvas.enabled = false;
			}

			if (_hintShadowRaycaster != null)
			{
				_hintShadowRaycaster.enabled = false;
			}

			for (int i = 0; i < _windowLayerConfigs.Length; i++)
			{
				_windowLayerConfigs[i].Canvas.renderMode = _renderMode;
				if (_renderMode == RenderMode.ScreenSpaceCamera)
				{
					_windowLayerConfigs[i].Canvas.worldCamera = OnceOnScene.Camera;
				}
				
				// TryAdd keeps the first config when a layer is listed twice.
				_windowLayerConfigsDict.TryAdd(_windowLayerConfigs[i].WindowLayer, _windowLayerConfigs[i]);
			}
			
			_shadow.SetAlpha(0);
			_hintShadow?.SetAlpha(0);
		}

		#endregion

		public void SetWindowsConfig(WindowsConfig windowsConfig)
		{
			_windowsConfig = windowsConfig;
		}

		public void SetGameplayWindowOpeningBlocked(bool isBlocked)
		{
			_isGameplayWindowOpeningBlocked = isBlocked;
		}
		
		#region Get

		public bool IsOpened<T>() where T : BaseWindow
		{
			// Searches every layer's stack, including windows below the top, and also matches
			// subclasses of T.
			return _windows.Values.Any(windows => windows.Any(w => w is T));
		}

		public bool IsOpenedAny(WindowLayersEnum layer){
			// Throws for a layer that has never had a stack; only Fullscreen and Popup are
			// guaranteed one.
			return _windows[layer].Count > 0;
		}

		public BaseWindow TopWindow(WindowLayersEnum layer)
		{
			if (!_windows[layer].TryPeek(out BaseWindow window))
			{
				return null;
			}

			return window;
		}

		public BaseWindow TopWindow<T>(T checkWindow) where T : BaseWindow
		{
			return TopWindow(checkWindow.WindowLayersEnum);
		}
		
		/// <summary>
		/// With excludeUpperLayersEnums set, checkLength starts at the number of layer stacks. It
		/// drops once for each layer at or below the window's own and once for each higher layer
		/// that is empty, so it reaches zero only when no higher layer has an open window. The type
		/// test checks that the top of the window's layer is a T, not that it is checkWindow
		/// itself.
		/// </summary>
		public bool IsTopWindow<T>(T checkWindow, bool excludeUpperLayersEnums = true) where T: BaseWindow
		{
			WindowLayersEnum layer = checkWindow.WindowLayersEnum;

			int checkLength = _windows.Count;
			if (excludeUpperLayersEnums)
			{
				foreach (KeyValuePair<WindowLayersEnum, Stack<BaseWindow>> window in _windows)
				{
					if (window.Key > layer)
					{
						if (!window.Value.TryPeek(out BaseWindow other))
						{
							checkLength--;
						}
					}
					else
					{
						checkLength--;
					}
				}
			}

			return TopWindow(checkWindow) is T && checkLength == 0;
		}
		#endregion
		
		#region Window

		/// <summary>
		/// Create new window without show.
		/// </summary>
		public T GetWindow<T>(T instanceWindow = null) where T : BaseWindow
		{
			// The cache key is the type name of T, so a base type and a subclass use different
			// entries. An entry of another type falls through and is replaced by a fresh instance.
			string windowName = GetWindowName<T>();

			if (_cacheWindows.TryGetValue(windowName, out BaseWindow baseWindow))
			{
				T window = baseWindow as T;

				if (window != null)
				{
					return window;
				}
			}

			T windowPrefab;
			// A supplied instanceWindow is used as the prefab to clone, not stored as is.
			if (instanceWindow != null)
			{
				windowPrefab = instanceWindow;
			}
			else
			{
				windowPrefab = GetWindowPrefab<T>();
			}

			if (windowPrefab == null)
			{
				return null;
			}

			// Created inactive under the canvas of the prefab's layer; the layer needs a config or
			// this throws.
			T instantiateWindow = InstantiateManager.InstantiateAndInject(
				windowPrefab,
				_windowLayerConfigsDict[windowPrefab.WindowLayersEnum].Canvas.transform,
				isActive: false);
			
			instantiateWindow.InitializeWindow(this);
			
			_cacheWindows[windowName] = instantiateWindow;
			
			// Runs the window's hide hooks once, after initialization and caching, before it is
			// ever shown.
			instantiateWindow.HideFast();

			return instantiateWindow;
		}

		private string GetWindowName<T>()
		{
			return typeof(T).Name;
		}
		
		private T GetWindowPrefab<T>() where T : BaseWindow
		{
			if (_windowsConfig == null)
			{
				return null;
			}
			
			return _windowsConfig.GetWindow<T>(GetWindowName<T>());
		}
		
		#endregion

		/// <summary>
		/// allowWhenGameplayBlocked lets this open go through while
		/// SetGameplayWindowOpeningBlocked(true) is in force.
		/// </summary>
		public T Open<T>(Action<T> callbackBeforeShow = null, bool allowWhenGameplayBlocked = false) where T : BaseWindow
		{
			T window = GetWindow<T>();
			callbackBeforeShow?.Invoke(window);
			Open(window, allowWhenGameplayBlocked);
			
			return window;
		}

		public Sequence Open(BaseWindow window, bool allowWhenGameplayBlocked = false)
		{
			if (_isGameplayWindowOpeningBlocked && !allowWhenGameplayBlocked)
			{
				return DOTween.Sequence();
			}

			if (!_windows.ContainsKey(window.WindowLayersEnum))
			{
				_windows.Add(window.WindowLayersEnum, new Stack<BaseWindow>());
			}
			
			Stack<BaseWindow> windows = _windows[window.WindowLayersEnum];
			Sequence windowShowSequence = DOTween.Sequence();

			if (windows.Count > 0 && window == windows.Peek())
			{
				return windowShowSequence;
			}

			windowShowSequence.AppendCallback(() => {
				DisableInterations();
			});

			// Unlike OpenCustom, the previous top is always animated out; it stays on the stack
			// and is shown again when this window closes with isShowPrevious.
			if (windows.Count > 0)
			{
				windowShowSequence.Append(Hide(windows.Peek()));
			}
			
			if (UsesShadow(window.WindowLayersEnum))
			{
				window.SortingOrder = GetCurrentSortingOrder(window.WindowLayersEnum) + 2;
				windowShowSequence.Join(ActivateShadow(window.WindowLayersEnum, true, false, window.SortingOrder));
			}
			else
			{
				window.SortingOrder = GetCurrentSortingOrder(window.WindowLayersEnum) + 1;
			}

			windows.Push(window);

			windowShowSequence.Join(Show(window));
			windowShowSequence.AppendCallback(EnableInterations);

			_windowShowTweens.TryAdd(window.WindowLayersEnum, null);
			_windowShowTweens[window.WindowLayersEnum] = windowShowSequence;

			return windowShowSequence;
		}
		
		public T OpenFast<T>() where T : BaseWindow
		{
			T windowPrefab = GetWindow<T>();
			OpenFast(windowPrefab);

			return windowPrefab;
		}
		
		/// <summary>
		/// Synchronous counterpart of Open: the previous top is hidden and the new window shown
		/// within this call. The shadow's fade takes zero seconds, and no sequence is stored for
		/// the close-all methods to complete.
		/// </summary>
		public void OpenFast(BaseWindow window)
		{
			if (_isGameplayWindowOpeningBlocked)
			{
				return;
			}

			if (!_windows.ContainsKey(window.WindowLayersEnum))
			{
				_windows.Add(window.WindowLayersEnum, new Stack<BaseWindow>());
			}
			
			Stack<BaseWindow> windows = _windows[window.WindowLayersEnum];

			if (windows.Count > 0 && window == windows.Peek())
			{
				return;
			}

			DisableInterations();

			if (windows.Count > 0)
			{
				HideFast(windows.Peek());
			}
			
			if (UsesShadow(window.WindowLayersEnum))
			{
				window.SortingOrder = GetCurrentSortingOrder(window.WindowLayersEnum) + 2;
				ActivateShadow(window.WindowLayersEnum, true, true, window.SortingOrder);
			}
			else
			{
				window.SortingOrder = GetCurrentSortingOrder(window.WindowLayersEnum) + 1;
			}
			
			windows.Push(window);

			ShowFast(window);

			EnableInterations();
		}

		/// <summary>
		/// The prefab is read only to learn the layer. The window closed is the first T met when
		/// enumerating that stack, which for a Stack is the topmost. With no config or no open T,
		/// the result is an empty sequence.
		/// </summary>
		public Sequence Close<T>() where T : BaseWindow
		{
			T windowPrefab = GetWindowPrefab<T>();
			
			if (windowPrefab == null)
			{
				return DOTween.Sequence();
			}

			BaseWindow window = _windows.TryGetValue(windowPrefab.WindowLayersEnum, out Stack<BaseWindow> layerWindows)
				? layerWindows.FirstOrDefault(w => w is T)
				: null;
			
			if (window != null)
			{
				return Close(window);
			}
			
			return DOTween.Sequence();
		}

		public Sequence Close(BaseWindow window)
		{
			return CloseInner(window, true);
		}
	
		public void CloseFast<T>() where T : BaseWindow
		{
			T windowPrefab = GetWindowPrefab<T>();
			
			if (windowPrefab == null)
			{
				return;
			}
			
			BaseWindow window = _windows.TryGetValue(windowPrefab.WindowLayersEnum, out Stack<BaseWindow> layerWindows)
				? layerWindows.FirstOrDefault(w => w is T)
				: null;

			if (window == null)
			{
				return;
			}
			
			CloseFast(window);
		}

		public void CloseFast(BaseWindow window)
		{
			CloseFastInner(window, true);
		}

		// A destroyed window on top is popped here, because CloseInner and CloseFastInner return
		// at once for it without popping, and a close-all loop would never end.
		private static bool PopDestroyedTop(Stack<BaseWindow> windows)
		{
			if (windows.Peek() != null)
				return false;

			windows.Pop();
			return true;
		}

		/// <summary>
		/// Completing the stored tweens first lets their pending callbacks, such as disposals, run
		/// now. Each CloseInner pops its window at once, so the loop ends. With isShowPrevious
		/// false nothing beneath is reshown, and all hides are joined to run together. The shadow
		/// fades out once, and the banner is updated after everything finishes.
		/// </summary>
		public Sequence CloseAllPopUps(bool competeActiveShowCloseAnimation = true)
		{
			if (competeActiveShowCloseAnimation)
			{
				if (_windowHideTweens.TryGetValue(WindowLayersEnum.Popup, out Sequence hideSequence))
				{
					hideSequence.Complete(true);
				}
				
				if (_windowShowTweens.TryGetValue(WindowLayersEnum.Popup, out Sequence showSequence))
				{
					showSequence.Complete(true);
				}
			}
			
			Sequence sequence = DOTween.Sequence();

			while (_windows[WindowLayersEnum.Popup].Count > 0)
			{
				if (PopDestroyedTop(_windows[WindowLayersEnum.Popup]))
					continue;

				sequence.Join(CloseInner(_windows[WindowLayersEnum.Popup].Peek(), false));
			}
			
			sequence.Join(ActivateShadow(WindowLayersEnum.Popup, false, false, _windowLayerConfigsDict[WindowLayersEnum.Popup].MinSortingOrder + 1));
			
			sequence.AppendCallback(() => {
				AdsManager.SetWindowsHidden(IsWindowShowBanner());
			});
			
			return sequence;
		}
		
		public void CloseAllPopUpsFast()
		{
			// An absent or empty popup stack returns before touching any tween.
			if (!_windows.TryGetValue(WindowLayersEnum.Popup, out var popupStack) || popupStack.Count == 0)
			{
				Debug.Log("[DEATH_UI] close_popups_result=empty_stack");
				return;
			}

			Debug.Log($"[DEATH_UI] close_popups_begin count={popupStack.Count}");

			if (_windowHideTweens.TryGetValue(WindowLayersEnum.Popup, out Sequence hideSequence))
			{
				hideSequence.Complete(true);
			}

			if (_windowShowTweens.TryGetValue(WindowLayersEnum.Popup, out Sequence showSequence))
			{
				showSequence.Complete(true);
			}
			
			// Every pass pops the top window, directly when it is destroyed and otherwise through
			// CloseFast, so the stack shrinks until empty. Running
			// show and hide tweens are completed first so their callbacks do not act on windows
			// already closed.
			while (popupStack.Count > 0)
			{
				if (PopDestroyedTop(popupStack))
					continue;

				// CloseFast reveals the next window on each pass, so every popup below the top
				// gets ShowFast and OnOpenWindow before it is closed in turn. The pass that
				// empties the stack hides the shadow and updates the banner.
				CloseFast(popupStack.Peek());
			}

			Debug.Log("[DEATH_UI] close_popups_result=closed");
		}

		/// <summary>
		/// Fullscreen counterpart of CloseAllPopUps; that layer uses no shadow, so only the hides
		/// and the banner update are queued.
		/// </summary>
		public Sequence CloseAllWindows(bool competeActiveShowCloseAnimation = true)
		{
			if (competeActiveShowCloseAnimation)
			{
				if (_windowHideTweens.TryGetValue(WindowLayersEnum.Fullscreen, out Sequence hideSequence))
				{
					hideSequence.Complete(true);
				}
				
				if (_windowShowTweens.TryGetValue(WindowLayersEnum.Fullscreen, out Sequence showSequence))
				{
					showSequence.Complete(true);
				}
			}
			
			Sequence sequence = DOTween.Sequence();

			while (_windows[WindowLayersEnum.Fullscreen].Count > 0)
			{
				if (PopDestroyedTop(_windows[WindowLayersEnum.Fullscreen]))
					continue;

				sequence.Join(CloseInner(_windows[WindowLayersEnum.Fullscreen].Peek(), false));
			}

			sequence.AppendCallback(() => {
				AdsManager.SetWindowsHidden(IsWindowShowBanner());
			});
			
			return sequence;
		}
		
		/// <summary>
		/// Closes the Fullscreen layer from the top down within the call; each CloseFast reveals
		/// the next window, and the banner is set once more at the end.
		/// </summary>
		public void CloseAllWindowsFast()
		{
			if (_windowHideTweens.TryGetValue(WindowLayersEnum.Fullscreen, out Sequence hideSequence))
			{
				hideSequence.Complete(true);
			}
			
			if (_windowShowTweens.TryGetValue(WindowLayersEnum.Fullscreen, out Sequence showSequence))
			{
				showSequence.Complete(true);
			}
			
			while (_windows[WindowLayersEnum.Fullscreen].Count > 0)
			{
				if (PopDestroyedTop(_windows[WindowLayersEnum.Fullscreen]))
					continue;

				CloseFast(_windows[WindowLayersEnum.Fullscreen].Peek());
			}

			AdsManager.SetWindowsHidden(IsWindowShowBanner());
		}

		/// <summary>
		/// Works for any layer. The ContainsKey check lets a layer that never opened a window pass
		/// through without closes, and the shadow is faded out only for Popup and Hint.
		/// </summary>
		public Sequence CloseAllWindowsByLayer(WindowLayersEnum windowLayersEnum, bool competeActiveShowCloseAnimation = true)
		{
			if (competeActiveShowCloseAnimation)
			{
				if (_windowHideTweens.TryGetValue(windowLayersEnum, out Sequence hideSequence))
				{
					hideSequence.Complete(true);
				}
				
				if (_windowShowTweens.TryGetValue(windowLayersEnum, out Sequence showSequence))
				{
					showSequence.Complete(true);
				}
			}
			
			Sequence sequence = DOTween.Sequence();
			
			while(_windows.ContainsKey(windowLayersEnum) && _windows[windowLayersEnum].Count > 0)
			{
				if (PopDestroyedTop(_windows[windowLayersEnum]))
					continue;

				sequence.Join(CloseInner(_windows[windowLayersEnum].Peek(), false));
			}
				
			if (UsesShadow(windowLayersEnum))
			{
				sequence.Join(ActivateShadow(windowLayersEnum, false, false, _windowLayerConfigsDict[windowLayersEnum].MinSortingOrder + 1));
			}

			sequence.AppendCallback(() => {
				AdsManager.SetWindowsHidden(IsWindowShowBanner());
			});
			
			return sequence;
		}
		
		public void CloseAllWindowsByLayerFast(WindowLayersEnum windowLayersEnum)
		{
			if (_windowHideTweens.TryGetValue(windowLayersEnum, out Sequence hideSequence))
			{
				hideSequence.Complete(true);
			}
			
			if (_windowShowTweens.TryGetValue(windowLayersEnum, out Sequence showSequence))
			{
				showSequence.Complete(true);
			}
			
			while(_windows.ContainsKey(windowLayersEnum) && _windows[windowLayersEnum].Count > 0)
			{
				if (PopDestroyedTop(_windows[windowLayersEnum]))
					continue;

				CloseFast(_windows[windowLayersEnum].Peek());
			}

			AdsManager.SetWindowsHidden(IsWindowShowBanner());
		}
		
		/// <summary>
		/// Open new window on place of current window. Current window close.
		/// </summary>
		public T Replace<T>(BaseWindow replaceWindow) where T : BaseWindow
		{
			T newWindow = GetWindow<T>();
			Replace(replaceWindow, newWindow);
			
			return newWindow;
		}
		
		/// <summary>
		/// Open new window on place of current window. Current window close.
		/// </summary>
		public Sequence Replace(BaseWindow replaceWindow, BaseWindow newWindow)
		{
			// replaceWindow must be in newWindow's layer stack; otherwise an empty sequence comes
			// back and neither window changes. That layer must have a stack or the lookup throws.
			// The blocking flag is not checked.
			Sequence sequence = DOTween.Sequence();

			if (newWindow == null)
			{
				return sequence;
			}
			
			Stack<BaseWindow> windows = _windows[newWindow.WindowLayersEnum];

			if (windows.Contains(replaceWindow))
			{
				sequence.AppendCallback(DisableInterations);
				// The new window takes over the old window's sorting order, so a shadow placed
				// under the old one still sits directly under it.
				newWindow.SortingOrder = replaceWindow.SortingOrder;
				BaseWindow currentWindow = windows.Peek();

				windows.ReplaceElement(replaceWindow, newWindow);
				
				// When the replaced window is on top, it animates out and is disposed on
				// completion while the new one animates in alongside it; this sequence is stored
				// as the layer's hide tween.
				if (replaceWindow == currentWindow)
				{
					windows.Pop();
					sequence.Append(Hide(replaceWindow).OnComplete(() =>
					{
						DisposeWindow(replaceWindow);
						OnCloseWindow?.Invoke(true);
					}));
					
					windows.Push(newWindow);
					
					sequence.Join(Show(newWindow));
					sequence.AppendCallback(EnableInterations);
					
					_windowHideTweens[replaceWindow.WindowLayersEnum] = sequence;
				}
				else
				{
					// A replaced window lower in the stack is handled without animation. It is
					// hidden and disposed now, and the new window's hooks and Show run directly,
					// outside the returned sequence and without OnOpenWindow.
					HideFast(replaceWindow);
					DisposeWindow(replaceWindow);
					OnCloseWindow?.Invoke(true);
					
					newWindow.OnStartShow();
					((IShowable)newWindow).Show();
					newWindow.OnShowed();
				}
			}

			return sequence;
		}

		public Sequence ReplaceCurrent(BaseWindow newWindow)
		{
			// Falls back to Open, with its blocking check, when the layer has no stack or an empty
			// one.
			_windows.TryGetValue(newWindow.WindowLayersEnum, out Stack<BaseWindow> windows);
			
			if (windows != null && windows.Count >= 1)
			{
				return Replace(windows.Peek(), newWindow);
			}
			else
			{
				return Open(newWindow);
			}
		}
		
		#region Show/Hide
		
		private Sequence Show(BaseWindow window)
		{
			Sequence sequence = DOTween.Sequence();

			if (window == null)
			{
				return sequence;
			}

			// OnStartShow is attached to the window's own show tween, so it fires when that tween
			// starts playing rather than during this call; OnShowed and OnOpenWindow follow once
			// the tween ends.
			sequence.Append(((IShowable)window).Show().OnStart(window.OnStartShow));

			sequence.AppendCallback(() =>
			{
				window.OnShowed();
				OnOpenWindow?.Invoke(true);
			});

			return sequence;
		}
		
		private void ShowFast(BaseWindow window)
		{
			if (window == null)
			{
				return;
			}
			
			// Same hook order as Show, all completed before returning.
			window.OnStartShow();
			((IShowable)window).ShowFast();
			window.OnShowed();
			OnOpenWindow?.Invoke(true);
		}
		
		/// <summary>
		/// The close-all loops pass isShowPrevious as false, so lower windows are not reshown
		/// before they too are closed.
		/// </summary>
		private Sequence CloseInner(BaseWindow window, bool isShowPrevious)
		{
			Sequence sequence = DOTween.Sequence();

			if (window == null)
			{
				return sequence;
			}

			sequence.AppendCallback(DisableInterations);
			
			Stack<BaseWindow> windows = _windows[window.WindowLayersEnum];

			// A window not in its layer stack yields a sequence holding only the interaction
			// callback, and nothing is stored as the hide tween.
			if (!windows.Contains(window))
			{
				return sequence;
			}

			BaseWindow currentWindow = windows.Peek();
			
			if (window == currentWindow)
			{
				// Popped now so the stack is correct immediately; disposal and OnCloseWindow wait
				// until the hide animation finishes.
				windows.Pop();
				sequence.Append(Hide(window).OnComplete(() =>
				{
					DisposeWindow(window);
					OnCloseWindow?.Invoke(true);
				}));

				if (isShowPrevious)
				{
					// Destroyed windows, and windows whose HasCanvas is false, are dropped from
					// the top before picking the window to reveal.
					RemoveDestroyedWindows(windows);
					
					if (windows.Count > 0)
					{
						BaseWindow newTopWindow = windows.Peek();
						
						// The revealed window's show runs alongside the closing hide. The shadow
						// goes to one order under the revealed window; if the shadow is already
						// on, it only moves.
						sequence.Join(Show(newTopWindow));

						if (UsesShadow(window.WindowLayersEnum))
						{
							sequence.Join(ActivateShadow(window.WindowLayersEnum, true, true, newTopWindow.SortingOrder));
						}
	
						sequence.AppendCallback(() =>
						{
							AdsManager.SetWindowsHidden(newTopWindow.IsShowBanner);
						});
					}
					else
					{
						if (UsesShadow(window.WindowLayersEnum))
						{
							// The layer is now empty: the shadow fades out, and the banner follows
							// the topmost window of any layer.
							sequence.Join(ActivateShadow(window.WindowLayersEnum, false, false, _windowLayerConfigsDict[window.WindowLayersEnum].MinSortingOrder + 1));
						}

						sequence.AppendCallback(() =>
						{
							AdsManager.SetWindowsHidden(IsWindowShowBanner());
						});
					}
				}
			}
			else
			{
				// A window below the top is removed without animation and disposed at once; the
				// top window and the shadow are left alone.
				windows.RemoveElement(window);
				HideFast(window);
				DisposeWindow(window);
				OnCloseWindow?.Invoke(true);
			}

			sequence.AppendCallback(EnableInterations);
			
			// Replaces the previous hide sequence of this layer, so a later close-all completes
			// only this one.
			_windowHideTweens.TryAdd(window.WindowLayersEnum, null);
			_windowHideTweens[window.WindowLayersEnum] = sequence;
			
			return sequence;
		}
		
		/// <summary>
		/// Makes the same decisions as CloseInner, but runs everything within the call and stores
		/// no sequence.
		/// </summary>
		private void CloseFastInner(BaseWindow window, bool isShowPrevious)
		{
			if (window == null)
			{
				return;
			}

			Stack<BaseWindow> windows = _windows[window.WindowLayersEnum];

			if (!windows.Contains(window))
			{
				return;
			}
			
			BaseWindow currentWindow = windows.Peek();
			
			if (window == currentWindow)
			{
				windows.Pop();
				HideFast(window);
				DisposeWindow(window);
				OnCloseWindow?.Invoke(true);

				if (isShowPrevious)
				{
					RemoveDestroyedWindows(windows);
					if (windows.Count > 0)
					{
						BaseWindow newTopWindow = windows.Peek();

						// The new top is shown again directly with its existing sorting order, and
						// the shadow is placed just under it, as in CloseInner.
						ShowFast(newTopWindow);

						if (UsesShadow(window.WindowLayersEnum))
						{
							ActivateShadow(window.WindowLayersEnum, true, true, newTopWindow.SortingOrder);
						}

						AdsManager.SetWindowsHidden(newTopWindow.IsShowBanner);
					}
					else
					{
						AdsManager.SetWindowsHidden(IsWindowShowBanner());
						
						if (UsesShadow(window.WindowLayersEnum))
						{
							ActivateShadow(window.WindowLayersEnum, false, true, _windowLayerConfigsDict[window.WindowLayersEnum].MinSortingOrder + 1);
						}
					}
				}
			}
			else
			{
				windows.RemoveElement(window);
				HideFast(window);
				DisposeWindow(window);
				OnCloseWindow?.Invoke(true);
			}
		}
		
		private Sequence Hide(BaseWindow window)
		{
			Sequence sequence = DOTween.Sequence();

			if (window == null)
			{
				return sequence;
			}
			
			// Mirror of Show: OnStartHide fires when the window's hide tween starts, OnHided once
			// it ends.
			sequence.Append(((IShowable)window).Hide().OnStart(window.OnStartHide));

			sequence.AppendCallback(window.OnHided);

			return sequence;
		}

		private void RemoveDestroyedWindows(Stack<BaseWindow> windows)
		{
			// A window with HasCanvas false is treated like a destroyed one; DisposeWindow skips
			// the destroyed ones.
			while(windows.Count > 0 && (windows.Peek() == null || !windows.Peek().HasCanvas))
			{
				BaseWindow window = windows.Pop();
				DisposeWindow(window);
			}
		}

		private void HideFast(BaseWindow window)
		{
			if (window == null)
			{
				return;
			}
			
			window.OnStartHide();
			((IShowable)window).HideFast();
			window.OnHided();
		}
		
		#endregion

		/// <summary>
		/// The sorting order is set during the call, one below the given order; passing 104 puts
		/// the shadow at 103. If the canvas is already in the requested state, nothing else is
		/// queued, so a repeated enable just moves the shadow. Enabling turns canvas and raycaster
		/// on before fading to _shadowAlphaValue; disabling fades to zero first and turns them off
		/// afterwards.
		/// </summary>
		private Sequence ActivateShadow(WindowLayersEnum windowLayer, bool enable, bool fast, int sortingOrder)
		{
			Sequence sequence = DOTween.Sequence();

			if (!TryGetShadow(windowLayer, out Canvas shadowCanvas, out Graphic shadow, out GraphicRaycaster shadowRaycaster))
			{
				return sequence;
			}

			shadowCanvas.sortingOrder = sortingOrder - 1;
			if (shadowCanvas.enabled == enable)
			{
				return sequence;
			}

			if (enable)
			{
				sequence.AppendCallback(() => {
					shadowCanvas.enabled = true;
					shadowRaycaster.enabled = true;
				});
			}
			
			sequence.Append(shadow.DOFade(enable ? _shadowAlphaValue : 0, fast ? 0f : _shadowAnimationDuration));

			if (enable == false)
			{
				sequence.AppendCallback(() => {
					shadowCanvas.enabled = false;
					shadowRaycaster.enabled = false;
				});
			}

			return sequence;
		}

		private bool UsesShadow(WindowLayersEnum windowLayer)
		{
			// Only these two layers get a shadow and the two-step sorting order.
			return windowLayer == WindowLayersEnum.Popup || windowLayer == WindowLayersEnum.Hint;
		}

		private bool TryGetShadow(
			WindowLayersEnum windowLayer,
			out Canvas shadowCanvas,
			out Graphic shadow,
			out GraphicRaycaster shadowRaycaster)
		{
			if (windowLayer == WindowLayersEnum.Popup)
			{
				shadowCanvas = _shadowCanvas;
				shadow = _shadow;
				shadowRaycaster = _shadowRaycaster;
			}
			else if (windowLayer == WindowLayersEnum.Hint)
			{
				shadowCanvas = _hintShadowCanvas;
				shadow = _hintShadow;
				shadowRaycaster = _hintShadowRaycaster;
			}
			else
			{
				shadowCanvas = null;
				shadow = null;
				shadowRaycaster = null;
				return false;
			}

			// Any missing reference means no shadow for that layer, and ActivateShadow returns an
			// empty sequence.
			return shadowCanvas != null && shadow != null && shadowRaycaster != null;
		}

		private bool IsWindowShowBanner()
		{
			bool isShowBanner = false;
			
			// Walks the layer values from Enum<WindowLayersEnum>.GetMax down to 0 and takes
			// IsShowBanner from the top window of the first non-empty stack, so the highest open
			// layer decides; with every stack empty the result is false.
			for (int i = Enum<WindowLayersEnum>.GetMax; i >= 0; i--)
			{
				WindowLayersEnum layer = (WindowLayersEnum)i;
				
				if (!_windows.ContainsKey(layer) || _windows[layer].Count <= 0)
				{
					continue;
				}

				isShowBanner = _windows[layer].Peek().IsShowBanner;
				
				break;
			}

			return isShowBanner;
		}
		
		private void DisposeWindow(BaseWindow window)
		{
			if (window == null)
			{
				return;
			}
			
			// Removing the cache entry makes the next GetWindow for this type create a new
			// instance; otherwise the same instance is reused. The key is the runtime type name,
			// which matches what GetWindow stored when it was called with the concrete type.
			if (window.IsDestroyAfterClose)
			{
				_cacheWindows.Remove(window.GetType().Name);
			}

			window.Dispose();
		}
		
		private void DisableInterations()
		{

		}

		private void EnableInterations()
		{
			
		}
	}
}
