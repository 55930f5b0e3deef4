/// <summary>
/// Holds four unsigned 32-bit values as plain public fields.
/// </summary>
internal struct SwrveABCDStruct
{
    public uint A;
    public uint B;
    public uint C;
    public uint D;
}
