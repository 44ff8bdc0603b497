/*
 * Program-wide switches of the maker's tool library that the cameras read. IsNormalized asks for
 * every frame to go through rectification; nothing here turns it on.
 */
namespace SysaLix.Caller
{
    public class MultiFunctionTool
    {
        private static readonly MultiFunctionTool s_pcInstance = new MultiFunctionTool();

        public static MultiFunctionTool Instance
        {
            get { return s_pcInstance; }
        }

        public bool IsNormalized { get; set; }
    }
}
