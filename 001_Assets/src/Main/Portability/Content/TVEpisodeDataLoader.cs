// The seasons and episodes the levels belong to (the LevelFlow content): read in the background while the logo
// shows, so that the menus find them at once.
public static class TVEpisodeDataLoader
{
    public static void StartLoad()
    {
        ContentManager.instance.addLoadFile(ContentType.LevelFlow);
        ContentManager.instance.load(true);
    }
}
