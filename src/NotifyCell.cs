/*
 * Base for a timed notice cell driven by an owner's UpdateLogic calls. A start resets the elapsed
 * time and marks the cell playing. UpdateLogic then adds up time until it passes TarTime and ends
 * the cell, and an owner may interrupt it earlier. Each transition invokes the registered callback
 * first and then the subclass hook.
 */
using System;
using Chiji.Gameplay.UI;

public abstract class NotifyCell : UIComponent
{
    protected NotifyCellInfo baseInfo;

    private float curTime;
    private float tarTime;
    private bool isPlaying;

    private Action<NotifyCell> OnInterruptCallback;
    private Action<NotifyCell> OnEndCallback;
    private Action<NotifyCell> OnStartCallback;

    public bool IsPlaying
    {
        get { return isPlaying; }
    }

    public NotifyCellInfo Info
    {
        get { return baseInfo; }
    }

    public float TarTime
    {
        get{ return tarTime; }
        set{ tarTime = value; }
    }

    public void StartNotify()
    {
        curTime = 0;
        isPlaying = true;
        if(OnStartCallback != null) { OnStartCallback(this); }
        OnStartNotify();
    }

    public void StartNotify(float time)
    {
        TarTime = time;
        StartNotify();
    }

    public void StartNotify(NotifyCellInfo info)
    {
        SetInfo(info);
        StartNotify();
    }

    /// <summary>
    /// Info and time are set before StartNotify so that the start callback and OnStartNotify
    /// already see them.
    /// </summary>
    public void StartNotify(NotifyCellInfo info,float time)
    {
        SetInfo(info);
        TarTime = time;
        StartNotify();
    }

    public void InterruptNotify()
    {
        isPlaying = false;
        if(OnInterruptCallback != null) { OnInterruptCallback(this); }
        OnInterruptNotify();
    }

    public void EndNotify()
    {
        isPlaying = false;
        if(OnEndCallback != null) { OnEndCallback(this); }
        OnEndNotify();
    }

    public void UpdateLogic(float deltaTime)
    {
        if(isPlaying)
        {
            OnUpdate(deltaTime);
            curTime += deltaTime;
            // The check is strict: with TarTime 1 and steps of 0.5, the cell is still playing at
            // 1.0 and ends on the third step at 1.5.
            if(curTime > TarTime)
            {
                EndNotify();
            }
            // OnLateUpdate still runs on the frame the cell ends, after the end callback.
            OnLateUpdate(deltaTime);
        }
    }

    public void SetInfo(NotifyCellInfo info)
    {
        baseInfo = info;
        // OnInfoUpdate runs at once, even when the cell is not playing.
        OnInfoUpdate();
    }

    public virtual void SetCallback(Action<NotifyCell> OnStartCallback,
        Action<NotifyCell> OnEndCallback,
        Action<NotifyCell> OnInterruptCallback)
    {
        this.OnStartCallback = OnStartCallback;
        this.OnEndCallback = OnEndCallback;
        this.OnInterruptCallback = OnInterruptCallback;
    }

    protected virtual void OnStartNotify() { }

    protected virtual void OnInterruptNotify() { }

    protected virtual void OnEndNotify() { }

    protected virtual void OnInfoUpdate() { }

    protected virtual void OnUpdate(float deltaTime) { }

    protected virtual void OnLateUpdate(float deltaTime) { }
}
