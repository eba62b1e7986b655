/*
 * Pairs a major version number with the file names to copy for it.
 */
using System;
using System.Collections.Generic;

namespace RepairFenlaTra
{
    class CleanInfo
    {
        public int Version { get; set; }
        public List<string> FilesToCopy { get; set; }
    }
}
