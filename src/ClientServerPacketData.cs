/*
 * Holds one client's GUID, toy, position, goto-location target and level ID. Each setter
 * overwrites a field and raises that field's modified flag only when the new value differs from
 * the stored one. A caller can therefore read the IsModified checks to see which fields changed
 * since the last ClearModified, then clear them again.
 */
using UnityEngine;


public class ClientServerPacketData
{
	string			mGUID;
	ToyManager.eToy	mToy;
	Vector3			mPos;
	string			mLevelID;
	
	public class GotoLocationData
	{
		public Vector3 targetPos;
		public PlayerBase.eMoveSpeed speedType;
	}
	
	GotoLocationData mGotoLocationData = new GotoLocationData();
	
	/// <summary>
	/// Dirty flags by index: 0 GUID, 1 toy, 2 position, 3 goto-location data, 4 level. The array
	/// length must stay 5 to match these indices.
	/// </summary>
	bool[] mModifiedFlags = new bool[5];
	
	
	public ClientServerPacketData()
	{
		
	}
	
	public void ClearModified()
	{
		for ( int i = 0; i < mModifiedFlags.Length; i++ )
		{
			mModifiedFlags[i] = false;
		}
	}
	
	
	// Generic IsModified check
	public bool IsModifiedGUID()
	{
		return mModifiedFlags[0];
	}
	
	public bool IsModifiedToy()
	{
		return mModifiedFlags[1];
	}

	public bool IsModifiedPos()
	{
		return mModifiedFlags[2];
	}
	
	public void SetGUID( string guid )
	{
		// dirty check on GUID
		if ( guid != mGUID )
		{
			mGUID = guid;
			mModifiedFlags[0] = true;
		}
	}
	
	public bool IsModifiedGotoLocationData()
	{
		return mModifiedFlags[3];
	}

	public string GetGUID()
	{
		return mGUID;
	}
	
	public void SetToy( ToyManager.eToy toy )
	{
		// dirty check on toy
		if ( toy != mToy )
		{
			mToy = toy;
			mModifiedFlags[1] = true;
		}
	}
	
	public ToyManager.eToy GetToy()
	{
		return mToy;
	}
	
	public void SetPos( Vector3 pos )
	{
		// dirty check on position
		if ( pos != mPos )
		{
			mPos = pos;
			mModifiedFlags[2] = true;
		}
	}
	
	public Vector3 GetPos()
	{
		return mPos;
	}
	
	/// <summary>
	/// Both parts share flag 3, and the method returns true if either part changed. For example,
	/// the same target with a new speed type still returns true and sets flag 3.
	/// </summary>
	public bool SetGotoLocationData( Vector3 targetPos, PlayerBase.eMoveSpeed speedType )
	{
		bool isDirty = false;
		
		if ( mGotoLocationData.targetPos != targetPos )
		{
			mGotoLocationData.targetPos = targetPos;
			mModifiedFlags[3] = true;
			isDirty = true;
		}
		
		if ( mGotoLocationData.speedType != speedType )
		{
			mGotoLocationData.speedType = speedType;
			mModifiedFlags[3] = true;	
			isDirty = true;
		}
		
		return isDirty;
	}
	
	public GotoLocationData GetGotoLocationData()
	{
		// Returns the stored instance itself, so fields written through it change this packet
		// without raising flag 3.
		return mGotoLocationData;
	}
	
	
	
	/// <summary>
	/// Normalising null to empty means GetLevelID returns "" rather than null after any SetLevel.
	/// mLevelID starts as null, so even a first SetLevel(null) counts as a change and sets flag 4.
	/// </summary>
	public void SetLevel( string levelID )
	{
		// Replace null with empty string if necessary
		if ( levelID == null )
		{
			levelID = string.Empty;
		}
		
		// Check if different
		if ( levelID != mLevelID )
		{
			mLevelID = levelID;
			mModifiedFlags[4] = true;			
		}
	}
	
	public string GetLevelID()
	{
		return mLevelID;
	}
	
}
