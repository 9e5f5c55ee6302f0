/*
 * Receives multi-touch input from Futile's touch manager only while the scene is on the stage,
 * registering when added and unregistering when removed.
 */
using CitMainGame.Hero;
using CitMainGame.Battle;

public class EricScene : Scene, FMultiTouchableInterface
{
    public EricScene()
        : base()
    {
    }

    public override void HandleAddedToStage()
    {
        Futile.touchManager.AddMultiTouchTarget(this);
        base.HandleAddedToStage();
    }


    public override void HandleRemovedFromStage()
    {
        // Unregistering stops the touch manager from sending touches to a scene that has left the
        // stage.
        Futile.touchManager.RemoveMultiTouchTarget(this);
        base.HandleRemovedFromStage();
    }

    public override void Start()
    {
    }

    public void HandleMultiTouch(FTouch[] touches)
    {
        foreach (FTouch touch in touches)
        {

            if (touch.phase == UnityEngine.TouchPhase.Began)
            {
               
            }
        }
    }

}
