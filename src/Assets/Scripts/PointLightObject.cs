using UnityEngine;
using System;

[ExecuteInEditMode]
public class PointLightObject : MonoBehaviour
{
	public float[] m_lightRadius;
	public Color[] m_lightColor;

	public float m_playLength;
	public bool m_loop;

	private bool m_playing;
	private float m_startTime;

	// Set a second color of sorts to overlay, save the original alpha.
	private bool m_colorOverride;
	private Color m_overrideColor;

	private float m_scale = 1.0f;
	
	public void OverrideColor( ref Color newColor )
	{
		m_colorOverride = true;
		m_overrideColor = newColor;
	}

	public void OverrideColor( ref Vector4 newColor )
	{
		m_colorOverride = true;
		m_overrideColor = newColor;
	}

	public void OverrideScale( float scale )
	{
		m_scale = scale;
	}

	void Start()
	{
		Play();
	}

	void OnDestroy()
	{
		KillLight();
	}

	// ===================

	private void KillLight()
	{
		if(Application.isPlaying)
		{
			KillLightOfficially();
		}
		else
		{
			KillLightHackily();
		}
	}

	private void KillLightOfficially()
	{
		Destroy(gameObject);
	}

	private void KillLightHackily()
	{
		// If editing in editor, do a mickey mouse version of the manager function.
		if(!Application.isPlaying)
		{
			Vector4 zero = Vector4.zero;
			Vector4 zeroC = Vector4.zero;

			Shader.SetGlobalVector("_PointLightPos0", zero);
			Shader.SetGlobalVector("_PointLightPos1", zero);
			Shader.SetGlobalVector("_PointLightPos2", zero);
			Shader.SetGlobalVector("_PointLightPos3", zero);
			
			Shader.SetGlobalVector("_PointLightColor0", zeroC);
			Shader.SetGlobalVector("_PointLightColor1", zeroC);
			Shader.SetGlobalVector("_PointLightColor2", zeroC);
			Shader.SetGlobalVector("_PointLightColor3", zeroC);
		}
	}

	private void ApplyChangesOfficially(FrameValues frameValues)
	{
		if(Application.isPlaying)
		{
			PointLightManager manager = PointLightManager.GetInstance();
			if(manager != null)
			{
				manager.RequestPointLight(ref frameValues);
			}
		}
	}

	private void ApplyChangesHackily(FrameValues frameValues)
	{
		// If editing in editor, do a mickey mouse version of the manager function.
		if(!Application.isPlaying)
		{
			Shader.SetGlobalVector("_PointLightPos0", frameValues.posRadius);
			Shader.SetGlobalVector("_PointLightColor0", frameValues.color);

			Vector4 zero = Vector4.zero;
			Vector4 zeroC = Vector4.zero;

			Shader.SetGlobalVector("_PointLightPos1", zero);
			Shader.SetGlobalVector("_PointLightPos2", zero);
			Shader.SetGlobalVector("_PointLightPos3", zero);
			
			Shader.SetGlobalVector("_PointLightColor1", zeroC);
			Shader.SetGlobalVector("_PointLightColor2", zeroC);
			Shader.SetGlobalVector("_PointLightColor3", zeroC);
		}
	}

	private void Play()
	{
		// Restart the cycle.
		m_startTime = Time.time;
		m_playing = true;
	}

	public static Vector4 ConvertColorToShaderVar(Color lightColor)
	{
		Vector4 lightAdjust = (Vector4)lightColor;
		// for HDR lighting, multiple light color values by constant ammounts
		float hdrConstant = 1.0f + (lightColor.a * 10.0f);
		lightAdjust.x *= hdrConstant;
		lightAdjust.y *= hdrConstant;
		lightAdjust.z *= hdrConstant;
		return lightAdjust;
	}

	public static Vector4 ConvertPosRadiusToShaderVar(Vector3 pos, float radius)
	{
		// Convert the points to a vectors
		Vector4 lightVector = (Vector4)pos;

		// Safegaurd against divide by zero.(not sure if we need this)
		// Downconvert the radius to the points
		if(radius > 0.0f)
		{
			lightVector.w = 1.0f / radius;
		}
		else
		{
			// 1.0f / bignumber -> zero  In shader: 1.0 - saturate(dist / radius); radius = 1.0 / zero -> infinity!
			lightVector.w = 1000000000000000000.0f;
		}

		return lightVector;

	}

	private float CalculateAnimationTime(float currTime)
	{
		float t = 0.0f;

		float playLength = Mathf.Max(m_playLength, 0.0f);

		// How long has this been playing? Accumulate old cycles.
		if(currTime > playLength)
		{
			// Loop if desired, else stop after time up.
			// However, make sure this loops in editor as well, for testing effects.
			bool doLoop = m_loop;
			if(!Application.isPlaying)
			{
				doLoop = true;
			}
			if(doLoop)
			{
				// Modulo needs a non zero number, or we will have NaN. 
				if(playLength > 0.0f)
				{
					currTime = currTime % playLength;
				}
				else
				{
					currTime = 0.0f;
				}
			}
			else
			{
				m_playing = false;
			}
		}
		
		// Where are we in playback?
		if(m_playing)
		{
			if(playLength > 0.0f)
			{
				t = currTime / playLength;
			}
			else
			{
				t = 0.0f; // lerps to the first value
			}
		}

		return t;
	}

	private FrameValues CalculateFrameTween(float t)
	{
		FrameValues tweenValue;
		
		// At zero output, the light will essentially be "off" if playback hasn't started.
		tweenValue.color = Vector4.zero;
		tweenValue.posRadius = Vector4.zero;
		
		if(m_playing)
		{
			// RADIUS CALCULATION
			// ---------------------------
			if(m_lightRadius != null && m_lightRadius.Length > 0)
			{
				// Lerp between the curve keys to calculate the light radius at this point.
				float maxIndex = m_lightRadius.Length - 1;
				
				float lerpRadius = t * maxIndex;
				
				int loIndex = (int) (Mathf.Floor(lerpRadius));
				int hiIndex = (int) (Mathf.Ceil(lerpRadius));
				float lerpT = (lerpRadius % 1.0f);
				
				float loRadius = m_lightRadius[ loIndex ];
				float hiRadius = m_lightRadius[ hiIndex ];
				
				// Any code that needs to control the scale should be done here,
				// however, WarpGun scaling is also being utilized for bullet FX.
				float lightRadius = Mathf.Lerp(loRadius, hiRadius, lerpT) * m_scale;
				
				tweenValue.posRadius = ConvertPosRadiusToShaderVar(gameObject.transform.position, lightRadius);
			}

			// COLOR CALCULATION
			// ---------------------------
			if(m_lightColor != null && m_lightColor.Length > 0)
			{
				// Lerp between the curve keys to calculate the light color at this point.
				int maxIndex = m_lightColor.Length - 1;
				
				float lerpRadius = t * maxIndex;
				
				int loIndex = (int) (Mathf.Floor(lerpRadius));
				int hiIndex = (int) (Mathf.Ceil(lerpRadius));
				float lerpT = (lerpRadius % 1.0f);
				
				Vector4 loColor = ConvertColorToShaderVar( m_lightColor[ loIndex ] );
				Vector4 hiColor = ConvertColorToShaderVar( m_lightColor[ hiIndex ] );

				tweenValue.color = Vector4.Lerp( loColor, hiColor, lerpT);
				if(m_colorOverride)
				{
					// Save the default alpha and retain it.
					float alpha = tweenValue.color.w;

					Color ovrc = m_overrideColor;
					ovrc.a = alpha;
					
					tweenValue.color = ConvertColorToShaderVar(ovrc);
				}
			}
		}
		
		return tweenValue;
	}
	
	private void ApplyChanges( FrameValues frameValues )
	{
		// Send down the data to be applied to the constant buffers as they are prepared to go to GPU.
		if(m_playing)
		{
			// Off Rails
			if(Application.isPlaying)
			{
				ApplyChangesOfficially(frameValues);
			}
			// On Rails!!
			else
			{
				ApplyChangesHackily(frameValues);
			}
		}
		else
		{
			KillLight();
		}
	}

	private void UpdateLightAnimation( float currTime )
	{
		float t = CalculateAnimationTime(currTime);

		// Put the points in a tween block to be processed.
		FrameValues frameValues = CalculateFrameTween(t);

		// Send the stuff to some place.
		ApplyChanges(frameValues);
	}

	void Update()
	{
		// If this isn't playing, there is no animation that needs to be performed.
		if(Application.isPlaying)
		{
			float currTime = Time.time - m_startTime;
			UpdateLightAnimation(currTime);
		}
	}
	
	public struct FrameValues
	{
		public Vector4 color;
		public Vector4 posRadius;
	};
}
