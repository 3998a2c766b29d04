// Stand-in for Semver's SemVersion (2.x API): the served Semver 3.0.0 has no TryParse(string, out SemVersion),
// which NetworkManagerBestHttp calls; only the members it calls.
using System;
using System.Text.RegularExpressions;

namespace Semver
{
    public sealed class SemVersion : IEquatable<SemVersion>
    {
        static readonly Regex Pattern = new Regex(@"^(\d+)(?:\.(\d+))?(?:\.(\d+))?(?:-([0-9A-Za-z.-]+))?(?:\+([0-9A-Za-z.-]+))?$");

        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Patch { get; private set; }
        public string Prerelease { get; private set; }
        public string Build { get; private set; }

        public static bool TryParse(string version, out SemVersion semver, bool strict = false)
        {
            semver = null;
            var m = version == null ? null : Pattern.Match(version.Trim());
            if (m == null || !m.Success || strict && (!m.Groups[2].Success || !m.Groups[3].Success)) return false;
            int major, minor = 0, patch = 0;
            if (!int.TryParse(m.Groups[1].Value, out major)
                || m.Groups[2].Success && !int.TryParse(m.Groups[2].Value, out minor)
                || m.Groups[3].Success && !int.TryParse(m.Groups[3].Value, out patch)) return false;
            semver = new SemVersion { Major = major, Minor = minor, Patch = patch, Prerelease = m.Groups[4].Value, Build = m.Groups[5].Value };
            return true;
        }

        public bool Equals(SemVersion other)
        {
            return !ReferenceEquals(other, null) && Major == other.Major && Minor == other.Minor && Patch == other.Patch
                && Prerelease == other.Prerelease && Build == other.Build;
        }

        public override bool Equals(object obj) { return Equals(obj as SemVersion); }
        public override int GetHashCode() { return HashCode.Combine(Major, Minor, Patch, Prerelease, Build); }
        public override string ToString() { return Major + "." + Minor + "." + Patch + (Prerelease.Length > 0 ? "-" + Prerelease : "") + (Build.Length > 0 ? "+" + Build : ""); }

        public static bool operator ==(SemVersion left, SemVersion right) { return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right); }
        public static bool operator !=(SemVersion left, SemVersion right) { return !(left == right); }
    }
}
