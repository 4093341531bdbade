// Stand-in for Xam.Plugin.Badge (Badge.Plugin): CrossBadge.Current sets the number on the app icon;
// the stand-in device keeps that number (Count).
using System;
using Badge.Plugin.Abstractions;

namespace Badge.Plugin.Abstractions
{
    public interface IBadge
    {
        void SetBadge(int badgeNumber);
    }
}

namespace Badge.Plugin
{
    public static class CrossBadge
    {
        static readonly Lazy<IBadge> implementation = new Lazy<IBadge>(() => new BadgeImplementation());

        public static IBadge Current => implementation.Value;
    }

    public class BadgeImplementation : IBadge
    {
        public int Count { get; private set; }

        public void SetBadge(int badgeNumber) => Count = Math.Max(0, badgeNumber);
    }
}
