using System;

namespace App.Exceptions {

internal sealed class FileReference {

  private System.IO.FileInfo file;
  private string path;
  
  private System.IO.FileNotFoundException notFoundException = null;
  
  internal FileReference(string a) {
    path = a;
    if (a.Equals(""))
      file = null;
    else {
      try {
        file = new System.IO.FileInfo(a);
      } catch (Exception) {
        file = null;
      }
    }
    notFoundException = new System.IO.FileNotFoundException("File " + a + " not found.");
  }
  
  internal FileReference(string a, string c) : this(Combine(a, c)) {
  }
  
  private static string Combine(string a, string c)
  {
  if (a.Equals("") && c.Equals(""))
    return "";
  else
    return System.IO.Path.Combine(a, c);
  }
  
  internal string GetFileName() {
    if (file == null)
      return "";
    else
      return file.Name;
  }

  internal bool Exists() {
    if (file == null)
      return false;
    else
      return file.Exists || IsDirectory();
  }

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
  
  internal static FileReference CreateTempFile(string a, string c) {
    return new FileReference(NewTempFileName());
  }
  
  internal static FileReference CreateInDirectory(string a) {
    string c = null;
    if (a == null || a.Equals("")) {
      c = System.IO.Path.GetTempFileName();
    } else {
      c = System.IO.Path.Combine(a, System.IO.Path.GetRandomFileName());
    }
    return new FileReference(c);
  }

  public static string GetDirectorySeparator() {
    return "" + System.IO.Path.DirectorySeparatorChar;
  }

  internal bool CreateFile() {
    bool f = !file.Exists;
    if (!f)
      return false;
    try {
      System.IO.FileStream createNewFile = new System.IO.FileStream(file.FullName, System.IO.FileMode.CreateNew);
      createNewFile.Close();
      return true;
    } catch (System.IO.IOException e) {
      file.Refresh();
      f = !file.Exists;
      if (!f)
        return false;
      throw e;
    }
  }

  internal bool MoveTo(FileReference a) {
    try {
      file.MoveTo(a.GetFullPath());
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

  internal string[] ListFileNames(FileFilterBase a) {
    try {
      string[] l = System.IO.Directory.GetFileSystemEntries(file.FullName);
      System.Collections.ArrayList j = new System.Collections.ArrayList();
      for (int _i = 0; _i < l.Length; ++_i) {
        string k = ByteSegments.NormalizePath(l[_i]);
        int i = k.LastIndexOf('/');
        k = k.Substring(i + 1);
        int i2 = k.LastIndexOf('\\');
        k = k.Substring(i2 + 1);

        if (a.Accept(this, k))
          j.Add(k);
      }
      string[] names = new string[j.Count];
      for (int _i = 0; _i < names.Length; ++_i) {
        names[_i] = (string)j[_i];
      }
      return names;
    } catch (Exception) {
      return null;
    }
  }
  
  internal static System.IO.Stream OpenStream(string a, System.IO.FileMode c, System.IO.FileAccess f, System.IO.FileShare h) {
    return new System.IO.FileStream(a, c, f, h);
  }
}
}
