/*
 * Resolves two profile directories, one under the user's Documents folder and one under roaming
 * application data, in the static constructor, and creates either one if it is absent. The first
 * access to the class therefore creates both. A failure there surfaces as a type initialization
 * exception.
 */
using System;
using System.IO;

public static class ProfileFolders
{
    public static string profileFolderDocuments { get; private set; }
    public static string profileFolderAppdata { get; private set; }

    static ProfileFolders() {
        GenerateProfileFolders();
    }
    private static void GenerateProfileFolders() {
        profileFolderDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + @"\RaceHub Profiles\";
        // Unlike the Documents path, this one has no trailing separator, so callers combining
        // names must add one.
        profileFolderAppdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Asetek RenroTor\RaceHub\Base Profiles";

        CreateDirectoryIfNotExisting(profileFolderDocuments);
        CreateDirectoryIfNotExisting(profileFolderAppdata);
    }
    private static void CreateDirectoryIfNotExisting(string folderPath) {
        // CreateDirectory also builds any missing parent folders along the path.
        if (!Directory.Exists(folderPath)) {
            Directory.CreateDirectory(folderPath);
        }
    }

}
