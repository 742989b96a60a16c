/*
 * Replaces each character that Path.GetInvalidFileNameChars lists with an underscore, so "a:b"
 * becomes "a_b" on Windows.
 */
using System;
using System.IO;

namespace ExcelSplitAndMergePackage
{
   internal class CCleanFileName
   {
        public static string CleanFileName(string name)
        {
            char[] chars = Path.GetInvalidFileNameChars();

            foreach (char c in chars)
            {
                name = name.Replace(c, '_');
            }

            return name;
        }
        
    }
}
