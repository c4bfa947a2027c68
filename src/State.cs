/// <summary>
/// Base game state whose lifecycle hooks are all empty virtuals, so subclasses override only those
/// they need.
/// </summary>
public class State
{
	public virtual void OnEnter()
	{
	}

	public virtual void OnUpdate(float deltaTime)
	{
	}

	public virtual void OnFixedUpdate(float deltaTime)
	{
	}

	public virtual void OnExit()
	{
	}

	public virtual void OnPause()
	{
	}

	public virtual void OnResume()
	{
	}

	public virtual void OnClear()
	{
	}
}
