using System;
using System.Collections.Generic;

/// <summary>
/// Holds the pooled data for one queued message box; OnRelease empties it so a fetched instance
/// starts with no buttons.
/// </summary>
public class MessageBoxContext : AbstractSmartObj
{
    public int uid;
    public int titleId;
    public int contentId;
    public object[] prms;
    public List<Action> btnCallbackList = new List<Action>();
    public List<EMsgBtnType> btnTypeList = new List<EMsgBtnType>();

    public override void OnRelease()
    {
        prms = null;
        btnCallbackList.Clear();
        btnTypeList.Clear();
    }
}
