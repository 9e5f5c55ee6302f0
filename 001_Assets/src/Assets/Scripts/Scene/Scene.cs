/*
 * Base class for screens run by SceneManager. Start applies resolution changes for the current
 * device type, End trims exceeded cached resources, and the other hooks do nothing here.
 */
using UnityEngine;
using GalriVo.UIFramework;

public class Scene : FContainer
{
    public Scene()
    {
    }

    public virtual void Start()
    {
        UIModifyByResolution(SceneManager.instance.DeviceType);
    }

	public virtual void Update()
	{
	}

	public virtual void UIModifyByResolution(SceneManager.ScreenType now_resolution)
	{
	}

	public virtual void End()
	{
		ResourceManager.instance.UnloadExceededResourcesInCache();
	}

	public virtual void Pause()
	{

	}

	public virtual void Resume()
	{

	}
}
