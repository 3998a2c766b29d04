/// <summary>
/// UpdateInfo passes its arguments to the subclass's OnUpdateInfo unless the array itself is null.
/// </summary>
public abstract class UpdatableBaseWindow : BaseWindow
{
	protected abstract void OnUpdateInfo(params object[] objs);
	public void UpdateInfo(params object[] objs)
	{
		if(objs == null) return;

		OnUpdateInfo(objs);
	}
}
