/*
 * Base for UI windows. Show and Hide activate or deactivate the GameObject and call the OnShow or
 * OnHide hooks only when the active state changes, so repeated calls do nothing. Init stores the
 * owning WindowsManager, and SimpleUpdate forwards to OnUpdate for whatever code drives it.
 */
using Cards;
using Cards.UI;
using UnityEngine;

public class BaseWindow : MonoBehaviour
{
	protected WindowsManager windowsManager;

    public void Show()
    {
        // The check uses activeInHierarchy, so a window under an inactive parent still gets
        // SetActive(true) and OnShow.
        if (gameObject.activeInHierarchy)
            return;

        gameObject.SetActive(true);
        
        OnShow();
    }

    public void Show(int index, ShopOrCollectionInitializer initializer)
    {
        if (gameObject.activeInHierarchy)
            return;

        gameObject.SetActive(true);

        OnShow(index, initializer);
    }

    public void Hide()
    {
        if (!gameObject.activeInHierarchy)
            return;

        gameObject.SetActive(false);
        
        OnHide();
    }

    public void SimpleUpdate()
    {
        OnUpdate();
    }

    public virtual void Init(WindowsManager windowsManager)
    {
        this.windowsManager = windowsManager;
    }

    public virtual void Reset()
    {

    }

    protected virtual void OnShow(){}

    protected virtual void OnShow(int index, ShopOrCollectionInitializer initializer) {}

    protected virtual void OnHide(){}

    protected virtual void OnUpdate() {}
}
