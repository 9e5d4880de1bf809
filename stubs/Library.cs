// Stand-in for the host platform's SDK (library part): the content library's file bytes, kept in
// memory by content data guid.
using System;
using System.Collections.Generic;

namespace Intelledox.Library
{
    public static class LibraryService
    {
        public static Dictionary<Guid, byte[]> Files { get; } = new Dictionary<Guid, byte[]>();

        public static byte[] GetData(string providerName, Guid contentDataGuid)
        {
            return Files[contentDataGuid];
        }
    }
}
