// Whose episode a unit stars in (UnitContent.unit_type).
public enum EpisodeType
{
    EP_TYPE_DOCTOR = 1
}
