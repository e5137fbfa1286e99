/*
 * Parses, compares and formats semantic versions. TryParse matches trimmed text against one
 * anchored regular expression, whose numbered groups feed the constructor, and Parse turns its
 * null into a FormatException. Every equality and ordering member, operators included, goes
 * through the static Compare, so they all agree. ToString rebuilds the text from the parts.
 */
using System;
using System.Numerics;
using System.Text.RegularExpressions;

namespace Privobex.UPack
{
    /// <summary>
    /// A semantic version: Major.Minor.Patch, an optional -prerelease and an optional +build.
    /// Versions order by their numbers, then a prerelease before its release, then prerelease
    /// identifiers one by one (numbers before text); build metadata does not count.
    /// </summary>
    public sealed class UniversalPackageVersion : IEquatable<UniversalPackageVersion>, IComparable<UniversalPackageVersion>
    {
        /// <summary>
        /// A numeric part is 0 or a digit from 1 to 9 followed by digits, so leading zeros fail.
        /// Prerelease and build are dot-separated, non-empty identifiers of letters, digits and
        /// hyphens. ExplicitCapture stops the unnamed groups from capturing, so only groups 1 to 5
        /// exist.
        /// </summary>
        private static readonly Regex SemanticVersionRegex = new Regex(
            @"^(?<1>0|[1-9][0-9]*)\.(?<2>0|[1-9][0-9]*)\.(?<3>0|[1-9][0-9]*)(-(?<4>[0-9A-Za-z-]+(\.[0-9A-Za-z-]+)*))?(\+(?<5>[0-9A-Za-z-]+(\.[0-9A-Za-z-]+)*))?$",
            RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);

        /// <summary>
        /// An empty prerelease or build becomes null, so a parsed version without those parts,
        /// whose groups give empty strings, matches one built with null.
        /// </summary>
        public UniversalPackageVersion(BigInteger major, BigInteger minor, BigInteger patch, string prerelease = null, string build = null)
        {
            this.Major = major;
            this.Minor = minor;
            this.Patch = patch;
            this.Prerelease = string.IsNullOrEmpty(prerelease) ? null : prerelease;
            this.Build = string.IsNullOrEmpty(build) ? null : build;
        }

        /// <summary>
        /// BigInteger parses numeric parts of any length without overflow, for example
        /// 99999999999999999999.0.0.
        /// </summary>
        public BigInteger Major { get; }
        public BigInteger Minor { get; }
        public BigInteger Patch { get; }
        public string Prerelease { get; }
        public string Build { get; }

        /// <exception cref="FormatException">The text is not a semantic version.</exception>
        public static UniversalPackageVersion Parse(string s)
        {
            return TryParse(s) ?? throw new FormatException($"\"{s}\" is not a valid version.");
        }
        public static UniversalPackageVersion TryParse(string s)
        {
            // Null or blank input becomes the empty string, which fails the match, so TryParse
            // returns null instead of throwing.
            var match = SemanticVersionRegex.Match(s?.Trim() ?? string.Empty);
            if (!match.Success)
                return null;

            // For "1.2.3-beta.2+exp" the groups give 1, 2, 3, "beta.2" and "exp". A group that did
            // not match gives an empty Value.
            return new UniversalPackageVersion(
                BigInteger.Parse(match.Groups[1].Value),
                BigInteger.Parse(match.Groups[2].Value),
                BigInteger.Parse(match.Groups[3].Value),
                match.Groups[4].Value,
                match.Groups[5].Value
            );
        }

        /// <summary>
        /// Null sorts before every version and equals only null.
        /// </summary>
        public static int Compare(UniversalPackageVersion a, UniversalPackageVersion b)
        {
            if (ReferenceEquals(a, b))
                return 0;
            if (a is null)
                return -1;
            if (b is null)
                return 1;

            var diff = a.Major.CompareTo(b.Major);
            if (diff == 0)
                diff = a.Minor.CompareTo(b.Minor);
            if (diff == 0)
                diff = a.Patch.CompareTo(b.Patch);
            if (diff != 0)
                return diff;

            // A release sorts after any prerelease with the same numbers. For 1.0.0 against
            // 1.0.0-rc this gives 1 - 0 = 1, and for two releases it gives 1 - 1 = 0.
            if (a.Prerelease == null || b.Prerelease == null)
                return (a.Prerelease == null ? 1 : 0) - (b.Prerelease == null ? 1 : 0);

            var left = a.Prerelease.Split('.');
            var right = b.Prerelease.Split('.');
            // Identifiers compare in pairs. Two numbers compare by value, so 2 < 10. A number
            // sorts before text. Two texts compare ordinally, so "Beta" < "alpha".
            for (int i = 0; i < Math.Min(left.Length, right.Length); i++)
            {
                var leftIsNumber = BigInteger.TryParse(left[i], out var leftNumber);
                var rightIsNumber = BigInteger.TryParse(right[i], out var rightNumber);
                if (leftIsNumber && rightIsNumber)
                    diff = leftNumber.CompareTo(rightNumber);
                else if (leftIsNumber != rightIsNumber)
                    diff = leftIsNumber ? -1 : 1;
                else
                    diff = string.CompareOrdinal(left[i], right[i]);

                if (diff != 0)
                    return diff;
            }

            // When all shared identifiers are equal, the longer list is greater: 1.0.0-alpha <
            // 1.0.0-alpha.1.
            return left.Length.CompareTo(right.Length);
        }

        public static bool operator ==(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) == 0;
        public static bool operator !=(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) != 0;
        public static bool operator <(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) < 0;
        public static bool operator >(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) > 0;
        public static bool operator <=(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) <= 0;
        public static bool operator >=(UniversalPackageVersion a, UniversalPackageVersion b) => Compare(a, b) >= 0;

        public int CompareTo(UniversalPackageVersion other) => Compare(this, other);
        public bool Equals(UniversalPackageVersion other) => Compare(this, other) == 0;
        public override bool Equals(object obj) => obj is UniversalPackageVersion other && this.Equals(other);
        /// <summary>
        /// Build is left out, as Compare ignores it.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(this.Major, this.Minor, this.Patch, this.Prerelease);

        public override string ToString()
        {
            var text = $"{this.Major}.{this.Minor}.{this.Patch}";
            if (this.Prerelease != null)
                text += "-" + this.Prerelease;
            if (this.Build != null)
                text += "+" + this.Build;
            return text;
        }
    }
}
