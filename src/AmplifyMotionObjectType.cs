/// <summary>
/// Kinds of motion object, None through Cloth, numbered 0 to 3 and internal to the assembly.
/// </summary>
internal enum AmplifyMotionObjectType
{
    None = 0,
    Solid = 1,
    Skinned = 2,
    Cloth = 3,
}
