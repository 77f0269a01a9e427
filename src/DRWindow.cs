/*
 * Manages modal windows through one static stack shared by every window. Enabling a top-level
 * window hides the current top window and pushes itself; disabling it pops the stack and reopens
 * the window beneath. Windows with a parentWindow stay off the stack and close when the parent
 * raises OnClose. Start deactivates each window, so windows are shown through Open, which also
 * creates the stack. Hide marks a window as hidden before deactivating it, so its OnDisable leaves
 * the stack untouched.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class DRWindow : MonoBehaviour 
{
	public UIButton closeButton;
	
	[HideInInspector]
	public DRWindow parentWindow;
	protected bool isOpened = false;	
	private static Stack<DRWindow> openedWindowsStack;
	bool hidden = false;

	bool isReady = false;
	
	public delegate void OnCloseHandler();
	public event OnCloseHandler OnClose;

	protected virtual void Awake()
	{
		isReady = false;
	}

	// Use this for initialization
	protected virtual void Start () {
		isReady = true;
		gameObject.SetActive(false);
	}

	void Update(){
		if(Input.GetKeyDown(KeyCode.Escape)){
			Close(false);
		}
	}
	
	public virtual void Open() {
		if(openedWindowsStack == null) {
			openedWindowsStack = new Stack<DRWindow>();
		}
		gameObject.SetActive(true);
	}
	
	public virtual void Close() {
		Close(true);
	}

	public virtual void Close(GameObject _target) {
		Close(true);
	}

	public virtual void Close(bool _withAnimation) {		
		// A window hidden beneath another is still in the stack. Closing it while it is inactive
		// fires no OnDisable, so it is removed from the stack here.
		if(hidden && !gameObject.activeSelf) {
			RemoveFromStack(this);
		}
		hidden = false;
		if(_withAnimation) {
			CloseTweenFinished();
		} else {
			CloseTweenFinished();
		}
		
		if(OnClose != null) {
			OnClose();
		}
	}
	
	public static void CloseAll() {
		bool isFirst = true;
		// Each Close deactivates the top window, and its OnDisable pops it, so the loop ends once
		// the stack is empty; only the first window closed is passed true.
		while(openedWindowsStack != null && openedWindowsStack.Count > 0) {
			DRWindow win = openedWindowsStack.Peek();
			if(isFirst) {
				isFirst = false;
				win.Close(true);
			} else {
				win.Close(false);
			}
		}
	}
	
	void Hide() {
		hidden = true;
		CloseTweenFinished();
	}
	
	private void CloseTweenFinished() {
		gameObject.SetActive(false);
	}
	
	private static void RemoveFromStack(DRWindow _window) {
		List<DRWindow> windows = new List<DRWindow>(openedWindowsStack);
		// Copying a stack into a list gives top-first order, so the list is reversed before the
		// rebuild to keep the same window on top.
		windows.RemoveAll(w => w == null || w == _window);
		windows.Reverse();
		openedWindowsStack = new Stack<DRWindow>(windows);
	}
	
	protected virtual void OnEnable() {
		if(!isReady) {
			return;
		}
		
		if(isOpened) {
			
		} else {
			isOpened = true;
			
			if(parentWindow != null) {
				parentWindow.OnClose += HandleParentOnClose;
			}
			
			// Nulls are removed first so that destroyed windows are skipped before the current top
			// is hidden.
			if(!hidden && parentWindow == null) {
				
				if(openedWindowsStack.Count == 0) {
				}
				if(closeButton != null) {
					closeButton.onClick.Clear();
					// The close button is rebound on each enable, which replaces any handlers it
					// had before.
					closeButton.onClick.Add(new EventDelegate(Close));
				}
				RemoveFromStack(null);
				if(openedWindowsStack.Count > 0) {
					openedWindowsStack.Peek().Hide();
				}
				openedWindowsStack.Push(this);
			}			
		}
	}
	
	protected virtual void OnDisable() {
		if(isOpened) {			
			isOpened = false;
			
			if(parentWindow != null) {
				parentWindow.OnClose -= HandleParentOnClose;
			}
			
			if(!hidden && parentWindow == null) {
				if(openedWindowsStack.Count == 1) {
				}
				
				// Pops the top entry and reopens the window beneath. That window is still marked
				// hidden, so its OnEnable does not push it a second time.
				openedWindowsStack.Pop();
				
				if(openedWindowsStack.Count > 0) {
					openedWindowsStack.Peek().Open();
				}
			}
		}
	}
	
	public static int GetOpenedWindows() {
		int count = 0;
		if(openedWindowsStack == null) {
			count = 0;
		} else {
			count = openedWindowsStack.Count;
		}
		return count;
	}

	void HandleParentOnClose()
	{
		Close(false);
	}
	
}
