/// <summary>
/// Rendering option enums for ambient, clouds, color output, range and space, fog, mesh, moon
/// position, reflection, sky, and star quality and position. Each starts at 0 with its first
/// member, so None, Low, Raw, Auto, PerVertex, OppositeToSun or Static is the default.
/// </summary>
public enum TOD_AmbientType
{
    None,
    Color,
    Gradient,
    Spherical
}

public enum TOD_CloudQualityType
{
    Low,
    Medium,
    High
}

public enum TOD_ColorOutputType
{
    Raw,
    Dithered
}

public enum TOD_ColorRangeType
{
    Auto,
    HDR,
    LDR
}

public enum TOD_ColorSpaceType
{
    Auto,
    Linear,
    Gamma
}

public enum TOD_FogType
{
    None,
    Color,
    Directional
}

public enum TOD_MeshQualityType
{
    Low,
    Medium,
    High
}

public enum TOD_MoonPositionType
{
    OppositeToSun,
    Realistic
}

public enum TOD_ReflectionType
{
    None,
    Cubemap
}

public enum TOD_SkyQualityType
{
    PerVertex,
    PerPixel
}

public enum TOD_StarQualityType
{
    Low,
    Medium,
    High
}

public enum TOD_StarsPositionType
{
    Static,
    Rotating
}
