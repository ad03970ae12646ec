/*
 * Packs a version into one int, one byte per part, with major in the low byte and patch from bit
 * 16 up. The built-in 0.11.0 gives 11 << 8 = 2816. StringToInt packs a dotted string the same way,
 * so it can be checked against core_version.
 */
using System.Collections.Generic;

public class VersionNo {
    const int CORE_MAJOR     = 0;
    const int CORE_MINOR     = 11;
    const int CORE_PATCH     = 0;
	const int RELEASE_NO = 11;
        
    public static int core_version
    {
        get { return (CORE_PATCH << 16) + (CORE_MINOR << 8) + CORE_MAJOR; }
    }

    public static string core_version_string
    {
        get {return string.Format("{0}.{1}.{2}", CORE_MAJOR, CORE_MINOR, CORE_PATCH);}
    }

    public static int release_no
    {
        get { return RELEASE_NO; }
    }

    public static int StringToInt(string version)
    {
        List<int> versionList = JsonTree.ToIntArray(version, '.');
        int intVer = 0;
        // Parts after the third are ignored. For example, "1.2" gives (2 << 8) + 1 = 513, and an
        // empty list gives 0.
        if (versionList.Count >= 3)
            intVer = (versionList[2] << 16) + (versionList[1] << 8) + (versionList[0]);
        else if (versionList.Count == 2)
            intVer = (versionList[1] << 8) + (versionList[0]);
        else if (versionList.Count == 1)
            intVer = (versionList[0]);
        return intVer;
    }
}
