/*
 * Collects item spawn points (id, transform, position) in a list, then ConvertCtx indexes them by
 * id so the lookups return a match or null. Lookups find nothing until ConvertCtx has run; Clear
 * empties both collections and allows indexing again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ItemSpawnManager : MonoBehaviour
{
	[Serializable]
	public class Ctx
	{
		public int id;
		public Transform itemSpawnTrm;
		public Vector3 pos;
	}

	/// <summary>
	/// Once set, ConvertCtx returns early, so entries added later stay unindexed until Clear.
	/// </summary>
	private bool mbConvert = false;
	public List<Ctx> mItemCtx = new List<Ctx>();
	private Dictionary<int, ItemSpawnManager.Ctx> mItemSpawnManageDict = new Dictionary<int, ItemSpawnManager.Ctx>();

	public void Clear()
	{
		mItemCtx.Clear();
		mItemSpawnManageDict.Clear();
		mbConvert = false;
	}

	public void Add(int id, Transform item, Vector3 pos)
	{
		Ctx ctx = new Ctx();
		ctx.id = id;
		ctx.itemSpawnTrm = item;
		ctx.pos = pos;
		mItemCtx.Add(ctx);
	}

	public void ConvertCtx()
	{
		if (mbConvert)
		{
			return;
		}
		mItemSpawnManageDict.Clear();
		int iCtxCount = mItemCtx.Count;
		for (int i = 0; i < iCtxCount;i++)
		{
			Ctx ctx = mItemCtx[i];
			// Dictionary.Add throws if two entries share an id.
			mItemSpawnManageDict.Add(ctx.id, ctx);
		}
		mbConvert = true;
	}
	public Ctx FindItemSpawnCtx(int uid)
	{
		if (mItemSpawnManageDict.ContainsKey(uid))
		{
			return mItemSpawnManageDict[uid];
		}
		return null;
	}
	public Transform FindItemSpawnTrm(int uid)
	{
		if (mItemSpawnManageDict.ContainsKey(uid))
		{
			return mItemSpawnManageDict[uid].itemSpawnTrm;
		}
		return null;
	}
}
