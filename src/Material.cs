/// <summary>
/// PropertyType values are distinct single bits so they can be combined; LodType and MaterialType
/// are plain enums.
/// </summary>
public enum PropertyType
{
    Plastic = 0x1,
    
    Roughness = 0x2,
    Specular = 0x4,
    IOR = 0x8,
    Attenuation = 0x10,
    Power = 0x20,
    Glow = 0x40,
    IsTotalPower = 0x80,
}

public enum LodType
{
    ScreenHeight,
    Distance,
}

public enum MaterialType
{
    Diffuse,
    Metal,
    Glass,
    Emissive,
}
