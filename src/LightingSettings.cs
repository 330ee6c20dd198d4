/*
 * Pushes the ambient and fog values set on this component into Unity's RenderSettings when the
 * event named by ChangeOnEvent fires; Start registers the listener.
 */
using UnityEngine;

public class LightingSettings : MonoBehaviour, IEventListener
{
	public string		ChangeOnEvent;
	
	/// <summary>
	/// Each value is cast from Unity's AmbientMode, so OnEvent can cast it straight back.
	/// </summary>
	public enum eAmbientMode
	{
		Skybox   = (int)UnityEngine.Rendering.AmbientMode.Skybox,        //!< Ambient light belongs to skybox. For dynamic ambient light skybox must be re-created/re-rendered when environment is changed.
		Gradient = (int)UnityEngine.Rendering.AmbientMode.Trilight,      //!< Same as Trilight.
		Color    = (int)UnityEngine.Rendering.AmbientMode.Flat,          //!< Same as Flat.
	}
	public eAmbientMode AmbientSource = eAmbientMode.Skybox;
	
//	Render Settings (Runtime):
	public Color	SkyColor			= Color.black;
	public Color	EquatorColor		= Color.black;
	public Color	GroundColor			= Color.black;
	[Range(0.0f, 1.0f)]
	public float	AmbientIntensity	= 1.0f;
	
	public Color	FogColor			= Color.black;
	public FogMode	FogMode				= FogMode.Linear;
	public float	FogStart			= 0.0f;
	public float	FogEnd				= 300.0f;
	[Range(0.0f, 1.0f)]
	public float	FogDensity			= 0.01f;
	
	public void Start ()
	{
		RegisterEvents();
	}

	private void RegisterEvents()
	{
		EventManager.GetInstance().AddListener(ChangeOnEvent, this);
	}

	/// <summary>
	/// Unregisters the same event name that RegisterEvents added.
	/// </summary>
	private void RemoveEvents()
	{
		EventManager.GetInstance().RemoveListener(ChangeOnEvent, this);
	}

	public void OnEvent(string eventString, string userData)
	{
		if (ChangeOnEvent == eventString)
		{
//			Render Settings (Runtime):
			RenderSettings.ambientMode				= (UnityEngine.Rendering.AmbientMode)AmbientSource;
			// SkyColor goes to both the flat ambient colour and the gradient's top colour, so the
			// Color and Gradient modes share it.
			RenderSettings.ambientLight				= SkyColor;
			RenderSettings.ambientSkyColor			= SkyColor;
			RenderSettings.ambientEquatorColor		= EquatorColor;
			RenderSettings.ambientGroundColor		= GroundColor;
			RenderSettings.ambientIntensity			= AmbientIntensity;
			
			RenderSettings.fogColor					= FogColor;
			// Unity uses the start and end distances for linear fog and the density for the
			// exponential modes; all are set whatever the mode.
			RenderSettings.fogMode					= FogMode;
			RenderSettings.fogStartDistance			= FogStart;
			RenderSettings.fogEndDistance			= FogEnd;
			RenderSettings.fogDensity				= FogDensity;
		}
	}
}
