/*
 * Plain data record for one node definition: public fields only, with no logic or validation.
 */
namespace PelroNix
{
    public class RPEvolutionNodeDef
    {
        public string Id;
        public int Tier;
        public int Column;
        public RPEvolutionNodeKind Kind;
        public string TitleToken;
        public string SubtitleToken;
        public string DescToken;
        /// <summary>
        /// No default is set here, so this may be null.
        /// </summary>
        public string[] RequiredAny;
        public string ExclusiveWith;
        public string IconKey;
    }
}
