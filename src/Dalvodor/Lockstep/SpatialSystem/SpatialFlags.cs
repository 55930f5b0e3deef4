namespace Dalvodor.Lockstep.SpatialSystem
{
    /// <summary>
    /// Object flag of the spatial test scene's objects.
    /// </summary>
    public enum SpatialFlags
    {
        AS_OBJECT = 1
    }
}
