// Stand-in for the Access database engine (DAO), which exists only on Windows. It holds
// only the member that the program calls, and CompactDatabase rewrites no database pages: it
// copies the source to the destination.
using System.IO;

namespace Microsoft.Office.Interop.Access.Dao
{
    public interface DBEngine
    {
        void CompactDatabase(string SrcName, string DstName, object DstLocale, object Options, object SrcLocale);
    }

    public class DBEngineClass : DBEngine
    {
        // A missing source or an existing destination throws, as the engine refuses them.
        public void CompactDatabase(string SrcName, string DstName, object DstLocale, object Options, object SrcLocale)
        {
            File.Copy(SrcName, DstName, false);
        }
    }
}
