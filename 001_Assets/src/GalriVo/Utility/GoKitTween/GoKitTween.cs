/// <summary>
/// The GoKitTween helper under its global name: many callers write GoKitTween.Factory / GoKitTween.Configs
/// where only a global type resolves. The static members are reached through the derived names.
/// </summary>
public static class GoKitTween
{
	public class Factory : global::GalriVo.Utility.GoKitTween.Factory
	{
	}

	public class Configs : global::GalriVo.Utility.GoKitTween.Configs
	{
	}
}
