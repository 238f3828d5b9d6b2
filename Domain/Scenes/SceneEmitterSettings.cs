/*
 * Stores a particle emitter's settings as normalized string tokens and bounded numbers.
 * Out-of-range input never throws; it is coerced to the nearest allowed value. The constructor and
 * Update apply identical rules in the same order, so the same input gives the same stored state
 * either way. String tokens are only trimmed and defaulted when blank, never checked against a set
 * of allowed values.
 */
namespace MeldeTro.Domain.Scenes;

public sealed class SceneEmitterSettings
{
    /// <summary>
    /// All nineteen values are coerced rather than rejected. For example, speedMin -1 with speedMax
    /// -3 becomes 0 and 0, and lifetimes of 0.01 and 0.02 both become 0.05.
    /// </summary>
    public SceneEmitterSettings(
        bool enabled,
        string mode,
        string shape,
        string pattern,
        string payloadType,
        string? payloadSourceId,
        string? payloadSourceName,
        float emissionRate,
        int burstCount,
        int maxAliveCount,
        float speedMin,
        float speedMax,
        float spreadAngleDeg,
        float lifetimeMinSeconds,
        float lifetimeMaxSeconds,
        string gravityMode,
        float gravityScale,
        string collisionMode,
        bool debugDrawShape)
    {
        Enabled = enabled;
        Mode = NormalizeToken(mode, "Visual");
        Shape = NormalizeToken(shape, "Point");
        Pattern = NormalizeToken(pattern, "Continuous");
        PayloadType = NormalizeToken(payloadType, "SpriteParticle");
        // A blank source id or name becomes null, while a non-blank one is trimmed.
        PayloadSourceId = NormalizeOptionalToken(payloadSourceId);
        PayloadSourceName = NormalizeOptionalToken(payloadSourceName);
        EmissionRate = Math.Max(emissionRate, 0f);
        BurstCount = Math.Max(burstCount, 0);
        // A zero or negative limit becomes 1, so at least one live particle is always allowed.
        MaxAliveCount = Math.Max(maxAliveCount, 1);
        SpeedMin = Math.Max(speedMin, 0f);
        // This line reads the SpeedMin already clamped on the line above, so the two lines must
        // stay in this order. The lifetime pair follows the same rule.
        SpeedMax = Math.Max(speedMax, SpeedMin);
        // Spread is clamped to 0 to 180 degrees; 200 becomes 180, and -5 becomes 0.
        SpreadAngleDeg = Math.Clamp(spreadAngleDeg, 0f, 180f);
        // Lifetimes below 0.05 seconds are raised to 0.05.
        LifetimeMinSeconds = Math.Max(lifetimeMinSeconds, 0.05f);
        LifetimeMaxSeconds = Math.Max(lifetimeMaxSeconds, LifetimeMinSeconds);
        GravityMode = NormalizeToken(gravityMode, "None");
        GravityScale = Math.Max(gravityScale, 0f);
        CollisionMode = NormalizeToken(collisionMode, "None");
        DebugDrawShape = debugDrawShape;
    }

    public bool Enabled { get; private set; }

    public string Mode { get; private set; }

    public string Shape { get; private set; }

    public string Pattern { get; private set; }

    public string PayloadType { get; private set; }

    public string? PayloadSourceId { get; private set; }

    public string? PayloadSourceName { get; private set; }

    public float EmissionRate { get; private set; }

    public int BurstCount { get; private set; }

    public int MaxAliveCount { get; private set; }

    public float SpeedMin { get; private set; }

    public float SpeedMax { get; private set; }

    public float SpreadAngleDeg { get; private set; }

    public float LifetimeMinSeconds { get; private set; }

    public float LifetimeMaxSeconds { get; private set; }

    public string GravityMode { get; private set; }

    public float GravityScale { get; private set; }

    public string CollisionMode { get; private set; }

    public bool DebugDrawShape { get; private set; }

    /// <summary>
    /// Shape "Cone" differs from the "Point" fallback used when the shape is blank. Every default
    /// is already inside its bounds, so normalization changes none of them.
    /// </summary>
    public static SceneEmitterSettings CreateDefault()
    {
        return new SceneEmitterSettings(
            enabled: true,
            mode: "Visual",
            shape: "Cone",
            pattern: "Continuous",
            payloadType: "SpriteParticle",
            payloadSourceId: null,
            payloadSourceName: null,
            emissionRate: 16f,
            burstCount: 12,
            maxAliveCount: 64,
            speedMin: 1.2f,
            speedMax: 2.4f,
            spreadAngleDeg: 18f,
            lifetimeMinSeconds: 0.8f,
            lifetimeMaxSeconds: 1.6f,
            gravityMode: "None",
            gravityScale: 1f,
            collisionMode: "None",
            debugDrawShape: true);
    }

    /// <summary>
    /// Mirrors the constructor line for line, so any change to one set of rules must be made to
    /// both.
    /// </summary>
    public void Update(
        bool enabled,
        string mode,
        string shape,
        string pattern,
        string payloadType,
        string? payloadSourceId,
        string? payloadSourceName,
        float emissionRate,
        int burstCount,
        int maxAliveCount,
        float speedMin,
        float speedMax,
        float spreadAngleDeg,
        float lifetimeMinSeconds,
        float lifetimeMaxSeconds,
        string gravityMode,
        float gravityScale,
        string collisionMode,
        bool debugDrawShape)
    {
        Enabled = enabled;
        Mode = NormalizeToken(mode, "Visual");
        Shape = NormalizeToken(shape, "Point");
        Pattern = NormalizeToken(pattern, "Continuous");
        PayloadType = NormalizeToken(payloadType, "SpriteParticle");
        PayloadSourceId = NormalizeOptionalToken(payloadSourceId);
        PayloadSourceName = NormalizeOptionalToken(payloadSourceName);
        EmissionRate = Math.Max(emissionRate, 0f);
        BurstCount = Math.Max(burstCount, 0);
        MaxAliveCount = Math.Max(maxAliveCount, 1);
        SpeedMin = Math.Max(speedMin, 0f);
        SpeedMax = Math.Max(speedMax, SpeedMin);
        SpreadAngleDeg = Math.Clamp(spreadAngleDeg, 0f, 180f);
        LifetimeMinSeconds = Math.Max(lifetimeMinSeconds, 0.05f);
        LifetimeMaxSeconds = Math.Max(lifetimeMaxSeconds, LifetimeMinSeconds);
        GravityMode = NormalizeToken(gravityMode, "None");
        GravityScale = Math.Max(gravityScale, 0f);
        CollisionMode = NormalizeToken(collisionMode, "None");
        DebugDrawShape = debugDrawShape;
    }

    /// <summary>
    /// A null, empty or whitespace value becomes the fallback, and anything else is trimmed. Case
    /// is kept, so "cone" and "Cone" stay distinct.
    /// </summary>
    private static string NormalizeToken(string? value, string fallback)
    {
        return string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
    }

    private static string? NormalizeOptionalToken(string? value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
