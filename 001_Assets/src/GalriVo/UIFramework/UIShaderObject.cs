/*
 * Shader hooks for a UIObject: creation, and applying parameters keyed by name.
 */
using System.Collections.Generic;
namespace GalriVo.UIFramework
{
	public interface UIShaderObject
	{
		void Create( UIObject uiObject );
		
		void ApplyParameters( UIObject uiObject, Dictionary<string, ShaderParameter> parameter );
		
	}
}
