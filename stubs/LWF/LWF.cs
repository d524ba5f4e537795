// Stand-in for the LWF Flash-animation runtime (a renderer: not rebuilt): an LWF animation, its
// data and its program objects. Plain: nothing is drawn and no LWF file is read, so these only
// carry what they are given.
namespace LWF
{
    /// <summary>
    /// One LWF animation: its data and how many times it has been updated.
    /// </summary>
    public class LWF
    {
        public Data data;
        public int updateCount;
    }

    /// <summary>
    /// An LWF file's tables: the string table and the program objects, which name their
    /// strings by index.
    /// </summary>
    public class Data
    {
        public string[] strings;
        public Format.ProgramObject[] programObjects;
    }

    /// <summary>
    /// An object that a program object constructor builds a renderer for.
    /// </summary>
    public class ProgramObject
    {
        public LWF lwf;
        public int objectId;
    }

    namespace Format
    {
        /// <summary>
        /// A record of an LWF file that is named by an entry of the string table.
        /// </summary>
        public class StringBase
        {
            public int stringId;
        }

        public class ProgramObject : StringBase
        {
        }
    }
}
