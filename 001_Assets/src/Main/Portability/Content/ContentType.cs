// The kinds of content, by the numbers the catalog, the loader keys ("T{type}N{id}") and the drops use.
// Single contents (the configs, the level flow, the localisation) are id 1.
public enum ContentType
{
    Config = 1,
    LevelFlow = 2,
    GemsConfig = 3,
    ExpTable = 4,
    PackConfig = 5,
    SeasonConfig = 6,
    LevelPackConfig = 7,
    PerkConfig = 8,
    OTBConfig = 9,
    SceneAddendaConfig = 10,
    DailyMissionConfig = 11,
    Localization = 12,

    Unit = 21,
    Level = 22,
    Scene = 23,
    Enemy = 24,
    Suit = 25,
    Pack = 26,

    // Image and sound contents: one resource each; sounds (53) are stored raw.
    EnemyImage = 51,
    SceneImage = 52,
    Sound = 53,
    AbilityImage = 54,
    SeasonImage = 55,
    LevelPackImage = 56,
    PerkImage = 57,
    OTBImage = 58,
    ObstacleImage = 59
}
