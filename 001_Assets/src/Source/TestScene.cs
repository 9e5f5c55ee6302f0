/*
 * Loads the atlas and an image, centres a sprite of that image, and lays out a row of four gem
 * sprites starting at the scene origin.
 */
using UnityEngine;

public class TestScene : Scene, FMultiTouchableInterface
{
    public TestScene()
        : base()
    {
    }
    
    #region scene method
    public override void HandleAddedToStage()
    {
        base.HandleAddedToStage();
    }
    
    public override void HandleRemovedFromStage()
    {
        base.HandleRemovedFromStage();
    }
    
    public override void Start()
    {
        Futile.atlasManager.LoadAtlas("Atlases");
		Futile.atlasManager.LoadImage("pikachu");
        FSprite sprite = new FSprite("pikachu");
        sprite.x = Futile.screen.halfWidth;
        sprite.y = Futile.screen.halfHeight;
        AddChild(sprite);

#region some thing test
		
    {
        // make 4 gem
        float x = 0;
        for (uint i = 0; i < 4; i++)
        {
            FSprite gem = new FSprite("gem1");
            AddChild(gem);

            // move to left
            gem.anchorX = 0;
            gem.anchorY = 0;
            gem.x = x;
            gem.y = 0;

            // Each gem starts 10 units past the previous gem's right edge; 64-wide gems land at x
            // 0, 74, 148 and 222.
            x += gem.width + 10;
        }
    }
#endregion
    }
    #endregion
    
    public void HandleMultiTouch(FTouch[] touches)
    {
        foreach (FTouch touch in touches)
        {
            if (touch.phase == TouchPhase.Began)
            {

            }
        }
    }
}
