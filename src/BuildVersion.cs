/*
 * Holds a major.minor.build version read lazily from the Config/Version text resource, formats it
 * in plain or zero-padded form, and compares it against minimum-version strings.
 * GetVersionFromString does the parsing and throws on bad input; Load catches that and falls back
 * to 0.0.0.
 */
using System;
using System.Text.RegularExpressions;
using PearlsPeril.Shared;
using UnityEngine;
using Newtonsoft.Json;

public class BuildVersion {
    public const string VERSION_FILE_NAME = "Config/Version";
    public const string VERSION_FILE_NAME_RESOURCES = "Assets/Resources/Config/Version.txt";

    /// <summary>
    /// Anchored only at the end, so a prefix is allowed: "v1.4.12" parses as 1, 4, 12.
    /// </summary>
    static readonly Regex rexVersionNumber = new Regex(@"(?<major>[0-9]+)\.(?<minor>[0-9]+)\.(?<build>[0-9]+)$");

    const int BUILD_DIGITS = 3;
    const int MINOR_DIGITS = 2;
    const int MINIMUM_MAJOR_DIGITS = 1;
    const int ALL_DIGITS = BUILD_DIGITS + MINOR_DIGITS + MINIMUM_MAJOR_DIGITS;

    public int major;
    public int minor;
    public int build;

    static BuildVersion buildVersionInstance;

    public BuildVersion() { }

    public BuildVersion(int major, int minor, int build) {
        this.major = major;
        this.minor = minor;
        this.build = build;
    }


    [JsonIgnore]
    public static BuildVersion Instance {
        get {
            if (buildVersionInstance == null) {
                buildVersionInstance = Load();
            }

            return buildVersionInstance;
        }
    }

    public string ToShortString() {
        return string.Format("{0}.{1}", major, minor);
    }

    public string ToPaddedShortString() {
        // Minor is padded to two digits: 1.5 gives "1.05".
        return string.Format("{0}.{1:D" + MINOR_DIGITS + "}", major, minor);
    }

    public override string ToString() {
        return string.Format("{0}.{1}.{2}", major, minor, build);
    }

    public string ToPaddedString() {
        // Example: 1.5.7 gives "1.05.007"; wider values print all their digits.
        return string.Format("{0}.{1:D" + MINOR_DIGITS + "}.{2:D" + BUILD_DIGITS + "}", major, minor, build);
    }

    /// <summary>
    /// Missing or non-numeric parts count as 0, since TryParse writes 0 on failure. A build of 0 in
    /// minVersion accepts any build of that major.minor: 2.1.7 matches "2.1" but not "2.1.9".
    /// </summary>
    public bool MatchMinVersion(string minVersion) {
        var parts = minVersion.Split(new char[] {'.'}, StringSplitOptions.RemoveEmptyEntries);

        int major = 0;

        if (parts.Length > 0) {
            int.TryParse(parts[0], out major);
        }

        int minor = 0;

        if (parts.Length > 1) {
            int.TryParse(parts[1], out minor);
        }

        int build = 0;

        if (parts.Length > 2) {
            int.TryParse(parts[2], out build);
        }

        if (this.major > major) {
            return true;
        }
        else if (this.major == major && this.minor > minor) {
            return true;
        }
        else if (this.major == major && this.minor == minor) {
            if (build == 0) {
                return true;
            }
            else if (this.build >= build) {
                return true;
            }
        }

        return false;
    }

    private static BuildVersion Load() {
        var jsonAsset = PPAdapters.Resources.Load<TextAsset>(VERSION_FILE_NAME);

        // A missing resource makes jsonAsset.text throw, which this catch also turns into version
        // 0.0.0.
        try {
            return GetVersionFromString(jsonAsset.text);
        }
        catch (Exception) {
            return new BuildVersion();
        }
    }

    public static void Save(BuildVersion version) {
    }

    public static BuildVersion GetVersionFromString(string versionString) {
        var version = new BuildVersion();
        var match = rexVersionNumber.Match(versionString.Trim());

        if (match.Success) {
            // int.Parse can still throw OverflowException for digit runs beyond the int range.
            version.major = int.Parse(match.Groups["major"].Value);
            version.minor = int.Parse(match.Groups["minor"].Value);
            version.build = int.Parse(match.Groups["build"].Value);
        }
        else {
            throw new ArgumentException("Could not be parsed as version string: " + versionString);
        }

        return version;
    }

    public static void Refresh() {
        // Replaces the cached instance, so later Instance reads see the reloaded version.
        buildVersionInstance = Load();
    }
}
