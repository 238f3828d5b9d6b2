// Stand-in for float.IsFinite of newer .NET: no package served here backports it to net48
// (Polyfill 11.4.5 and Microsoft.Bcl.Numerics do not carry it).
namespace System;

static class SinglePolyfill
{
    extension(float)
    {
        public static bool IsFinite(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
    }
}
