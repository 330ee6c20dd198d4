/*
 * Base for UI windows, showing and hiding by setting a root GameObject active; subclasses override
 * the virtual hooks for input blocking, closing the previous window and enabling.
 */
using UnityEngine;

public class WindowBase
{
	protected GameObject mRootGO;
	protected UIManager.OnWindowClose mCloseCallback = null;
	
	public virtual void Show()
	{
		if (mRootGO != null)
		{
			mRootGO.SetActive(true);
		}
	}
	
	public virtual void Hide()
	{
		if (mRootGO != null)
		{
			mRootGO.SetActive(false);
		}
	}
	
	public virtual bool DisableGameInput()
	{
		return false;
	}
	
	public virtual bool ClosePreviousWindow()
	{
		return true;
	}

    public virtual void Enable(bool toggle)
    {
    }

    public bool IsHidden()
    {
        // Uses activeInHierarchy, so an inactive parent also counts as hidden; mRootGO is not
        // null-checked here.
        return !mRootGO.activeInHierarchy;
    }

    // The windows are not engine objects: these forward the engine's statics they call.
    protected static void Destroy(Object obj) { Object.Destroy(obj); }
    protected static Object Instantiate(Object original) { return Object.Instantiate(original); }
    protected static T[] FindObjectsOfType<T>() where T : Object { return Object.FindObjectsOfType<T>(); }
}
