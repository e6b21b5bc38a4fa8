/*
 * Wraps a path and its FileInfo so callers can query, create, delete, move and list files or
 * directories, mostly getting booleans instead of exceptions. The FileInfo stays null for an empty
 * path or one FileInfo rejects; such references report not existing and an empty name, and throw
 * from GetFullPath. Static helpers produce temporary or randomly named references and raw
 * FileStreams.
 */
using System;

namespace App.Exceptions {

internal sealed class FileReference {

  private System.IO.FileInfo file;
  private string path;
  
  /// <summary>
  /// Built up front so GetFullPath can throw it whenever no FileInfo could be made.
  /// </summary>
  private System.IO.FileNotFoundException notFoundException = null;
  
  internal FileReference(string path) {
    this.path = path;
    if (path.Equals(""))
      file = null;
    else {
      try {
        file = new System.IO.FileInfo(path);
      } catch (Exception) {
        file = null;
      }
    }
    notFoundException = new System.IO.FileNotFoundException("File " + path + " not found.");
  }
  
  internal FileReference(string directory, string name) : this(Combine(directory, name)) {
  }
  
  /// <summary>
  /// Two empty parts give the empty path, so the one-argument constructor leaves file null instead
  /// of combining them.
  /// </summary>
  private static string Combine(string directory, string name)
  {
  if (directory.Equals("") && name.Equals(""))
    return "";
  else
    return System.IO.Path.Combine(directory, name);
  }
  
  internal string GetFileName() {
    if (file == null)
      return "";
    else
      return file.Name;
  }

  /// <summary>
  /// FileInfo.Exists is false for a directory, so directories are checked separately.
  /// </summary>
  internal bool Exists() {
    if (file == null)
      return false;
    else
      return file.Exists || IsDirectory();
  }

  /// <summary>
  /// Directory.Delete here is non-recursive, so a non-empty directory throws and yields false.
  /// </summary>
  internal bool Delete() {
    try {
      if (IsDirectory())
        System.IO.Directory.Delete(file.FullName);
      else
        file.Delete();
      return true;
    } catch (Exception) {
      return false;
    }
  }

  /// <summary>
  /// A missing file or a directory makes FileInfo.Length throw, which reads as length 0.
  /// </summary>
  internal long GetLength() {
    try {
      return file.Length;
    } catch (Exception) {
      return 0;
    }
  }
  
  private static string NewTempFileName() {
    return System.IO.Path.GetTempFileName();
  }
  
  internal static FileReference CreateTempFile(string prefix, string suffix) {
    return new FileReference(NewTempFileName());
  }
  
  /// <summary>
  /// A null or empty directory uses GetTempFileName, which creates a zero-byte file; otherwise only
  /// a random name is joined and nothing is created on disk.
  /// </summary>
  internal static FileReference CreateInDirectory(string directory) {
    string path = null;
    if (directory == null || directory.Equals("")) {
      path = System.IO.Path.GetTempFileName();
    } else {
      path = System.IO.Path.Combine(directory, System.IO.Path.GetRandomFileName());
    }
    return new FileReference(path);
  }

  public static string GetDirectorySeparator() {
    return "" + System.IO.Path.DirectorySeparatorChar;
  }

  /// <summary>
  /// CreateNew fails if the file appears between the Exists check and the open; Refresh drops
  /// FileInfo's cached state so a racing creation returns false, while other IO errors propagate.
  /// </summary>
  internal bool CreateFile() {
    if (file.Exists)
      return false;
    try {
      System.IO.FileStream createNewFile = new System.IO.FileStream(file.FullName, System.IO.FileMode.CreateNew);
      createNewFile.Close();
      return true;
    } catch (System.IO.IOException e) {
      file.Refresh();
      if (file.Exists)
        return false;
      throw e;
    }
  }

  internal bool MoveTo(FileReference target) {
    try {
      file.MoveTo(target.GetFullPath());
    } catch (Exception) {
      return false;
    }
    return true;
  }

  internal string GetFullPath() {
    if (file == null)
      throw notFoundException;
    return file.FullName;
  }

  internal string GetPath() {
    if (file != null)
      return file.FullName;
    else
      return path;
  }

  internal bool IsDirectory() {
    if (file == null)
      return false;
    else
      return System.IO.Directory.Exists(file.FullName);
  }

  /// <summary>
  /// A path with an extension is taken as a file and its parent is created: a/b/c.txt creates a/b,
  /// while a/b/c creates a/b/c.
  /// </summary>
  internal bool CreateDirectories() {
    try {
      if (System.IO.Path.HasExtension(file.FullName)) {
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file.FullName));
      } else {
        System.IO.Directory.CreateDirectory(System.IO.Path.GetFullPath(file.FullName));
      }
    } catch (Exception) {
      return false;
    }
    return true;
  }

  /// <summary>
  /// Keeps only the last segment of each entry, split on either separator, before the filter sees
  /// it; any failure, such as the path not being a directory, returns null.
  /// </summary>
  internal string[] ListFileNames(FileFilterBase filter) {
    try {
      string[] entries = System.IO.Directory.GetFileSystemEntries(file.FullName);
      System.Collections.ArrayList accepted = new System.Collections.ArrayList();
      for (int i = 0; i < entries.Length; ++i) {
        string name = ByteSegments.NormalizePath(entries[i]);
        name = name.Substring(name.LastIndexOf('/') + 1);
        name = name.Substring(name.LastIndexOf('\\') + 1);

        if (filter.Accept(this, name))
          accepted.Add(name);
      }
      string[] names = new string[accepted.Count];
      for (int i = 0; i < names.Length; ++i) {
        names[i] = (string)accepted[i];
      }
      return names;
    } catch (Exception) {
      return null;
    }
  }
  
  internal static System.IO.Stream OpenStream(string path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share) {
    return new System.IO.FileStream(path, mode, access, share);
  }
}
}
