namespace EvlaNo
{
    /// <summary>
    /// Hyperlink structure, for mutiple hyperlink context
    /// </summary>
    public struct HyperLinkStructure
    {
        /// <summary>
        /// Indices refer to the text after all link markers are removed.
        /// </summary>
        public int nStart;      //start index of current hyperlink
        public int nEnd;        //end index of current hyperlink
        /// <summary>
        /// Selects the target opened by LinkEventTrigger; it stays 0, which opens nothing, when no
        /// numbers are given.
        /// </summary>
        public int nLinkNum;    //for choose link type
    }
}
