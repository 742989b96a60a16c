using System.IO;
using System.Linq;
using System.Reflection;

namespace ExcelSplitAndMergePackage.Properties
{
    /// <summary>
    /// This class is used to fetch resrouce file from resource file.
    /// </summary>
    class CResourceManager
    {
        /// <summary>
        /// This function is used to get the license as a stream.
        /// </summary>
        internal static Stream AsposeLic
        {
            // Each read opens a new stream, which the caller owns and must dispose.
            get
            {
                {
                    // This must match the embedded resource's manifest name exactly, including
                    // namespace and folder prefix.
                    string resourceName = "ExcelSplitAndMergePackage.AsposeLic.{6A3ADFDF-12FB-451D-955D-9EDBC705C78F}.lic";
                    var assembly = Assembly.GetExecutingAssembly();
                    // Returns null when no resource has this name.
                    Stream stream = assembly.GetManifestResourceStream(resourceName);
                    return stream;
                };
            }

        }
    }
}
