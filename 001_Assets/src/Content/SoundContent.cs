/// <summary>
/// Builds the music file's resource name by joining a fixed base name with the file extension,
/// which the constructor sets to mp3, and resolving it through getResourceName.
/// </summary>
public class SoundContent : BaseContent
{
    public string filetype
    {
        get;
        set;
    }
    
    protected string MUSIC_NAME = "dwsoundmusic";
    public SoundContent()
    {
        this.filetype = "mp3";
    }
    public string getAudioName()
    {
        string name = MUSIC_NAME + "." + this.filetype;
        return this.getResourceName(name);
    }
}
