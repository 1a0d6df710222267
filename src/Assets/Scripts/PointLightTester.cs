/*
 * Drives shader light slot 0 from this object's position, the x of its scale as the radius, and
 * m_lightColor, and zeroes slots 1 to 3 every frame. With ExecuteInEditMode this also runs in the
 * editor, and OnDestroy zeroes all eight globals.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PointLightTester : MonoBehaviour
{
	public Color m_lightColor;

	void OnDestroy()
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

	void Update()
	{
		Vector4 resultPos = PointLightObject.ConvertPosRadiusToShaderVar(gameObject.transform.position, gameObject.transform.localScale.x);
		Vector4 resultCol = PointLightObject.ConvertColorToShaderVar(m_lightColor);

		// for HDR lighting, multiple light color values by constant ammounts
		float hdrConstant = 1.0f + (m_lightColor.a * 10.0f);
		// Replaces the alpha left by ConvertColorToShaderVar with the inverse of the HDR
		// multiplier. For example, alpha 0.5 gives 1 + 5 = 6, so RGB is scaled by 6 and w becomes
		// 1/6.
		resultCol.w = 1.0f / hdrConstant;
								
		Shader.SetGlobalVector("_PointLightPos0", resultPos);
		Shader.SetGlobalVector("_PointLightColor0", resultCol);
		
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
