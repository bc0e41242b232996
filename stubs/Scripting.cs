// Stand-in for the Windows scripting runtime's file system object (ProgId
// "Scripting.FileSystemObject"): the design check task creates one and calls nothing on it.
using System.Runtime.InteropServices;

namespace Scripting
{
    [ProgId("Scripting.FileSystemObject")]
    public class FileSystemObject { }
}
