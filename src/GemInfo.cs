/*
 * Holds no data or behaviour; only an empty parameterless constructor is defined.
 */
using UnityEngine;

public class GemInfo
{
	public GemInfo()
	{
	
	}
	
}
