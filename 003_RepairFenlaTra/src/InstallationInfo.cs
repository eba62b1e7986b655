/*
 * Carries one detected installation: its file version data, display name, the product folder files
 * are copied from, and the shared folder they are copied to.
 */
using System.Diagnostics;

namespace RepairFenlaTra
{    
    class InstallationInfo
    {
        public FileVersionInfo Version { get; set; }
        public string Product { get; set; }
        public string SourcePath { get; set; }
        public string TargetPath { get; set; }
        public InstallationInfo() { }

        /// <summary>
        /// Each property is copied; the FileVersionInfo reference is shared, not cloned.
        /// </summary>
        public InstallationInfo(InstallationInfo other)
        {
            Version = other.Version;
            Product = other.Product;
            SourcePath = other.SourcePath;
            TargetPath = other.TargetPath;
        }
        
        public override string ToString()
        {
            return Product;
        }        
    }    
}
