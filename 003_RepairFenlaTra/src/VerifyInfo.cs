namespace RepairFenlaTra
{
    /// <summary>
    /// Describes where to look for one product: the folder under Program Files\GARLETOR, the subfolder
    /// pattern, and the executable that must exist there.
    /// </summary>
    class VerifyInfo
    {
        public string RootName { get; set; }
        public string FolderPattern { get; set; }
        public string TestFile { get; set; }
    }
}
