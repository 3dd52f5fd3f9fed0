/*
 * Orders strings and file names the way the Windows shell does, comparing runs of digits by
 * numeric value, by calling StrCmpLogicalW in shlwapi.dll, so it runs only where that library
 * exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;

namespace Lanrotor.Common
{
    public static class NaturalStringComparer
    {
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        [SuppressUnmanagedCodeSecurity]
        static extern int StrCmpLogicalW(string psz1, string psz2);
        
        public sealed class StringComparer : IComparer<string>
        {
            public int Compare(string left, string right)
            {
                return StrCmpLogicalW(left, right);
            }
        }

        public sealed class FileInfoNameComparer : IComparer<FileInfo>
        {
            public int Compare(FileInfo left, FileInfo right)
            {
                // Compares the file names alone, not their directories.
                return StrCmpLogicalW(left.Name, right.Name);
            }
        }
    }
}
