/// <summary>
/// Shared static factor for animation waits; 0.5 halves a scaled delay.
/// </summary>
public class AnimationSpeed
{
    public static float animMultiplier = 0.5f;
}
