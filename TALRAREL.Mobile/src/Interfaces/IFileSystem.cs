/*
 * Platform file-system contract. It finds the app and external directories, saves and loads text
 * by name and directory, and checks, renames, copies and deletes files. It also saves bytes and
 * opens files by name, lists files by extension, reads raw bytes and returns a base URL.
 */
using System.Collections.Generic;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Interfaces
{
    public interface IFileSystem
    {
        string GetApplicationFileDirectory();

        bool SaveText(string filename, string dir, string text);
        string LoadText(string filename, string dir);

        bool FileExists(string file);
        bool RenameFile(string oldFile, string newFile);
        bool CopyFile(string fileName, string fromDirPath, string toDirPath);

        bool DeleteFile(string filePath);
        string SaveFile(byte[] bytes, string Name);
        void OpenFile(string Name);
        IEnumerable<string> GetFileNames(string dirPath, string extension);

        string GetExternalDirectoryPath();

        byte[] ReadAllBytes(string path);

        string GetBaseUrl();

    }
}
